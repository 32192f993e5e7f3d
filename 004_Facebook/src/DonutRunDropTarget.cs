/*
 * Stands for another player as a drop target of the donut run: OnDragDrop accepts every donut, the
 * dragged donut then reparents itself under this object, and DonutCount counts those children.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One other player in the donut-run dialog; the donuts dropped on them sit under this object.
/// </summary>
public class DonutRunDropTarget : MonoBehaviour, IDragDropTarget, IDragHighlightable
{
	[SerializeField]
	private Image portraitImage = null;
	[SerializeField]
	private GameObject highlight = null;

	private Row player;

	public Row Player { get { return player; } }

	/// <summary>
	/// Counts the donuts in the hierarchy below, so a donut dragged off to the dialog drops out of
	/// the count.
	/// </summary>
	public int DonutCount { get { return GetComponentsInChildren<DonutRunDragDonut>().Length; } }

	public void SetInfo(Row player)
	{
		this.player = player;
		portraitImage.sprite = UI.Instance.Assets.GetOtherPlayerSprite((string)player.Get<Row>("police").Get<HardCore.Blackboard.Text>("id"));
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}

	public void ActivateHighlight()
	{
		if (highlight)
		{
			highlight.SetActive(true);
		}
	}

	public void DeactivateHighlight()
	{
		if (highlight)
		{
			highlight.SetActive(false);
		}
	}
}
