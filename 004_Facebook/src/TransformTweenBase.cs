using UnityEngine;

/// <summary>
/// A tween of the object's own Transform; each subclass says which value moves.
/// </summary>
public abstract class TransformTweenBase : TweenBase
{
    private Transform cachedTransform;

    protected Transform Transform
    {
        get
        {
            cachedTransform = cachedTransform ?? transform;
            return cachedTransform;
        }
    }

    /// <summary>
    /// Unity calls this when the component is added in the editor.
    /// </summary>
    protected virtual void Reset() { }

    public abstract void SetFromToCurrentValue();

    public abstract void SetToToCurrentValue();
}
