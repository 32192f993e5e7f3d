/*
 * Shows two event cards side by side so the current player can bury one of them. The two card
 * indexes come from the game row's surveillance fields and are looked up in the static event card
 * table. Each row is built into the matching widget prefab and pinned to the left or right slot.
 * The left button buries card A and the right button card B. The dialog opens from the drawn
 * police card position and closes on a phase change.
 */
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using GaldaTec.RulesEngine;


public class SurveillanceDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Image characterPortraitImage;
    /// <summary>
    /// Slots for the card widgets: card A goes left and card B right, matching the buttons that
    /// bury A and B.
    /// </summary>
    [SerializeField] private RectTransform leftParent;
    [SerializeField] private RectTransform rightParent;

    /// <summary>
    /// InstantiateEventCard picks one of these three prefabs for each card from its type and
    /// special key.
    /// </summary>
    [SerializeField] private GameObject emergencyCardPrefab;
    [SerializeField] private GameObject memorandumCardPrefab;
    [SerializeField] private GameObject incidentCardPrefab;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(playerID).portraitSprite;

        UnityGameState unityGameState = UI.Instance.GameState;
        // Static card data comes from the current UnityGameState, while the two indexes come from
        // the state passed in.
        Database staticData = unityGameState.CurrentState.staticData.data;

        //  ------------------

        int surveillanceCardIndex_A = (int)(float)state.state["game"].First().Get<Number>("surveillanceCard_A");
        int surveillanceCardIndex_B = (int)(float)state.state["game"].First().Get<Number>("surveillanceCard_B");

        // Where plus First picks the static card row whose index field equals the stored index.
        Row surveillanceCardInfo_A = staticData["eventCards"].Where("index", surveillanceCardIndex_A).First();
        Row surveillanceCardInfo_B = staticData["eventCards"].Where("index", surveillanceCardIndex_B).First();

        GameObject eventCard_A = InstantiateEventCard(surveillanceCardInfo_A);
        GameObject eventCard_B = InstantiateEventCard(surveillanceCardInfo_B);

        // A null widget leaves its slot empty, but the dialog still opens and both bury buttons
        // stay in place.
        if (eventCard_A != null)
            AnchorObject(eventCard_A.GetComponent<RectTransform>(), leftParent);
        if (eventCard_B != null)
            AnchorObject(eventCard_B.GetComponent<RectTransform>(), rightParent);

        Open(UI.Instance.DrawnPoliceCardPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "PHASE":

                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    public void OnLeftButtonClicked()
    {
        OnButtonClick("SURVEILLANCE_BURYA");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("SURVEILLANCE_BURYB");
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Puts pivot and both anchors at top-centre (0.5, 1) and zeroes the anchored position, so the
    /// card's top edge sits centred on the slot's top edge. SetParent with false keeps local values
    /// rather than world position, so the zero position set afterwards is relative to the slot.
    /// </summary>
    private void AnchorObject(RectTransform child, RectTransform parent)
    {
        child.pivot = new Vector2(0.5f, 1f);
        child.anchorMin = new Vector2(0.5f, 1f);
        child.anchorMax = new Vector2(0.5f, 1f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Special cards become a memo or an incident widget, and every other type becomes an emergency
    /// widget. A special key that matches neither returns null, and that card is then left out.
    /// </summary>
    private GameObject InstantiateEventCard(Row cardInfo)
    {
        GameObject eventCard = null;

        // Compared as a plain string; any type other than "special" takes the emergency branch
        // below.
        string cardType = (string)cardInfo.Get<Text>("type");
        if (cardType == "special")
        {
            string specialKey = cardInfo.Get<Text>("special");
            if (UI.Instance.Assets.CardIsMemo(specialKey))
            {
                eventCard = Instantiate(memorandumCardPrefab);
                EventCardMemorandumWidget memoWidget = eventCard.GetComponent<EventCardMemorandumWidget>();
                memoWidget.SetInfo(cardInfo);
            }
            else if (UI.Instance.Assets.CardIsIncident(specialKey))
            {
                eventCard = Instantiate(incidentCardPrefab);
                EventCardIncidentWidget incidentWidget = eventCard.GetComponent<EventCardIncidentWidget>();
                incidentWidget.SetInfo(cardInfo);
            }
            else
            {
                Debug.LogWarning("could not create event card");
            }
        }
        else
        {
            eventCard = Instantiate(emergencyCardPrefab);
            EventCardEmergencyWidget emergencyWidget = eventCard.GetComponent<EventCardEmergencyWidget>();
            // Emergency widgets also receive the current game state, while memo and incident
            // widgets get only the card row.
            emergencyWidget.SetInfo(UI.Instance.GameState.CurrentState, cardInfo, false);
        }

        return eventCard;
    }

    #endregion

}
