/*
 * Stores the key type as an assembly-qualified name, resolves it in Awake, and checks it against a
 * static list of kept instances; the offered and default keys come from the other behaviours on
 * the same game object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HardCore;
using UnityEngine;

/// <summary>
/// Keeps the first instance per SingletonType alive across scene loads; the game object of any
/// later instance with the same SingletonType is disabled and destroyed.
/// </summary>
[AddComponentMenu("HardCore/Misc/Singleton")]
public sealed class HardCoreSingleton : MonoBehaviour {
    public Type SingletonType {
        get {
            // Play mode uses the type cached in Awake; otherwise the name is resolved on each
            // read.
            return Application.isPlaying ? singletonType : ConvertSingletonType(singletonTypeName);
        }
        set {
            if (SingletonTypes.Contains(value) || value == null) {
                singletonTypeName = value != null ? value.AssemblyQualifiedName : null;
            }
        }
    }

    public IEnumerable<Type> SingletonTypes {
        get {
            Type[] behaviourTypes = GetComponents<MonoBehaviour>().Select(b => b.GetType()).ToArray();
            // Excludes this class and any type attached more than once: components A, B, B offer
            // only A.
            return behaviourTypes.Where(bt => (bt != GetType()) && (behaviourTypes.Count(bt1 => bt1 == bt) <= 1));
        }
    }

    public Type DefaultSingletonType {
        get {
            return SingletonTypes.FirstOrDefault();
        }
    }

    void Reset() {
        SingletonType = DefaultSingletonType;
    }

    void Awake() {
        singletonType = ConvertSingletonType(singletonTypeName);

        // Destroyed entries compare equal to null and are skipped. Two instances with no type name
        // both key on null, so the second is destroyed.
        if (!sSingletons.Any(s => s != null && s.singletonType == singletonType)) {
            sSingleton = this;
            sSingletons.Add(this);
            DontDestroyOnLoad(gameObject);
        }
        else {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    [HideInInspector][SerializeField] string singletonTypeName;
    Type singletonType;

    static Type ConvertSingletonType(string typeName) {
        return !string.IsNullOrEmpty(typeName) ? Type.GetType(typeName) : null;
    }

    static MonoBehaviour sSingleton = null;
    static readonly List<HardCoreSingleton> sSingletons = new List<HardCoreSingleton>();
} // HardCoreSingleton
