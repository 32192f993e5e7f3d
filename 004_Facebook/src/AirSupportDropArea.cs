using System.Linq;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Takes a dragged air-support card and asks for the air support the rules allow now.
/// </summary>
public class AirSupportDropArea : MonoBehaviour, IDragDropTarget
{
	public void DropCard(PoliceCardDragGhost ghost)
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		int index = (int)((float)ghost.CardInfo.Get<Number>("index"));
		// The first allowed of these is sent; if none is, nothing is.
		string command = new string[]
		{
			"AIR_SUPPORT_BUST_PUNKS\\" + index,
			"AIR_SUPPORT_EMERGENCY\\" + index,
			"AIR_SUPPORT_STOP_EXPLOSION\\" + index,
			"AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + index
		}.FirstOrDefault(c => gameplayScreen.PleaseMayI(c));
		if (command != null)
		{
			gameState.SetCommand(command);
		}
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}
}
