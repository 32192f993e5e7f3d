using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Discards a dragged police card from its hand, if the rules allow it now.
/// </summary>
public class DiscardDropArea : MonoBehaviour, IDragDropTarget
{
	public void DiscardCard(PoliceCardDragGhost ghost)
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		string text = "DISCARD_FROM_HAND\\" + (int)((float)ghost.CardInfo.Get<Number>("index"));
		if (gameplayScreen.PleaseMayI(text))
		{
			gameState.SetCommand(text);
		}
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}
}
