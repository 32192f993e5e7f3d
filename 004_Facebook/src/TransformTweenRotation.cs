/*
 * Tweens a transform's local rotation between two Euler-angle endpoints. Each update converts both
 * endpoints to quaternions and interpolates between them spherically.
 */
using UnityEngine;
public class TransformTweenRotation : TransformTweenBase
{
    public Vector3 from;

    public Vector3 to;

    public Quaternion Value
    {
        get
        {
            return Transform.localRotation;
        }

        set
        {
            Transform.localRotation = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        Value = TweenMath.SlerpUnclamped(Quaternion.Euler(from), Quaternion.Euler(to), factor);
    }

    protected override void Reset()
    {
        // eulerAngles returns angles normalised by Unity into 0 to 360, so the stored values may
        // differ from negative angles typed in the inspector.
        from = to = Transform.localRotation.eulerAngles;
    }

    [ContextMenu("Set 'From' To Current Value")]
    public override void SetFromToCurrentValue()
    {
        from = Transform.localRotation.eulerAngles;
    }

    [ContextMenu("Set 'To' To Current Value")]
    public override void SetToToCurrentValue()
    {
        to = Transform.localRotation.eulerAngles;
    }
}
