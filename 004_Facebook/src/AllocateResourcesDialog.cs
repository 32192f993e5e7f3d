/*
 * Shows a modal where the current player drags police cards onto two player drop areas, one for
 * themselves and one for another player, and confirming sends two ALLOCATE_RESOURCE commands one
 * after the other. OnCreate fills the card slots and drop areas from the game state and opens the
 * dialog at the current player's portrait. Update watches which areas hold cards and enables the
 * confirm button only when both areas are filled. Confirm checks both commands, then sends the
 * first. The first GIVEN_ALLOCATE_RESOURCES event sends the second command, and the next such
 * event dismisses the dialog.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using ReadRow = HardCore.Blackboard.ReadRow;
using ReadGroup = HardCore.Blackboard.ReadGroup;
using ReadBoard = HardCore.Blackboard.ReadBoard;
using Array = HardCore.Blackboard.Array;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class AllocateResourcesDialog : AbstractModalDialog, IPoliceCardDialog
{
    [SerializeField]
    GameObject policeCardPrefab;
    [SerializeField]
    RectTransform[] policeCardAreas;
    [SerializeField]
    AllocateResourcesPlayerDropArea[] dropAreas;
    [SerializeField]
    Button confirmButton;
    [SerializeField]
    PoliceCardDetail policeCardDetail;

    /// <summary>
    /// Caches of the filled drop areas. Update sets them, RemoveCardFromDropArea clears them, and
    /// Confirm reads them.
    /// </summary>
    AllocateResourcesPlayerDropArea currentPlayerDropArea;
    AllocateResourcesPlayerDropArea otherPlayerDropArea;
    /// <summary>
    /// Set after the first GIVEN_ALLOCATE_RESOURCES event, so the second event closes the dialog
    /// instead of sending commandB again.
    /// </summary>
    bool processedA = false;
    string commandA,
        commandB;

    void Update()
    {
        // Update only records filled areas and never clears a field. Clearing is left to
        // RemoveCardFromDropArea.
        foreach (var dropArea in dropAreas)
        {
            if (dropArea.AssignedCard)
            {
                if (dropArea.IsCurrentPlayer)
                {
                    currentPlayerDropArea = dropArea;
                }
                else
                {
                    otherPlayerDropArea = dropArea;
                }
            }
        }
        // Confirm reads both cached areas, so it stays disabled until a card sits in the current
        // player's area and in another player's area.
        confirmButton.interactable = currentPlayerDropArea != null
            && otherPlayerDropArea != null;
    }

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {

        List< Row > cards = state.state["game"].First().Get<Group<Row>>( "allocateResources" );
        List< Row > players = state.state["players"].Get( );
        Row currentPlayer = state.state["game"].First( ).Get<Row>( "currentPlayer" );

        //Create Police Cards:
        for (int i = 0; i < policeCardAreas.Length; i++)
            if (i < cards.Count)
            {
                // Slot i shows card i and unused slots are hidden. With 3 slots and 2 cards, slots
                // 0 and 1 show cards and slot 2 is hidden. Cards beyond the slot count get no
                // slot.
                policeCardAreas[i].gameObject.SetActive( true );
                CreatePoliceCard( cards[i], policeCardAreas[i] );
            }
            else
            {
                policeCardAreas[i].gameObject.SetActive( false );
            }

        //Set up drop zones
        for (int i = 0; i < dropAreas.Length; i++)
        {
            // Drop areas match players by list index, and areas past the player count are hidden.
            dropAreas[i].gameObject.SetActive( i < players.Count );
            if ( i < players.Count )
                dropAreas[i].SetInfo( players[i], currentPlayer );
        }

        // Starts disabled until Update sees both areas filled.
        confirmButton.interactable = false;
        string endingPoliceID = currentPlayer.Get<Row>( "police" ).Get<Text>( "id" );
        Vector2 pos = UI.Instance.GameplayScreen.GetPlayerPortraitPosition( endingPoliceID );
        Open( pos );
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "GIVEN_ALLOCATE_RESOURCES":
                // The first confirmation of commandA triggers commandB. Only the second
                // confirmation closes the dialog.
                if ( !processedA )
                {
                    processedA = true;
                    UI.Instance.GameState.SetCommand( commandB );
                }
                else
                    UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
            case "PHASE":
                break;
        }
    }

    public void RemoveCardFromDropArea(AllocateResourcesPoliceCard card)
    {
        foreach (var dropArea in dropAreas)
        {
            if (dropArea.AssignedCard == card)
            {
                dropArea.AssignCard(null);
                if (dropArea.IsCurrentPlayer)
                {
                    currentPlayerDropArea = null;
                }
                else
                {
                    otherPlayerDropArea = null;
                }
            }
        }
    }

    public void AddCardToDropArea(
        AllocateResourcesPoliceCard card,
        AllocateResourcesPlayerDropArea dropArea
    )
    {
        // The current player's area holds one card, so any card already there goes back to its
        // slot first.
        if (dropArea.IsCurrentPlayer)
        {
            if (dropArea.AssignedCard)
            {
                dropArea.AssignedCard.ReturnToParent();
            }
            dropArea.AssignCard(card);
            card.AttachToDropArea(dropArea);
        }
        else
        {
            // Every non-current area is emptied first, so only one other player can hold a card at
            // a time.
            foreach (var opposingDropArea in dropAreas)
            {
                if (!opposingDropArea.IsCurrentPlayer)
                {
                    if (opposingDropArea.AssignedCard)
                    {
                        opposingDropArea.AssignedCard.ReturnToParent();
                    }
                    opposingDropArea.AssignCard(null);
                }
            }
            dropArea.AssignCard(card);
            card.AttachToDropArea(dropArea);
        }
    }

    public void Confirm()
    {
        UnityGameState US = UI.Instance.GameState;
        GameplayScreen GU = UI.Instance.GameplayScreen;

        // Relies on both cached areas being set, which the confirm button's state ensures. The
        // Number value is cast through float to int.
        int index = (int)(float)currentPlayerDropArea.CardInfo.Get<Number>("index");
        string id = (string)currentPlayerDropArea.Player.Get<Text>("playerID");
        // The C# "\\" is a single backslash, so index 2 and player "p1" give
        // ALLOCATE_RESOURCE\2\p1.
        commandA = "ALLOCATE_RESOURCE\\" + index + "\\" + id;

        index = (int)(float)otherPlayerDropArea.CardInfo.Get<Number>("index");
        id = (string)otherPlayerDropArea.Player.Get<Text>("playerID");
        commandB = "ALLOCATE_RESOURCE\\" + index + "\\" + id;

        // Both commands are checked before either is sent. If either is refused, nothing is sent.
        // Only commandA goes out now, and commandB follows from OnProcessEvent.
        bool A = GU.PleaseMayI( commandA );
        bool B = GU.PleaseMayI( commandB );
        if ( A && B )
        {
            US.SetCommand( commandA );
        }

    }

    public void ActivateHighlights()
    {
        foreach (var dropArea in dropAreas)
        {
            dropArea.TryActivateHighlight();
        }
    }

    public void DeactivateHighlights()
    {
        foreach (var dropArea in dropAreas)
        {
            dropArea.DeactivateHighlight();
        }
    }

    public void ShowDetail(Row cardInfo)
    {
        policeCardDetail.SetInfo(cardInfo);
        policeCardDetail.gameObject.SetActive(true);
    }

    public void HideDetail()
    {
        policeCardDetail.gameObject.SetActive(false);
    }

    void CreatePoliceCard(Row cardInfo, RectTransform parent)
    {
        GameObject cardGO = GameObject.Instantiate(policeCardPrefab);
        RectTransform rect = cardGO.transform as RectTransform;
        // worldPositionStays false keeps the prefab's local layout inside the slot.
        rect.SetParent(parent, false);
        AllocateResourcesPoliceCard card = cardGO.GetComponent<AllocateResourcesPoliceCard>();
        card.SetInfo(cardInfo, parent);
    }

    /// <summary>
    /// Orders two player rows by playerID using string.CompareTo, which is culture-sensitive. It
    /// has the shape of a Comparison&lt;Row&gt;.
    /// </summary>
    int SortPlayers(Row left, Row right)
    {
        string leftPlayerID = left.Get<Text>("playerID");
        string rightPlayerID = right.Get<Text>("playerID");
        return leftPlayerID.CompareTo(rightPlayerID);
    }
}
