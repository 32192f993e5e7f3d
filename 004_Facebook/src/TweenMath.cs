using System;
using UnityEngine;

/// <summary>
/// Interpolation that keeps going past either end, for factors outside 0..1.
/// </summary>
public static class TweenMath
{
    public static Vector3 LerpUnclamped(Vector3 from, Vector3 to, float factor)
    {
        return from + (to - from) * factor;
    }

    /// <summary>
    /// Takes the shorter arc between the two rotations.
    /// </summary>
    public static Quaternion SlerpUnclamped(Quaternion from, Quaternion to, float factor)
    {
        float dot = Quaternion.Dot(from, to);
        if (dot < 0f)
        {
            to = new Quaternion(-to.x, -to.y, -to.z, -to.w);
            dot = -dot;
        }

        // Nearly equal rotations: the sines below would divide by almost zero.
        float a = 1f - factor, b = factor;
        if (dot < 0.9995f)
        {
            double angle = Math.Acos(dot), sin = Math.Sin(angle);
            a = (float)(Math.Sin(a * angle) / sin);
            b = (float)(Math.Sin(b * angle) / sin);
        }

        var q = new Quaternion(from.x * a + to.x * b, from.y * a + to.y * b, from.z * a + to.z * b, from.w * a + to.w * b);
        float length = (float)Math.Sqrt(Quaternion.Dot(q, q));
        return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
    }
}
