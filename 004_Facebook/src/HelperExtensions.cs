using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers of the scene scripts, most of them extension methods.
/// </summary>
public static class HelperExtensions
{
    /// <summary>
    /// An active object of the type if there is one, otherwise an inactive one.
    /// </summary>
    public static T FindFirstSceneObject<T>() where T : Object
    {
        return Object.FindObjectOfType<T>() ?? Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
    }

    /// <summary>
    /// Destroy is deferred, so the children still count until the end of the frame.
    /// </summary>
    public static void DestroyChildObjects(this Transform parent)
    {
        foreach (Transform child in parent)
        {
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Calls the behaviour's method of that name (private ones too) with the arguments after the
    /// delay; a zero delay still waits for the next frame.
    /// </summary>
    public static void Invoke(MonoBehaviour behaviour, string methodName, float delay, object[] args)
    {
        behaviour.StartCoroutine(InvokeAfter(behaviour, methodName, delay, args));
    }

    private static IEnumerator InvokeAfter(MonoBehaviour behaviour, string methodName, float delay, object[] args)
    {
        yield return new WaitForSeconds(delay);
        behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(behaviour, args);
    }

    /// <summary>
    /// Where the target's pivot lies in the local space of the given rect.
    /// </summary>
    public static Vector2 GetLocalPointInRectangle(this RectTransform target, RectTransform space)
    {
        return space.InverseTransformPoint(target.position);
    }

    /// <summary>
    /// The target's four corners (as GetWorldCorners orders them) in the local space of the given
    /// rect.
    /// </summary>
    public static void GetLocalCornersInRectangle(this RectTransform target, Vector3[] corners, RectTransform space)
    {
        target.GetWorldCorners(corners);
        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] = space.InverseTransformPoint(corners[i]);
        }
    }

    /// <summary>
    /// Where a point of the board, seen by the main camera, lies in the canvas's local space.
    /// </summary>
    public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 worldPosition)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Camera.main.WorldToScreenPoint(worldPosition), null, out localPoint);
        return localPoint;
    }

    /// <summary>
    /// A float from min up to (not including) max; 0 to 1 by default.
    /// </summary>
    public static float RandomRangeFloat(this System.Random random, float min = 0f, float max = 1f)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
