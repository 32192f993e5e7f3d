/*
 * Unloads unused assets through Resources.UnloadUnusedAssets after each level load while
 * OnLevelLoaded is set, logging on the Resources channel.
 */
using HardCore.Unity;
using UnityEngine;
using Debug = HardCore.Debug;

[AddComponentMenu("HardCore/Misc/Unload Resources")]
public class HardCoreUnloadResources : MonoBehaviour {
    public bool OnLevelLoaded = true;

    void OnLevelWasLoaded(int level) {
        if (OnLevelLoaded) {
            Debug.Log(Types.Channel.Resources, string.Format("'{0}': Unload Unused Assets.", name));
            Resources.UnloadUnusedAssets();
        }
    }
} // class HardCoreUnloadResources
