/*
 * Runs the air-support dialog for rerolling the dedicated officer, which opens beside the officer
 * storage of the reserve tokens widget. Dropping a card attaches it to the drop target and sends a
 * reroll command carrying the card's index. Cancel sends the decline command, and Confirm sends
 * the reroll command again. Each command goes through PleaseMayI first. When the server reports
 * the redone officer or moves on to testing for gangs, the card is discarded, hands close and the
 * handler dismisses the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

using GaldaTec.RulesEngine;

using HardCore.Blackboard;

public class AirSupportDedicatedOfficerDialog : AbstractAirSupportDialog
{
    [SerializeField]
    private Button confirmButton;

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
        confirmButton.interactable = false;

        RectTransform officerStorage = UI.Instance.GameplayScreen.ReserveTokensWidget.OfficerStorageTransform;
        // Open receives a point computed against the UI root's RectTransform, not a world
        // position.
        Vector2 localPoint = officerStorage.GetLocalPointInRectangle(UI.Instance.RectTransform);
        Open(localPoint);
    }

    public override void OnCardDropped(PlayerPoliceCard card)
    {
        cachedCard = card;
        cachedCard.AttachToAirSupport(dropTarget.RectTransform);
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplay = UI.Instance.GameplayScreen;
        // cachedCard was just assigned, so the -1 fallback applies only if the card passed in is
        // null or destroyed.
        int cardIndex = cachedCard ? (int)cachedCard.CardInfo.Get<Number>("index") : -1;
        string command = "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + cardIndex;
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
        // Removing the card undoes the drop: the card goes back to the hand, the highlights are
        // recomputed and Confirm is disabled again.
        confirmButton.interactable = false;
    }

    protected override void OnProcessEvent(string[] tokens, GameState state, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "server_REDO_DEDICATED_OFFICER":
            case "server_TEST_FOR_GANGS":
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
        string command = "AIR_SUPPORT_DONT_REROLL_DEDICATED_OFFICER";
        if (gameplay.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    public void Confirm()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplay = UI.Instance.GameplayScreen;
        // Confirm sends the same command as a drop, and with no card it sends index -1.
        int cardIndex = cachedCard ? (int)cachedCard.CardInfo.Get<Number>("index") : -1;
        string command = "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + cardIndex;
        if (gameplay.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }
}
