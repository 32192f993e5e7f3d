/*
 * Runs the punk-placement reroll air-support dialog in two parts. Part one waits for a police
 * card; dropping one hides the card, switches to part two, closes hands and shows the rerollable
 * punks. Update then checks each frame whether the reroll command, built from the card index and
 * the game state's punks to reroll, is allowed, and enables Confirm to match. Cancel in part two
 * goes back to part one and removes the card, while in part one it sends the decline command.
 * Either server event discards the card, hides the punks and dismisses the dialog.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;

public class AirSupportPlacePunksDialog : AbstractAirSupportDialog
{
    [SerializeField] private GameObject partOne;
    [SerializeField] private GameObject partTwo;
    [SerializeField] private Button confirmButton;
    
    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        UI.Instance.GameState.NewAirSupportFirstDialog();
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
        
        partOne.SetActive(true);
        partTwo.SetActive(false);
        
        Open(UI.Instance.DrawnPoliceCardPosition);
    }
    
    public override void OnCardDropped(PlayerPoliceCard card) 
    {
        cachedCard = card;
        // The card is hidden rather than attached to the drop target, and OnCardRemoved shows it
        // again.
        cachedCard.gameObject.SetActive(false);
        
        partOne.SetActive(false);
        partTwo.SetActive(true);
        
        UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        UI.Instance.GameState.ShowRerollablePunks();
    }
    
    public override void OnCardRemoved(PlayerPoliceCard card) 
    {
        if (cachedCard) { cachedCard.gameObject.SetActive(true); }
        cachedCard = null;
    }
    
    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
                UI.Instance.GameplayScreen.AllPlayersWidget.Discard(cachedCard);
                UI.Instance.GameState.HideRerollablePunks();
                UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
                UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
                break;
            
            case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.AllPlayersWidget.Discard(cachedCard);
                UI.Instance.GameState.HideRerollablePunks();
                UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
                UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
                break;
        }
    }
    
    public void Cancel()
    {
        // Part two is active only after a card drop, so Cancel there only undoes the drop instead
        // of declining the air support.
        if (partTwo.activeInHierarchy)
        {
            partTwo.SetActive(false);
            partOne.SetActive(true);
	        dropTarget.RemoveCard();
            UI.Instance.GameState.HideRerollablePunks();
        }
        else
        {
            var gameState = UI.Instance.GameState;
            var gameScreen = UI.Instance.GameplayScreen;

            var deckCommand = "DONT_AIR_SUPPORT_PUNK_PLACEMENT_REROLL";

            if (gameScreen.PleaseMayI(deckCommand))
            {
                gameState.SetCommand(deckCommand);
            }
        }
    }

    public void Confirm()
    {
        var gameState = UI.Instance.GameState;
        var gameScreen = UI.Instance.GameplayScreen;
        
        // Reads the cached card without a null check, so a card must have been dropped; the
        // command joins the prefix, the index and the punks value with backslashes.
        var index = (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index");
        var punks = gameState.GetPunksToReroll();
        var deckCommand = "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" + index + "\\" + punks;
		
        if (gameScreen.PleaseMayI(deckCommand))
        {
            AudioController.Play("Air_Support");
            gameState.SetCommand(deckCommand);
        }
    }

    protected void Update()
    {
        // Runs every frame while a card is cached, so Confirm follows the current punk selection;
        // with no card, the button keeps its last state.
        if (cachedCard != null)
        {
            var gameState = UI.Instance.GameState;
            var index = (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index");
            var punks = gameState.GetPunksToReroll();
            var deckCommand = "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" + index + "\\" + punks;
		
            var gameScreen = UI.Instance.GameplayScreen;
            confirmButton.interactable = gameScreen.PleaseMayI(deckCommand);
        }
    }
}
