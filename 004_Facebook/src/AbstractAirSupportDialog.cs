/*
 * Shared base for the air-support dialogs: it holds the card drop target and its highlight,
 * reports the selected card index, and leaves the handling of card drops and removals to each
 * subclass.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractAirSupportDialog : AbstractModalDialog
{
	[SerializeField] protected AirSupportPoliceCardDropTarget dropTarget;
	[SerializeField] protected GameObject dropHighlight;
	
	protected PlayerPoliceCard cachedCard;

	public int SelectedCard
	{
		get
		{
			// Yields -1 when no drop target is assigned; otherwise the target's cached card index.
			if (dropTarget) { return dropTarget.GetCachedCardIndex(); }
			return -1;
		}
	}

	public void ActivateDropHighlight()
	{
		if (dropHighlight) { dropHighlight.SetActive(true); }
	}

	public void DeactivateDropHighlight()
	{
		if (dropHighlight) { dropHighlight.SetActive(false); }
	}

	public abstract void OnCardDropped(PlayerPoliceCard card);

	public abstract void OnCardRemoved(PlayerPoliceCard card);
}
