/*
 * Keeps a donut widget and a special skill widget pinned beside the right edge of a parent hand
 * widget. Each frame, Update moves it toward that edge at a capped speed, and the cap is higher
 * while the parent is tweening. Create fills both widgets from a player row and shows the skill
 * widget only for the SWAT or connected skill. SetParent must run before Open or Close, because it
 * caches the scale tween that they play and the rect that Update moves.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using System.Collections.Generic;
using UnityEngine;

public class DonutSpecialSkillWidget : MonoBehaviour
{
    [SerializeField]
    private PlayerDonutWidget donutWidget = null;
    [SerializeField]
    private PlayerSpecialSkillWidget skillWidget = null;
    /// <summary>
    /// Top speed in anchored units per second while the parent hand is tweening, so the widget can
    /// keep up.
    /// </summary>
    [SerializeField]
    private float maxMoveTweenDelta = 2500;
    /// <summary>
    /// Top speed when the parent is still. At 500 and 60 frames per second, the widget moves at
    /// most about 8.3 units per frame.
    /// </summary>
    [SerializeField]
    private float maxMoveStaticDelta = 500;
    [SerializeField]
    private float positionPadding = 0;

    private PlayerHandWidget parentWidget;
    private RectTransform rectTransform;
    private RectTweenScale scaleTween;
    private Vector3[] worldCorners;

    //--------------------------------------------------------------------------
    // PROPERTIES
    //--------------------------------------------------------------------------
    public RectTransform DonutRect
    {
        get { return donutWidget.RectTransform; }
    }

    public RectTransform SkillRect
    {
        get { return skillWidget.RectTransform; }
    }

    public PlayerDonutWidget DonutWidget
    {
        get { return donutWidget; }
    }

    //--------------------------------------------------------------------------
    // UNITY METHODS
    //--------------------------------------------------------------------------
    private void Update()
    {
        // Nothing moves until SetParent has supplied the parent and cached this widget's rect.
        if (parentWidget && parentWidget.RectTransform && rectTransform)
        {
            var maxMove = parentWidget.IsTweening ? maxMoveTweenDelta : maxMoveStaticDelta;

            parentWidget.RectTransform.GetWorldCorners(worldCorners);
            // Takes the parent's rightmost corner, but uses the parent's vertical center for the
            // height.
            var worldPosition = (Vector3)parentWidget.GetRightmostWorldCorner();
            worldPosition.y = parentWidget.RectTransform.position.y;
            // The target's offset in this rect's local space is added to the current anchored
            // position, which gives the anchored position to aim for. The padding is then added on
            // the x axis.
            Vector2 anchoredPosition = rectTransform.InverseTransformPoint(worldPosition) + (Vector3)rectTransform.anchoredPosition;
            anchoredPosition.x += positionPadding;
            // MoveTowards limits each frame's step to maxMove times the frame time, so the widget
            // eases toward a moving target instead of jumping.
            Vector2 targetPosition = Vector2.MoveTowards(rectTransform.anchoredPosition, anchoredPosition, maxMove * Time.deltaTime);
            rectTransform.anchoredPosition = targetPosition;
        }
    }

    //--------------------------------------------------------------------------
    // PUBLIC METHODS
    //--------------------------------------------------------------------------
    public void Create(GameState state, Row player)
    {
        donutWidget.Create(state, player);
        skillWidget.Create(state, player);

        List<Text> skills = player.Get<Group<Text>>("skills");

        bool hasSkill = false;

        foreach (Text skill in skills)
        {
            // Null entries in the skills group are skipped.
            if (skill == null)
            {
                continue; // We are on a page fold and need to continue to the next skill.
            }

            // The check is case-sensitive and matches exactly "SWAT" or "connected".
            if (skill == (Text)"SWAT" || skill == (Text)"connected")
            {
                hasSkill = true;
            }
        }

        skillWidget.gameObject.SetActive(hasSkill);
    }

    public void SetParent(PlayerHandWidget parent)
    {
        scaleTween = GetComponent<RectTweenScale>();
        // Puts the tween at its start pose and disables it, so it stays there until Open plays it
        // forward.
        scaleTween.Sample(0);
        scaleTween.enabled = false;

        rectTransform = GetComponent<RectTransform>();
        worldCorners = new Vector3[4];

        parentWidget = parent;
    }

    /// <summary>
    /// Open plays the scale tween forward and Close plays it in reverse, each over the given
    /// duration.
    /// </summary>
    public void Open(float duration)
    {
        scaleTween.duration = duration;
        scaleTween.PlayForward();
    }

    public void Close(float duration)
    {
        scaleTween.duration = duration;
        scaleTween.PlayReverse();
    }
}
