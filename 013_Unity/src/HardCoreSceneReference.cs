/*
 * Stores a scene's path and loads the scene by its file name without extension through
 * SceneManager.LoadScene. Path changes and loads are logged on the SceneReference channel, and
 * equality and hashing compare the path string.
 */
using System;
using System.IO;
using HardCore;
using HardCore.Unity;
using UnityEngine;
using Debug = HardCore.Debug;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

[Serializable]
public class HardCoreSceneReference {
    public HardCoreSceneReference() {
        path = string.Empty;
    }

    public HardCoreSceneReference(string path) {
        this.path = path;
    }

    public string Path {
        get {
            return path;
        }
        set {
            if (value != path) {
                Debug.Log(Types.Channel.SceneReference, string.Format("Replacing scene path '{0}' with scene path '{1}'.", path, value));
            }

            path = value;
        }
    }

    public string SceneName {
        get {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }

    [HideInInspector][SerializeField] string path;

    public void Load() {
        Debug.Log(Types.Channel.SceneReference, string.Format("Loading scene '{0}' from path '{1}'.", SceneName, path));
        UnitySceneManager.LoadScene(SceneName);
    }

    public override bool Equals(object obj) {
        // An empty path equals null, so an unassigned reference matches null.
        return obj == null ? string.IsNullOrEmpty(path) : Equals(obj as HardCoreSceneReference);
    }

    public bool Equals(HardCoreSceneReference sr) {
        if (ReferenceEquals(sr, null)) {
            return false;
        }

        return sr.path == path;
    }

    public override int GetHashCode() {
        return path != null ? path.GetHashCode() : 0;
    }

    public override string ToString() {
        return !string.IsNullOrEmpty(path) ? path : "None";
    }

    public static HardCoreSceneReference CurrentScene {
        get {
            // Built from the active scene's name, not its path, so it does not equal a reference
            // holding Assets/Scenes/Level1.unity even when that scene is active.
            return new HardCoreSceneReference(UnitySceneManager.GetActiveScene().name);
        }
    }
} // class HardCoreSceneReference
