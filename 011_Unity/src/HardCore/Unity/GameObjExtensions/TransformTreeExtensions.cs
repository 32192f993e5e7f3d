/*
 * Adds GetRelativePosition as an extension on GameObject and Transform, forwarding receiver and
 * root unchanged to the matching GameObjUtil overload.
 */
using UnityEngine;

namespace HardCore.Unity.GameObjExtensions {
    public static class TransformTreeExtensions {
        public static Vector3 GetRelativePosition(this GameObject gameObj, GameObject root)
        {
            return GameObjUtil.GetRelativePosition(gameObj, root);
        }

        public static Vector3 GetRelativePosition(this Transform transform, Transform root)
        {
            return GameObjUtil.GetRelativePosition(transform, root);
        }
    }
}
