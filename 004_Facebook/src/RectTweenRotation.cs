using UnityEngine;

/// <summary>
/// Turns the local rotation between two sets of Euler angles along the shorter arc, so a card at
/// 345 degrees tweened to -15 stays still rather than spinning round.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTweenRotation : TweenBase
{
    public Vector3 from;

    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localRotation = TweenMath.SlerpUnclamped(Quaternion.Euler(from), Quaternion.Euler(to), factor);
    }
}
