/*
 * Tweens a transform's position between from and to by writing through the Value property on each
 * OnUpdate call. useWorldPosition decides whether world or local position is used.
 */
using UnityEngine;
public class TransformTweenPosition : TransformTweenBase
{
    public Vector3 from;

    public Vector3 to;

    [HideInInspector]
    public bool useWorldPosition;

    public Vector3 Value
    {
        get
        {
            return useWorldPosition ? Transform.position : Transform.localPosition;
        }

        set
        {
            if (useWorldPosition)
                Transform.position = value;
            else
                Transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        // The factor is handed to TweenMath without clamping.
        Value = TweenMath.LerpUnclamped(from, to, factor);
    }

    protected override void Reset()
    {
        // Both ends start at the current position, so the tween has no visible effect until one of
        // them is changed.
        from = to = useWorldPosition ? Transform.position : Transform.localPosition;
    }

    [ContextMenu("Set 'From' To Current Value")]
    public override void SetFromToCurrentValue()
    {
        from = useWorldPosition ? Transform.position : Transform.localPosition;
    }

    [ContextMenu("Set 'To' To Current Value")]
    public override void SetToToCurrentValue()
    {
        to = useWorldPosition ? Transform.position : Transform.localPosition;
    }
}
