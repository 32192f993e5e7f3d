/*
 * Tweens a transform's local scale between from and to through the Value property.
 */
using UnityEngine;
public class TransformTweenScale : TransformTweenBase
{
    /// <summary>
    /// Both ends default to unit scale, so a newly added tween does not shrink the object to zero
    /// size.
    /// </summary>
    public Vector3 from = Vector3.one;

    public Vector3 to = Vector3.one;

    public Vector3 Value
    {
        get
        {
            return Transform.localScale;
        }

        set
        {
            Transform.localScale = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        Value = TweenMath.LerpUnclamped(from, to, factor);
    }

    protected override void Reset()
    {
        // Copies the current scale to both ends, so the tween does nothing until one of them is
        // edited.
        from = to = Transform.localScale;
    }

    [ContextMenu("Set 'From' To Current Value")]
    public override void SetFromToCurrentValue()
    {
        from = Transform.localScale;
    }

    [ContextMenu("Set 'To' To Current Value")]
    public override void SetToToCurrentValue()
    {
        to = Transform.localScale;
    }
}
