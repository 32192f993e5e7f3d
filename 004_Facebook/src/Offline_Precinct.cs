/*
 * Runs one offline game in Unity and ties it to a numbered PlayerPrefsFileSystem save slot. Create
 * or Load picks the slot, and _Init builds a fresh UnityOfflineClient from the GAMEDATA asset,
 * which Update then ticks each frame. Save writes a status label with the game data to that slot.
 */
using UnityEngine;
using GaldaTec;
using GaldaTec.RulesEngine;
using Precinct;
using HardCore.Blackboard;

public class Offline_Precinct : MonoBehaviour
{
	public Precinct_UnityRender	render;
    public InitOfflineFileList initOfflineFileList;
	
	UnityOfflineClient	game;
	int					saveFileIndex;
	
	void Update()
	{
		if (game != null)
		{
			game.Update();
		}
	}
	
	public void Create(string config)
	{
		// The slot is allocated before the client is built, and the final Save fills it so the new
		// game is on disk at once.
		saveFileIndex = PlayerPrefsFileSystem.NewFile();
		_Init();
		game.Init(config);
		Save();
	}
	
	public void Load(int index, string data, string events, string clientCustodian, string serverCustodian)
	{
		saveFileIndex = index;
		_Init();
		game.Load(data, events, clientCustodian, serverCustodian);
	}
	
	public void Save()
	{
		var gameState = game?.GetCurrentState() as GameState;
		// Nothing is written without a game, or if the current state is not a GameState.
		if (gameState == null)
		{
			return;
		}
		
		var builder = new Precinct_StatusBuilder();
		string statusString = builder.BuildStatusString(gameState);
		Row gameRow					= ((Query)gameState.state["game"]).First();
		string gameDescriptionName	= (string)gameRow.Get<Text>("name");
		string[] statusCode			= statusString.Split('~');
		if (statusCode.Length > 1)
		{
			statusString = statusCode[1];
		}
		// For example, name "Case" with status "a~b" gives "Case\b", and a status with no '~' is
		// kept whole.
		statusString = gameDescriptionName + @"\" + statusString;
		PlayerPrefsFileSystem.SaveFile(saveFileIndex, statusString, game.GetSaveData(), game.GetEventsData(), game.GetClientCustodian(), game.GetServerCustodian());
	}

	public void Quit()
	{
		game = null;
	}
	
	void _Init()
	{
		string gameData = Resources.Load<TextAsset>(@"GAMEDATA/GAMEDATA").text;
		var init = new Precinct_Init();
		var doIt = new Precinct_DoIt();
		var eventProcessor = new Precinct_EventProcessor();
		var mayI = new Precinct_MayI();
		game = new UnityOfflineClient(gameData, init, doIt, render, eventProcessor, mayI);
	}
}
