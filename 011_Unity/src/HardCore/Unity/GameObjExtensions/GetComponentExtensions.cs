/*
 * Collects components of one type from a transform and all its descendants, but only when the call
 * starts in editor code. The GameObject and Component overloads forward to the Transform overload.
 * That overload checks the calling assembly before it gathers its own components and then recurses
 * depth-first through its children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HardCore.Unity.GameObjExtensions {
    public static class GetComponentExtensions {
        public static T[] GetEditModeComponentsInChildren<T>(this GameObject gameObj) where T : Component
        {
            return (gameObj.transform).GetEditModeComponentsInChildren<T>();
        }


        public static T[] GetEditModeComponentsInChildren<T>(this Component component) where T : Component
        {
            return component.transform.GetEditModeComponentsInChildren<T>();
        }

        public static T[] GetEditModeComponentsInChildren<T>(this Transform transform) where T : Component
        {
            if (Application.isEditor) {
                var st         = new StackTrace(true);
                // The last frame is the outermost one on the stack, so the check looks at where
                // the call chain began. Recursive calls add frames on top and see the same module,
                // so the whole walk passes or fails together.
                var frame      = st.GetFrame(st.FrameCount - 1);
                var moduleName = frame.GetMethod().Module.Name;

                if ((moduleName == "Assembly-CSharp-Editor.dll") || (moduleName == "UnityEditor.dll")) {
                    var laComps = transform.GetComponents<T>().ToList();

                    foreach (Transform child in transform) {
                        laComps.AddRange(child.GetEditModeComponentsInChildren<T>());
                    }
                    return laComps.ToArray();
                }
            }
            throw new System.InvalidOperationException("GetEditModeComponentsInChildren only valid in edit-mode!");
        }
    }
}
