/*
 * Base for skill widgets that subclasses build from a player row and update from event tokens. It
 * also animates the widget's position and scale through tween components that live on the same
 * object. Each tween component is looked up once when first used and then reused.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

public abstract class AbstractSkillWidget : MonoBehaviour
{
    private RectTransform rectTransform;
    private RectTweenPosition positionTween;
    private RectTweenScale scaleTween;

    public RectTransform RectTransform
    {
        get
        {
            rectTransform = rectTransform ?? GetComponent<RectTransform>();
            return rectTransform;
        }
    }

    private RectTweenPosition PositionTween
    {
        get
        {
            positionTween = positionTween ?? GetComponent<RectTweenPosition>();
            return positionTween;
        }
    }

    private RectTweenScale ScaleTween
    {
        get
        {
            scaleTween = scaleTween ?? GetComponent<RectTweenScale>();
            return scaleTween;
        }
    }

    //--------------------------------------------------------------------------
    // PUBLIC METHODS
    //--------------------------------------------------------------------------
    public abstract void Create(GameState state, Row playerInfo);
    public abstract void ProcessEvent(string[] tokens, Database state);

    public void TweenToPosition(Vector2 position, float duration)
    {
        // Starts from the current anchored position, so a tween that begins mid-move carries on
        // from wherever the widget is now.
        PositionTween.from = RectTransform.anchoredPosition;
        PositionTween.to = position;
        PositionTween.duration = duration;

        PositionTween.ResetAndPlay(true);
    }

    public void TweenToScale(Vector3 scale, float duration)
    {
        // Like the position tween, this starts from the current local scale instead of a fixed
        // value.
        ScaleTween.from = RectTransform.localScale;
        ScaleTween.to = scale;
        ScaleTween.duration = duration;

        ScaleTween.ResetAndPlay(true);
    }
}
