/*
 * Drives the air-support dialog for the bust-punks phase. Dropping a police card onto the drop
 * target attaches the card there and turns its index into a backslash-separated command for the
 * game state. Cancel sends the decline command, and Confirm sends the use command. A command is
 * sent only when the gameplay screen's PleaseMayI check returns true. Either of the two server
 * events handled in OnProcessEvent discards the cached card, closes all hands and asks the handler
 * to dismiss this dialog.
 */
using UnityEngine;
using UnityEngine.UI;

using GaldaTec.RulesEngine;

using HardCore.Blackboard;

public class AirSupportBustPunksDialog : AbstractAirSupportDialog
{
    [SerializeField]
    private Button confirmButton;

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
        UI.Instance.GameplayScreen.MainDialogHandler.BuildBustPunksScreenIfNecessary(state);
        // Confirm stays disabled until a card is dropped, and OnCardRemoved disables it again.
        confirmButton.interactable = false;
        Open(UI.Instance.DrawnPoliceCardPosition);
    }

    public override void OnCardDropped(PlayerPoliceCard card)
    {
        cachedCard = card;
        cachedCard.AttachToAirSupport(dropTarget.RectTransform);
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplay = UI.Instance.GameplayScreen;
        // The card's numeric index follows a backslash, so a card with index 3 gives
        // AIR_SUPPORT_BUST_PUNKS\3.
        string command = "AIR_SUPPORT_BUST_PUNKS\\" + (int)cachedCard.CardInfo.Get<Number>("index");
        if (gameplay.PleaseMayI(command))
        {
            AudioController.Play("Air_Support");
            gameState.SetCommand(command);
        }
        confirmButton.interactable = true;
    }

    public override void OnCardRemoved(PlayerPoliceCard card)
    {
        cachedCard = null;
        dropTarget.NullifyCard();
        UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
        confirmButton.interactable = false;
    }

    protected override void OnProcessEvent(string[] tokens, GameState state, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "server_CHECK_FOR_BUSTPUNKS_AIR_SUPPORT":
            case "server_SECOND_HALF_OF_BUST_PUNKS":
                // Both events end the dialog the same way. cachedCard is the card last dropped, or
                // null if it was removed.
                UI.Instance.GameplayScreen.AllPlayersWidget.Discard(cachedCard);
                UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
                UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    public void Cancel()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplay = UI.Instance.GameplayScreen;
        string command = "DONT_AIR_SUPPORT_BUST_PUNKS";
        if (gameplay.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    public void Confirm()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplay = UI.Instance.GameplayScreen;
        // With no card held, -1 is sent as the index.
        int cardIndex = cachedCard ? (int)cachedCard.CardInfo.Get<Number>("index") : -1;
        string command = "AIR_SUPPORT_BUST_PUNKS\\" + cardIndex;
        if (gameplay.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }
}
