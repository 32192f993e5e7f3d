/*
 * Slides an evidence panel sideways. The player can drag it, release it so it snaps open or shut,
 * or call Toggle. While dragging, the pointer handlers move anchoredPosition directly; on release,
 * Expand or Collapse set a tween target that Update approaches at a fixed speed. The down, dragged
 * and tweening flags stop a new drag from starting mid-tween and let a plain tap end without
 * snapping. An x of 0 is the collapsed position, and any positive x counts as open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EvidenceDragTab : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{

    [SerializeField]
    private RectTransform evidenceWidget;

    [SerializeField]
    private float expandCollapseThreshold = 200f;
    [SerializeField]
    private float centerOffset = -100f;
    [SerializeField, MinValue(0f)]
    private float minDelta = 2000f;
    [SerializeField, MinValue(0f)]
    private float maxDelta = 2500f;

    private bool enableDrag = true;
    private bool down = false;
    private bool dragged = false;
    private bool tweening = false;
    private float downOffset;
    private Vector2 lastDragDelta = Vector2.zero;
    private Vector2 tweenTarget = Vector2.zero;
    private float actualDelta;
    private RectTransform canvasTransform;

    void Start()
    {
        // Needs a Canvas among the parents, because its width sets the expanded position.
        canvasTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        evidenceWidget.anchoredPosition = new Vector2(0f, evidenceWidget.anchoredPosition.y);
    }

    void Update()
    {
        if (tweening)
        {
            Vector2 currentPos = evidenceWidget.anchoredPosition;
            // MoveTowards moves actualDelta units per second and returns the target exactly once
            // it is within reach, so the equality test ends the tween.
            Vector2 newPos = Vector2.MoveTowards(currentPos, tweenTarget, actualDelta * Time.deltaTime);
            evidenceWidget.anchoredPosition = newPos;
            if (newPos == tweenTarget)
            {
                tweening = false;
            }
        }
    }

    public void Enable()
    {
        enableDrag = true;
    }

    public void Disable()
    {
        enableDrag = false;
    }

    public void Toggle()
    {
        if (tweening || !enableDrag)
        {
            return;
        }

        if (evidenceWidget.anchoredPosition.x > 0f)
        {
            Collapse(maxDelta);
        }
        else
        {
            Expand(maxDelta);
        }
    }

    #region IPointerDownHandler implementation

    public void OnPointerDown(PointerEventData eventData)
    {
        if (down || tweening || !enableDrag)
        {
            return;
        }

        down = true;

        Vector2 touchPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(evidenceWidget, eventData.position, null, out touchPos);

        // Stores the reference value that OnDrag subtracts from each new local pointer position.
        // Example: width 400, pivot 0.5 and a touch at local x -150 give 200 - 150 = 50.
        downOffset = evidenceWidget.rect.width * (1f - evidenceWidget.pivot.x) + touchPos.x;
    }
    #endregion

    #region IPointerUpHandler implementation

    public void OnPointerUp(PointerEventData eventData)
    {
        if (dragged)
        {
            // The direction of the last drag step picks the rule. Moving right opens the panel
            // once x passes the threshold; moving left closes it only if x has fallen more than
            // the threshold short of the last tween target.
            if (lastDragDelta.x > 0)
            {
                if (evidenceWidget.anchoredPosition.x > expandCollapseThreshold)
                {
                    Expand(eventData.delta.x);
                }
                else
                {
                    Collapse(eventData.delta.x);
                }
            }
            else
            {
                if (evidenceWidget.anchoredPosition.x < tweenTarget.x - expandCollapseThreshold)
                {
                    Collapse(eventData.delta.x);
                }
                else
                {
                    Expand(eventData.delta.x);
                }
            }
        }

        dragged = false;
        down = false;
    }
    #endregion

    #region IDragHandler implementation

    public void OnDrag(PointerEventData eventData)
    {
        if (!down)
        {
            return;
        }

        dragged = true;
        lastDragDelta = eventData.delta;

        Vector2 newPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(evidenceWidget, eventData.position, null, out newPos);
        Vector2 newOffset = new Vector2(newPos.x - downOffset, 0);
        evidenceWidget.anchoredPosition += newOffset;
    }
    #endregion

    /// <summary>
    /// Snaps shut at once, keeping the current y, without starting a tween.
    /// </summary>
    public void Collapse()
    {
        evidenceWidget.anchoredPosition = new Vector2(0f, evidenceWidget.anchoredPosition.y);
    }

    private void Expand(float deltaX)
    {
        UI.Instance.GameplayScreen.EvidenceBoardWidget.HighlightNewEvidence(false);

        tweening = true;
        // With the defaults of 2000 and 2500, Max never returns less than maxDelta and Clamp then
        // caps it, so the speed is 2500 whatever deltaX is.
        actualDelta = Mathf.Max(maxDelta, Mathf.Abs(deltaX));
        actualDelta = Mathf.Clamp(actualDelta, minDelta, maxDelta);

        // Example: canvas 1920, panel 800 and offset -100 give 800 + 560 - 100 = 1260.
        float expandedPos = evidenceWidget.rect.width + (canvasTransform.rect.width - evidenceWidget.rect.width) * 0.5f + centerOffset;
        float expandedPosY = evidenceWidget.anchoredPosition.y;
        tweenTarget = new Vector2(expandedPos, expandedPosY);
    }

    private void Collapse(float deltaX)
    {
        tweening = true;
        actualDelta = Mathf.Max(maxDelta, Mathf.Abs(deltaX));
        actualDelta = Mathf.Clamp(actualDelta, minDelta, maxDelta);
        tweenTarget = new Vector2(0f, evidenceWidget.anchoredPosition.y);
    }
}
