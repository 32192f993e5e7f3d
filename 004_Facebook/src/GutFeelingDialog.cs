/*
 * Lets the current player choose a clue deck to peek at, under a title picked by the game's peek
 * context. OnCreate sets the title from the matching key/value entry, shows only non-empty decks,
 * re-enables their buttons, hides the preview and opens at the player's portrait. ChooseDeck and
 * CancelPeek each send a command when PleaseMayI allows it and then disable all four deck buttons
 * until the next OnCreate. The dialog dismisses itself on a CLUE_PEEK or PHASE event.
 */
using System;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class GutFeelingDialog : AbstractModalDialog
{
	[SerializeField]
	private UnityEngine.UI.Text titleText;
	/// <summary>
	/// An inspector-editable pair that maps a peek context string to the title text shown for that
	/// context.
	/// </summary>
	[Serializable]
	public class TitleTextValue
	{
		[SerializeField]
		private string m_key = string.Empty;
		[SerializeField]
		private string m_value = string.Empty;
		public string key { get { return m_key; } }
		public string value { get { return m_value; } }
	}
	[SerializeField]
	private TitleTextValue[] titleTextValues;
	/// <summary>
	/// FormerlySerializedAs keeps values saved under the former field name loading into this field.
	/// </summary>
	[SerializeField, FormerlySerializedAs("murdenWeaponDeck")]
	private GameObject murderWeaponDeck;
	[SerializeField]
	private GameObject witnessDeck;
	[SerializeField]
	private GameObject crimeSceneDeck;
	[SerializeField]
	private GameObject morgueDeck;
	[SerializeField]
	private GameObject deckPreview;
	[SerializeField]
	private InvestigationDeckWidget deckWidget;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		// update the text to highlight why we're peeking
		string peekContext = (string)state.state["game"].First().Get<Text>("peekInvestigateContext");
		// The first entry whose key equals the context wins. With no match, titleText keeps its
		// previous text.
		foreach (TitleTextValue ttv in titleTextValues)
		{
			if (ttv.key == peekContext)
			{
				titleText.text = ttv.value;
				break;
			}
		}
		// setup deck visibility / state
		bool murderWeaponCardsExist = (GetDeckCount(state, "weapon") > 0);
		bool witnessCardsExist = (GetDeckCount(state, "witness") > 0);
		bool crimeSceneCardsExist = (GetDeckCount(state, "crimescene") > 0);
		bool morgueCardsExist = (GetDeckCount(state, "morgue") > 0);
		murderWeaponDeck.SetActive(murderWeaponCardsExist);
		witnessDeck.SetActive(witnessCardsExist);
		crimeSceneDeck.SetActive(crimeSceneCardsExist);
		morgueDeck.SetActive(morgueCardsExist);

		// make sure to set these to true, because they might have been reset
		murderWeaponDeck.GetComponent<LongPressButton>().interactable = true;
		witnessDeck.GetComponent<LongPressButton>().interactable = true;
		crimeSceneDeck.GetComponent<LongPressButton>().interactable = true;
		morgueDeck.GetComponent<LongPressButton>().interactable = true;

		// Deactivate the deck preview widget
		deckPreview.SetActive(false);

		// open the dialog
		Row currentPlayerInfo = state.state["game"].First().Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		// Other tokens leave the dialog open, and after a choice its buttons stay disabled.
		switch (tokens[0])
		{
			case "CLUE_PEEK":
			case "PHASE":
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void ChooseDeck(string deck)
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		// For deck crimescene this sends CHOOSE_PEEK_DECK\crimescene.
		string moveString = "CHOOSE_PEEK_DECK\\" + deck;
		if (screen.PleaseMayI(moveString))
		{
			gameState.SetCommand(moveString);
			murderWeaponDeck.GetComponent<LongPressButton>().interactable = false;
			witnessDeck.GetComponent<LongPressButton>().interactable = false;
			crimeSceneDeck.GetComponent<LongPressButton>().interactable = false;
			morgueDeck.GetComponent<LongPressButton>().interactable = false;
		}
	}

	public void PreviewDeck(string deck)
	{
		deckPreview.SetActive(true);
		deckWidget.BuildDeck(deck);
	}

	public void CancelPeek()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		string moveString = "CANCEL_PEEK_DECK";
		if (screen.PleaseMayI(moveString)){
			gameState.SetCommand(moveString);
			murderWeaponDeck.GetComponent<LongPressButton>().interactable = false;
			witnessDeck.GetComponent<LongPressButton>().interactable = false;
			crimeSceneDeck.GetComponent<LongPressButton>().interactable = false;
			morgueDeck.GetComponent<LongPressButton>().interactable = false;
		}
	}

	private int GetDeckCount(GameState state, string target)
	{
		// Reads clue_<target>DeckSize from the game row and truncates the float, so a size of 3.0
		// gives 3.
		float count = (float)state.state["game"].First().Get<Number>("clue_" + target + "DeckSize");
		return (int)count;
	}
}
