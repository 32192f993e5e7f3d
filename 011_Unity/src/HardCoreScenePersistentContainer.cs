/*
 * Keeps one object of type T on a GameObject that survives scene loads. Create destroys every
 * existing container of the requested type before making a new one.
 */
using HardCore.Unity;
using UnityEngine;
using Debug = HardCore.Debug;

public class HardCoreScenePersistentContainer<T> : MonoBehaviour
{
    public T Obj;

    /// <summary>
    /// Returns null and stores nothing if the component cannot be fetched from the new object. The
    /// old containers are destroyed through Unity's Destroy, not removed on the spot.
    /// </summary>
    public static ContainerType Create<ContainerType>(T obj)  where ContainerType: HardCoreScenePersistentContainer<T>
    {
        if (obj == null)
        {
            throw new System.ArgumentNullException("obj");
        }
        foreach (var existing in FindObjectsOfType<ContainerType>())
        {
            Debug.Error(()=> $"Destroying existing {typeof(T).FullName} '{existing.name}'!");
            Destroy(existing.gameObject);
        }
        var go = GameObjUtil.CreateGameObject(typeof(ContainerType).FullName, null, typeof(ContainerType));
        var component = GameObjUtil.GetComponent<ContainerType>(go);
        if(component != null)
        {
            DontDestroyOnLoad(go);
            component.Obj = obj;
        }
        return component;
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
