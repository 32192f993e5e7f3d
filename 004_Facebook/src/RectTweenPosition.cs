/*
 * Moves a UI element by setting its anchoredPosition from the factor TweenBase passes in; either
 * end can be set directly or taken from where the element stands now.
 */
using UnityEngine;

/// <summary>
/// Drives anchoredPosition from 'from' to 'to'; the factor is not clamped.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTweenPosition : TweenBase
{
    public Vector2 from;

    public Vector2 to;

    private RectTransform rectTransform;

    private RectTransform RectTransform
    {
        get
        {
            rectTransform = rectTransform ?? (RectTransform)transform;
            return rectTransform;
        }
    }

    public void SetFrom(Vector2 value) { from = value; }

    public void SetTo(Vector2 value) { to = value; }

    public void SetFromToCurrentValue() { from = RectTransform.anchoredPosition; }

    public void SetToToCurrentValue() { to = RectTransform.anchoredPosition; }

    protected override void OnUpdate(float factor)
    {
        // Unclamped: a factor of 1.2 from (0,0) to (100,0) gives (120,0).
        RectTransform.anchoredPosition = TweenMath.LerpUnclamped(from, to, factor);
    }
}
