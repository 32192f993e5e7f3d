/*
 * Gives Component, GameObject and Transform the same name, path and relative-path queries as
 * extension methods. Each overload reduces its receiver to a Transform, reading the transform
 * property where needed, and passes it unchanged to the matching GameObjUtil method. All three
 * receiver types therefore return whatever that method returns for the same Transform.
 */
using UnityEngine;

namespace HardCore.Unity.GameObjExtensions {
    public static class AssetPathExtensions {
        public static string GetName(this Component component)
        {
            return GameObjUtil.GetName(component.transform);
        }

        public static string GetName(this GameObject gameObj)
        {
            return GameObjUtil.GetName(gameObj.transform);
        }

        public static string GetName(this Transform transform)
        {
            return GameObjUtil.GetName(transform);
        }

        public static string GetPath(this Component component)
        {
            return GameObjUtil.GetPath(component.transform);
        }

        public static string GetPath(this GameObject gameObj)
        {
            return GameObjUtil.GetPath(gameObj.transform);
        }

        public static string GetPath(this Transform transform)
        {
            return GameObjUtil.GetPath(transform);
        }

        /// <summary>
        /// The root is passed through as given; only the receiver is converted to its Transform.
        /// </summary>
        public static string GetRelativePath(this Component component, Transform root)
        {
            return GameObjUtil.GetRelativePath(component.transform, root);
        }

        public static string GetRelativePath(this GameObject gameObj, Transform root)
        {
            return GameObjUtil.GetRelativePath(gameObj.transform, root);
        }

        public static string GetRelativePath(this Transform transform, Transform root)
        {
            return GameObjUtil.GetRelativePath(transform, root);
        }
    }
}
