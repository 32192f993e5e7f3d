/*
 * Displays a memorandum card's details in its widget and offers only a close action that dismisses
 * the popup.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

public class MemorandumDetailPopup : MonoBehaviour
{
	[SerializeField]
	private EventCardMemorandumWidget detailWidget;

	public void SetInfo(GameState gameState, Row cardInfo)
	{
		detailWidget.SetInfo(cardInfo);
	}

	public void OnCloseButtonClicked()
	{
		UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
	}
}
