/*
 * Shows how many officers are available and starts a draggable ghost from that stock. SetCount
 * updates the label and switches between the grey overlay (at zero) and the highlight. OnBeginDrag
 * creates an OfficerDragGhost and forwards this and later drag events to it, so the ghost moves
 * while this widget stays in place.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainDialogOfficerWidget : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	[SerializeField]
	private Text countText;

	[SerializeField]
	private GameObject greyObject;

	[SerializeField]
	private GameObject highlight;

	[SerializeField]
	private GameObject dragClone;

	private int officerCount;

	private OfficerDragGhost cachedGhost;

	private RectTransform rectTransform;

	public void SetCount(int count)
	{
		this.officerCount = count;
		this.countText.text = this.officerCount.ToString();
		this.greyObject.SetActive(this.officerCount == 0);
		this.highlight.SetActive(this.officerCount > 0);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		this.rectTransform = (this.rectTransform ?? base.GetComponent<RectTransform>());
		// A destroyed ghost tests as false, so a new drag can start once the previous ghost has
		// been destroyed at drag end.
		if (!this.cachedGhost && this.officerCount > 0)
		{
			Transform transform = UI.Instance.GameplayScreen.transform;
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.dragClone);
			RectTransform rectTransform = gameObject.transform as RectTransform;
			// Parented to the widget first so it starts at the widget's anchored origin, then
			// moved to the gameplay screen while keeping that world position.
			rectTransform.SetParent(this.rectTransform, false);
			rectTransform.anchoredPosition = Vector2.zero;
			rectTransform.SetParent(transform, true);
			this.cachedGhost = gameObject.GetComponent<OfficerDragGhost>();
			this.cachedGhost.AllowDrag(true);
			this.cachedGhost.OnBeginDrag(eventData);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (this.cachedGhost)
		{
			this.cachedGhost.OnDrag(eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (this.cachedGhost)
		{
			this.cachedGhost.OnEndDrag(eventData);
		}
	}
}
