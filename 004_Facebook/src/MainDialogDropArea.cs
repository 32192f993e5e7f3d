/*
 * Acts as the main dialog's drop zone: drops become game commands, and the matching card objects
 * are spawned into the scroll view's content. The Try methods only ask permission through
 * GameplayScreen.PleaseMayI and, when it is granted, pass the command string to the game state;
 * they create no UI. The Add methods instantiate prefabs under the scroll content, and
 * DestroyChildren empties it again.
 */
using System;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainDialogDropArea : MonoBehaviour, IDragDropTarget
{
	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private GameObject policeCardPrefab;

	[SerializeField]
	private GameObject donutPrefab;

	[SerializeField]
	private GameObject swatPrefab;

	public ScrollRect ScrollRect
	{
		get
		{
			return this.scrollRect;
		}
	}

	public void TryAddCard(PoliceCardDragGhost ghost)
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		// Backslash-separated command. For example, player id p1 with hand index 3 gives
		// REQUEST_ASSISTANCE_CARD\p1\3.
		string assistanceCommand = "REQUEST_ASSISTANCE_CARD\\" + ghost.PlayerId + "\\" + ghost.HandIndex;
		// The card's index is read as a float and truncated to an int, so 4.0 becomes
		// COMMIT_REDIRECT_TRAFFIC\4.
		string redirectCommand = string.Concat(new object[]
		{
			"COMMIT_REDIRECT_TRAFFIC\\",
			(int)((float)ghost.CardInfo.Get<Number>("index"))
		});
		// Assistance is tried first. Redirect is asked for only when assistance is refused, and
		// when both are refused nothing happens.
		if (gameplayScreen.PleaseMayI(assistanceCommand))
		{
			gameState.SetCommand(assistanceCommand);
		}
		else if (gameplayScreen.PleaseMayI(redirectCommand))
		{
			gameState.SetCommand(redirectCommand);
		}
	}

	public void TryAddDonut()
	{
		string command = "COMMIT_DONUT";
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		if (gameplayScreen.PleaseMayI(command))
		{
			gameState.SetCommand(command);
		}
	}

	public void TryAddSwat()
	{
		string command = "COMMIT_SWAT_TEAM";
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		if (gameplayScreen.PleaseMayI(command))
		{
			gameState.SetCommand(command);
		}
	}

	public void AddDonut()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.donutPrefab);
		RectTransform rectTransform = gameObject.transform as RectTransform;
		// worldPositionStays is false, so the prefab keeps its own local layout inside the
		// content.
		rectTransform.SetParent(this.scrollRect.content, false);
	}

	public void AddSwat()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.swatPrefab);
		RectTransform rectTransform = gameObject.transform as RectTransform;
		rectTransform.SetParent(this.scrollRect.content, false);
	}

	public void AddCard(Row cardInfo)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.policeCardPrefab);
		RectTransform rectTransform = gameObject.transform as RectTransform;
		rectTransform.SetParent(this.scrollRect.content, false);
		MainDialogPoliceCard componentInChildren = gameObject.GetComponentInChildren<MainDialogPoliceCard>();
		Tuple<string, int> idAndIndexForCard = UI.Instance.GameplayScreen.GetIdAndIndexForCard(cardInfo);
		// If no player and hand index is found for the card, it is still shown but SetInfo is
		// skipped, so it gets no sprites and no drag hooks.
		if (idAndIndexForCard != null)
		{
			componentInChildren.SetInfo(cardInfo, idAndIndexForCard.Item2, idAndIndexForCard.Item1);
		}
	}

	public void DestroyChildren()
	{
		this.scrollRect.content.DestroyChildObjects();
	}

	/// <summary>
	/// Always accepts, so a dragged police card can land on the area.
	/// </summary>
	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}
}
