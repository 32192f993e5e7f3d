using UnityEngine;

/// <summary>
/// Drives localScale from 'from' to 'to'. Both ends default to one, like TransformTweenScale.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTweenScale : TweenBase
{
    public Vector3 from = Vector3.one;

    public Vector3 to = Vector3.one;

    public Vector3 Value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    public void SetFromToCurrentValue() { from = Value; }

    protected override void OnUpdate(float factor)
    {
        Value = TweenMath.LerpUnclamped(from, to, factor);
    }
}
