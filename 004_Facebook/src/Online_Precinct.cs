/*
 * Runs one online game session. Create or Continue builds a UnityOnlineClient, then a Join call
 * connects to Photon and reports progress to FlowMan. Once connected, _ConnectedToPhoton joins the
 * private game named by the stored license plate, and the team callback tells FlowMan the game can
 * initialize. Update ticks the client, mirrors its Status, and reports a timeout through FlowMan
 * if Photon has not answered by the deadline.
 */
using UnityEngine;
using GaldaTec;
using GaldaTec.RulesEngine;
using GaldaTec.OnlineClientInterface;
using HardCore.Blackboard;
using Precinct;

public class Online_Precinct : MonoBehaviour
{
	public string					PhotonAppId;
	public string					PhotonAppName;
    public PhotonServerAddress      PhotonServer;
	public Precinct_UnityRender		render;
	public FlowMan					FlowMan;
	public string 					Status;
	
	//configurable settings
	public float PHOTON_TIMEOUT = 10.0f;

	private UnityOnlineClient	game;
	private string				licensePlate;
	/// <summary>
	/// Deadline in Time.time seconds for the Photon connection; -1 means no wait is pending.
	/// </summary>
	private float				photonTimer;

	public bool HasGame
	{
	    get { return game != null; }
	}

	public void Create(string parseID)
	{
		string gameData					= Resources.Load<TextAsset>(@"GAMEDATA/GAMEDATA").text;
		var eventProcessor				= new Precinct_EventProcessor();
		var mayI						= new Precinct_MayI();
		game							= new UnityOnlineClient(gameData, render, eventProcessor, mayI, PhotonServer.ConnectionType, PhotonAppId, PhotonServer.PhotonAppAddress, PhotonAppName, parseID, null);
		game.OnYourTeamIs				+= _YourTeamIs;
	}
	
	/// <summary>
	/// Returns true when a local save for the upper-cased plate and parseID was found and loaded;
	/// otherwise it starts a fresh client via Create and returns false.
	/// </summary>
	public bool Continue(string licensePlate, string parseID)
	{
		string gameData					= Resources.Load<TextAsset>(@"GAMEDATA/GAMEDATA").text;
		var eventProcessor				= new Precinct_EventProcessor();
		var mayI						= new Precinct_MayI();
		string custodianSerial;
		string stateSerial;
		if (PlayerPrefsFileSystem.LoadOnline(licensePlate.ToUpper(), parseID, out custodianSerial, out stateSerial))
		{
			game					= new UnityOnlineClient(gameData, render, eventProcessor, mayI, PhotonServer.ConnectionType, PhotonAppId, PhotonServer.PhotonAppAddress, PhotonAppName, parseID, custodianSerial);
			game.OnYourTeamIs		+= _YourTeamIs;
			game.Load(stateSerial);
			return true;
		}
		else
		{
			Debug.LogError(@"COULD NOT FIND RESUME FILE LOCALLY - FORCING FULL RESUME");
			Create(parseID);
			return false;
		}
	}

    /// <summary>
    /// Reuses the plate stored by an earlier Join call, which _ConnectedToPhoton needs.
    /// </summary>
    public void ForceReconnect()
    {
        game.ConnectToPhoton(_ConnectedToPhoton, _Disconnect, true);
        photonTimer = Time.time + PHOTON_TIMEOUT;
    }
	
	public void JoinNewToYouOnlineGame(string licensePlate)
	{
		this.licensePlate			= licensePlate.ToUpper();
		FlowMan.OnlineGameEnter();
		photonTimer = Time.time + PHOTON_TIMEOUT;
		// Passing true asks for the full state on joining, while JoinOldToYouOnlineGame passes
		// false.
		game.ConnectToPhoton(_ConnectedToPhoton, _Disconnect, true);
	}
	
	public void JoinOldToYouOnlineGame(string licensePlate)
	{
		this.licensePlate			= licensePlate.ToUpper();
		FlowMan.OnlineGameEnter();
		photonTimer = Time.time + PHOTON_TIMEOUT;
		game.ConnectToPhoton(_ConnectedToPhoton, _Disconnect, false);
	}
	
	public void RefreshFullState()
	{
		game.RefreshFullState();
	}
	
	public void Quit()
	{
		if (game != null) 
		{
			game.Quit();
			game						= null;
		}
	}
	
	public void Save()
	{
		if (game != null) 
		{
			game.Save();
		}
	}

	void _YourTeamIs(string team)
	{
		FlowMan.GameReadyToInitialize();
	}
	
	void _Disconnect()
	{
		FlowMan.Disconnected();
	}
	
	void _ConnectedToPhoton(bool needFullState)
	{
		FlowMan.IAmConnected();
		game.JoinOnlineGame(licensePlate.ToUpper(), needFullState);
		// Disarms the timeout so Update no longer reports it.
		photonTimer = -1;
	}

	void Start()
	{
		photonTimer = -1;
	}
	
	void Update()
	{
		if (game != null)
		{
			game.Update();
			Status						= game.Status;
		}
		if (photonTimer > 0 && Time.time > photonTimer)
		{
			_TimeOut();
		}
		
	}
	
	void OnGUI()
	{
	}
	
	/// <summary>
	/// Unlike Quit, app exit saves the client locally before shutting it down.
	/// </summary>
	void OnApplicationQuit()
	{
		if (game != null)
		{
			game.Save();
			game.Quit();
		}
	}

	void _TimeOut()
	{
		FlowMan.PhotonTimeOut();
		photonTimer					= -1;
	}
	
}
