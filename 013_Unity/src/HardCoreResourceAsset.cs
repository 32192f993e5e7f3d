/*
 * Stores an asset's full project path and loads it through Resources.Load. The Resources-relative
 * path is the part after the last folder named Resources, without the extension. Path changes and
 * loads are logged on the Resources channel.
 */
using System;
using System.IO;
using System.Linq;
using HardCore;
using HardCore.Unity;
using UnityEngine;
using Debug = HardCore.Debug;

[Serializable]
public class HardCoreResourceAsset {
    public HardCoreResourceAsset() {
        fullPath = string.Empty;
    }

    public string FullPath {
        get {
            return fullPath;
        }
        set {
            if (value != fullPath) {
                Debug.Log(Types.Channel.Resources, string.Format("Replacing resource path '{0}' with resource path '{1}'.", fullPath, value));
            }

            fullPath = value;
        }
    }

    public string ResourcePath {
        get {
            // ResourcePath is recomputed from fullPath on every access.
            return FindResourcePath(fullPath);
        }
    }

    public string Name {
        get {
            return Path.GetFileNameWithoutExtension(fullPath);
        }
    }

    [HideInInspector][SerializeField] string fullPath;

    public UnityEngine.Object Load() {
        Debug.Log(Types.Channel.Resources, string.Format("Loading resource '{0}' from path '{1}'.", ResourcePath, FullPath));
        return Resources.Load(ResourcePath);
    }

    public UnityEngine.Object Load(Type type) {
        Debug.Log(Types.Channel.Resources, string.Format("Loading resource '{0}' from path '{1}'.", ResourcePath, FullPath));
        return Resources.Load(ResourcePath, type);
    }

    public T Load<T>() where T : UnityEngine.Object {
        Debug.Log(Types.Channel.Resources, string.Format("Loading resource '{0}' from path '{1}'.", ResourcePath, FullPath));
        return Resources.Load<T>(ResourcePath);
    }

    public override bool Equals(object obj) {
        // Comparing with null counts as equal when no path is set, so an unassigned field matches
        // null.
        return obj == null ? string.IsNullOrEmpty(fullPath) : Equals(obj as HardCoreResourceAsset);
    }

    public bool Equals(HardCoreResourceAsset ra) {
        if (ReferenceEquals(ra, null)) {
            return false;
        }

        return ra.fullPath == fullPath;
    }

    public override int GetHashCode() {
        // Hashes the path string, to match Equals, which compares paths by value.
        return fullPath != null ? fullPath.GetHashCode() : 0;
    }

    public override string ToString() {
        return !string.IsNullOrEmpty(fullPath) ? fullPath : "None";
    }

    /// <summary>
    /// For example, Assets/Game/Resources/Prefabs/Enemy.prefab splits on / and \ into five tokens.
    /// The last Resources is at index 2, Enemy.prefab becomes Enemy, and the rest joins to
    /// Prefabs/Enemy. The folder match is case-sensitive and the innermost Resources folder wins;
    /// with none, the result is null.
    /// </summary>
    public static string FindResourcePath(string assetPath) {
        string resourcePath = null;

        var pathTokens = assetPath.Split("/\\".ToCharArray());
        int index = Array.LastIndexOf(pathTokens, sResourcesRoot); // get folder index
        if (index >= 0) {
            // remove extension from filename:
            pathTokens[pathTokens.Length - 1] = Path.GetFileNameWithoutExtension(pathTokens[pathTokens.Length - 1]);
            // merge tokens after folder index:
            resourcePath = string.Join("/", pathTokens.Skip(index + 1).ToArray());
        }

        return resourcePath;
    }

    static string sResourcesRoot = "Resources";
} // class HardCoreResourceAsset
