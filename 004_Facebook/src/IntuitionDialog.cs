/*
 * Shows the current player's portrait and one peeked event card, with a bury or leave choice.
 * OnCreate looks up the card in the static eventCards table by the game's peekCard index. It
 * builds a widget from one of three prefabs according to the card's type and special tag, anchors
 * it at the top centre, and opens at the player's portrait. The two buttons send the bury and
 * leave choices through OnButtonClick, and the dialog dismisses itself on CHOICE_INTUITION_MADE.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class IntuitionDialog : AbstractModalDialog
{
	[SerializeField]
    private Image characterPortraitImage;
	[SerializeField]
    private RectTransform widgetParent;
    [SerializeField]
    private GameObject emergencyCardPrefab;
    [SerializeField]
    private GameObject memorandumCardPrefab;
    [SerializeField]
    private GameObject incidentCardPrefab;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
		// find out who is active
		Row currentPlayerInfo = state.state["game"].First().Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(policeId).portraitSprite;
		
		// setup event display
		UnityGameState gameState = UI.Instance.GameState;
		Database data = gameState.CurrentState.staticData.data;
		int peekCard = (int)(float)state.state["game"].First().Get<Number>("peekCard");
		// The game row holds only the card number; the card's data comes from static data matched
		// on the index column.
		Row cardInfo = data["eventCards"].Where("index", peekCard).First();
		GameObject newCardObject = InstantiateEventCard(cardInfo);
		// If no prefab matched, InstantiateEventCard returns null and the dialog opens without a card.
		if (newCardObject != null)
		{
			RectTransform cardObject = newCardObject.transform as RectTransform;
			AnchorObject(cardObject, widgetParent);
		}

		// open the dialog
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		switch (tokens[0])
		{
			case "CHOICE_INTUITION_MADE":
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void OnLeftButtonClicked()
	{
		OnButtonClick("CHOICE_INTUITION_BURY");
	}

	public void OnRightButtonClicked()
	{
		OnButtonClick("CHOICE_INTUITION_LEAVE");
	}

	/// <summary>
	/// A non-special card always gets the emergency prefab. A special card gets the memorandum or
	/// the incident prefab depending on which Assets check accepts its special tag, with the memo
	/// check tried first.
	/// </summary>
	private GameObject InstantiateEventCard(Row cardInfo)
	{
		GameObject obj = null;
		string type = (string)cardInfo.Get<Text>("type");
		string title = (string)cardInfo.Get<Text>("title");
		// Logs the title every time a card is built, whichever prefab is used.
		Debug.Log("title: " + title);
		if (type == "special")
		{
			Text special = cardInfo.Get<Text>("special");
			if (UI.Instance.Assets.CardIsMemo((string)special))
			{
				obj = GameObject.Instantiate(memorandumCardPrefab);
				EventCardMemorandumWidget widget = obj.GetComponent<EventCardMemorandumWidget>();
				widget.SetInfo(cardInfo);
			}
			else if (UI.Instance.Assets.CardIsIncident((string)special))
			{
				obj = GameObject.Instantiate(incidentCardPrefab);
				EventCardIncidentWidget widget = obj.GetComponent<EventCardIncidentWidget>();
				widget.SetInfo(cardInfo);
			}
			else
			{
				Debug.LogWarning("could not create event card");
			}
		}
		else
		{
			obj = GameObject.Instantiate(emergencyCardPrefab);
			EventCardEmergencyWidget widget = obj.GetComponent<EventCardEmergencyWidget>();
			// Unlike the other two widgets, the emergency widget also receives the current game
			// state, with false as its third argument.
			widget.SetInfo(UI.Instance.GameState.CurrentState, cardInfo, false);
		}
		return obj;
	}

	/// <summary>
	/// Setting the pivot and anchors to (0.5, 1) and zeroing the offset puts the card's top edge at
	/// the parent's top centre. SetParent with false keeps the prefab's local layout.
	/// </summary>
	private void AnchorObject(RectTransform child, RectTransform parent)
    {
        //position the object
        child.pivot = new Vector2(0.5f, 1f);
        child.anchorMin = new Vector2(0.5f, 1f);
        child.anchorMax = new Vector2(0.5f, 1f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }
}
