using System;
using UnityEngine;

namespace HardCore.Unity {
    /// <summary>
    /// Scene object helpers behind the GameObjExtensions and the spawn depot: hierarchy names and
    /// paths ("Root/Child/Leaf"), positions against a root, and object creation.
    /// </summary>
    public static class GameObjUtil {
        public static string GetName(Transform transform)
        {
            return transform.name;
        }

        public static string GetPath(Transform transform)
        {
            return GetRelativePath(transform, null);
        }

        /// <summary>
        /// The names below root down to transform; the full path when root is not above it.
        /// </summary>
        public static string GetRelativePath(Transform transform, Transform root)
        {
            string path = transform.name;
            for (var parent = transform.parent; parent != null && parent != root; parent = parent.parent) {
                path = parent.name + "/" + path;
            }
            return transform == root ? string.Empty : path;
        }

        public static Vector3 GetRelativePosition(GameObject gameObj, GameObject root)
        {
            return GetRelativePosition(gameObj.transform, root.transform);
        }

        public static Vector3 GetRelativePosition(Transform transform, Transform root)
        {
            return root.InverseTransformPoint(transform.position);
        }

        public static GameObject CreateGameObject(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T GetComponent<T>(GameObject gameObj) where T : Component
        {
            return gameObj != null ? gameObj.GetComponent<T>() : null;
        }
    }
}
