/*
 * Reflection and lifetime helpers for Unity objects. SerializedFields lists the fields of a
 * Component or ScriptableObject type that pass IsSerialized, and the generic forms fix that type
 * at compile time. DestroyWhenPossible picks the destroy call that matches play mode. DirtyTracker
 * pairs an object with a flag that callers raise with Set, read through the implicit bool
 * conversion and reset with Clear.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HardCore.Unity {
    public static class ObjectUtil {
        public static FieldInfo[] SerializedFieldsComponent<T>()
            where T : Component
        {
            return SerializedFields(typeof(T));
        }

        public static FieldInfo[] SerializedFieldsScriptableObject<T>()
            where T : ScriptableObject
        {
            return SerializedFields(typeof(T));
        }

        public static FieldInfo[] SerializedFields(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)) {
                throw new ArgumentException(string.Format("Type '{0}' is not derived from '{1}' or '{2}'!",
                                                          type.FullName,
                                                          typeof(Component).FullName,
                                                          typeof(ScriptableObject).FullName));
            }
            // GetFields does not return private fields declared on base classes. The check
            // therefore covers this type's own private fields and any public inherited ones.
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return fields.Where(fi => IsSerialized(fi)).ToArray();
        }

        public static bool IsSerialized(FieldInfo field)
        {
            // A field counts when it is public or carries SerializeField; no other attribute is
            // checked.
            return field.IsPublic || field.GetCustomAttributes(typeof(SerializeField), false).Length > 0;
        }

        public static void DestroyWhenPossible(UnityEngine.Object obj)
        {
            // Destroy defers removal to the end of the frame and is meant for play mode, while
            // edit mode needs DestroyImmediate.
            if (Application.isPlaying) {
                UnityEngine.Object.Destroy(obj);
            } else {
                UnityEngine.Object.DestroyImmediate(obj);
            }
        }

        public delegate void AssetSaveDelegate(PathName.File filepath, ScriptableObject obj);

        public class DirtyTracker {
            readonly UnityEngine.Object target;

            bool dirty;

            public DirtyTracker(UnityEngine.Object target) {
                this.target = target;
            }

            public static implicit operator bool(DirtyTracker obj) {
                return obj.dirty;
            }

            public UnityEngine.Object Target
            {
                get { return target; }
            }

            public void Clear()
            {
                dirty = false;
            }

            public void Set()
            {
                if (!dirty) {
                    dirty = true;
                }
            }
        }
    }
}
