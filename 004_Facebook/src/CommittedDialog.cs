/*
 * Shows a preview of one event card so the player can cancel or allow it. OnCreate sets the
 * player's portrait, reads the "committedPreviewCard" index, finds the static "eventCards" row
 * with that index, and has InstantiateEventCard build the matching card widget under parentWidget.
 * The left button sends CHOICE_COMMITTED_CANCELEVENT and the right button sends
 * CHOICE_COMMITTED_ALLOWEVENT. The dialog closes when CHOICE_COMMITTED_MADE arrives.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using UnityEngine;
using UnityEngine.UI;

public class CommittedDialog : AbstractModalDialog
{
    [SerializeField] private Image characterPortraitImage;
    [SerializeField] private RectTransform parentWidget;
    [SerializeField] private GameObject emergencyCardPrefab;
    [SerializeField] private GameObject memorandumCardPrefab;
    [SerializeField] private GameObject incidentCardPrefab;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
        var currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
	    var id = (string)currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(id).portraitSprite;

        // Show embedded card
	    var previewCard = (int)state.state["game"].First().Get<Number>("committedPreviewCard");
	    var eventCard = state.staticData.data["eventCards"].Where("index", previewCard).First();

	    // Without a card row the dialog still opens, showing only the portrait.
	    if (eventCard != null)
	    {
            var eventCardGameObject = InstantiateEventCard(eventCard);
	        // A null result comes from a special card that is neither a memorandum nor an
	        // incident.
	        if (eventCardGameObject != null)
	            AnchorObject(eventCardGameObject.GetComponent<RectTransform>(), parentWidget);
	    }
        
	    var openLocation = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(id);
        Open(openLocation);
    }

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
	    var command = tokens[0];

	    switch (command)
	    {
	        case "CHOICE_COMMITTED_MADE":
	            UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
	            break;
	    }
	}

    public void OnLeftButtonClicked()
	{
        OnButtonClick("CHOICE_COMMITTED_CANCELEVENT");
    }

	public void OnRightButtonClicked()
    {
        OnButtonClick("CHOICE_COMMITTED_ALLOWEVENT");
    }

    /// <summary>
    /// Docks the card at the top centre of parentWidget: top-centre pivot and anchors, a
    /// local-space reparent, and a zero offset.
    /// </summary>
    private void AnchorObject(RectTransform child, RectTransform parent)
    {
        child.pivot = new Vector2(0.5f, 1.0f);
        child.anchorMin = new Vector2(0.5f, 1.0f);
        child.anchorMax = new Vector2(0.5f, 1.0f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Chooses the prefab by the card's "type". A "special" card is a memorandum or an incident,
    /// depending on the asset lookup of its "special" key; every other type uses the emergency
    /// prefab.
    /// </summary>
    private GameObject InstantiateEventCard(Row cardInfo)
    {
        GameObject cardGameObject = null;

        var type = (string)cardInfo.Get<Text>("type");

        if (type == "special")
        {
            var special = cardInfo.Get<Text>("special");
            if (UI.Instance.Assets.CardIsMemo((string)special))
            {
                cardGameObject = Instantiate(memorandumCardPrefab);
                var eventWidget = cardGameObject.GetComponent<EventCardMemorandumWidget>();
                eventWidget.SetInfo(cardInfo);
            }

            else if (UI.Instance.Assets.CardIsIncident((string)special))
            {
                cardGameObject = Instantiate(incidentCardPrefab);
                var eventWidget = cardGameObject.GetComponent<EventCardIncidentWidget>();
                eventWidget.SetInfo(cardInfo);
            }
            else
            {
                // On this path no object is created and the method returns null.
                Debug.LogWarning("could not create event card");
            }
        }
        else
        {
            cardGameObject = Instantiate(emergencyCardPrefab);
            var eventWidget = cardGameObject.GetComponent<EventCardEmergencyWidget>();
            // The emergency widget reads the UI's current game state, not the state passed to
            // OnCreate.
            eventWidget.SetInfo(UI.Instance.GameState.CurrentState, cardInfo, false);
        }

        return cardGameObject;
    }
}
