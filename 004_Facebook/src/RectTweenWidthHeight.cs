using UnityEngine;

/// <summary>
/// Drives the rect's width and height (rect.size) from 'from' to 'to', keeping its anchors.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTweenWidthHeight : TweenBase
{
    public Vector2 from;

    public Vector2 to;

    protected override void OnUpdate(float factor)
    {
        Vector2 size = TweenMath.LerpUnclamped(from, to, factor);
        var rectTransform = (RectTransform)transform;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
    }
}
