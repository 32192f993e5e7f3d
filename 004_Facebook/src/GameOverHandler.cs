/*
 * When the game phase is gameover, shows the dialog for the recorded reason and stores a
 * neighbouring difficulty in PlayerPrefs under LAST_DIFFICULTY. A win moves one step up the ladder
 * rookie, patrol_officer, sergeant, lieutenant, captain, chief, and a loss moves one step down.
 * The two ends of the ladder and custom stay where they are. Only one dialog instance exists at a
 * time, and it is destroyed when this component is disabled.
 */
using UnityEngine;
using GaldaTec.RulesEngine;
using System.Linq;
using HardCore.Blackboard;
public class GameOverHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject winPreArrestDialog;
	[SerializeField]
	private GameObject winArrestDialog;
	[SerializeField]
	private GameObject loseEscapedDialog;
	[SerializeField]
	private GameObject loseCrimeDialog;

	private GameObject cachedDialog;

	private void OnDisable()
	{
		if (cachedDialog)
		{
			Destroy(cachedDialog);
		}
	}

	public void Create(GameState state)
	{
		var game = state.state["game"].First();

		string phase = (string)game.Get<Text>("phase");
		// Any other phase, or a reason outside the four cases, leaves both the screen and the
		// stored difficulty untouched.
		if (phase == "gameover")
		{
			string gameOverReason = (string)game.Get<Text>("gameOverReason");
			switch (gameOverReason)
			{
				case "preArrestWin":
					_IncreaseDifficulty(state);
					CreateDialog(winPreArrestDialog);
					break;
				case "win_arrest":
					_IncreaseDifficulty(state);
					CreateDialog(winArrestDialog);
					break;
				case "escaped":
					_DecreaseDifficulty(state);
					CreateDialog(loseEscapedDialog);
					break;
				case "crime":
					_DecreaseDifficulty(state);
					CreateDialog(loseCrimeDialog);
					break;
			}
		}
	}

	/// <summary>
	/// Any earlier dialog is destroyed first. SetParent with false keeps the prefab's local layout
	/// under this transform.
	/// </summary>
	private void CreateDialog(GameObject prefab)
	{
		if (cachedDialog != null)
		{
			Destroy(cachedDialog);
			cachedDialog = null;
		}
		cachedDialog = Instantiate(prefab);
		cachedDialog.transform.SetParent(this.transform, false);
	}

	/// <summary>
	/// Reads the difficulty just played and records the next harder one; for example, sergeant
	/// becomes lieutenant.
	/// </summary>
	private void _IncreaseDifficulty(GameState state)
	{
		var game = state.state["game"].First();
		string difficulty = (string)game.Get<Text>("difficulty");
		// An unrecognised difficulty writes nothing, though PlayerPrefs.Save still runs.
		switch (difficulty)
		{
			case "rookie":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "patrol_officer");
				break;
			case "patrol_officer":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "sergeant");
				break;
			case "sergeant":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "lieutenant");
				break;
			case "lieutenant":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "captain");
				break;
			case "captain":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "chief");
				break;
			case "chief":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "chief");
				break;
			case "custom":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "custom");
				break;
		}
		PlayerPrefs.Save();
	}


	/// <summary>
	/// Records the next easier difficulty; for example, captain becomes lieutenant.
	/// </summary>
	private void _DecreaseDifficulty(GameState state)
	{
		var game = state.state["game"].First();
		string difficulty = (string)game.Get<Text>("difficulty");
		switch (difficulty)
		{
			case "rookie":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "rookie");
				break;
			case "patrol_officer":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "rookie");
				break;
			case "sergeant":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "patrol_officer");
				break;
			case "lieutenant":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "sergeant");
				break;
			case "captain":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "lieutenant");
				break;
			case "chief":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "captain");
				break;
			case "custom":
				PlayerPrefs.SetString("LAST_DIFFICULTY", "custom");
				break;
		}
		PlayerPrefs.Save();
	}
}
