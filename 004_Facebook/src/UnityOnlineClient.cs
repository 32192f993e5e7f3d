/*
 * Wraps ClientInterface for one online game and shares a PrecinctClientCallbacks object with it.
 * ConnectToPhoton stores the caller's online and disconnect handlers there and goes online.
 * Online_Precinct answers the online callback with JoinOnlineGame, which installs _YourTeamIs, so
 * team assignment raises OnYourTeamIs, informs the render and marks the client ready. Save and
 * Load move state and custodian through PlayerPrefsFileSystem, keyed by upper-cased plate and
 * parseID.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using GaldaTec.OnlineClientInterface;

public class UnityOnlineClient
{
	public event YourTeamIsDelegate OnYourTeamIs;

	GaldaTec.RulesEngine.ClientRender  	render;
	GaldaTec.RulesEngine.IEventProcessor	eventProcessor;
	GaldaTec.RulesEngine.MayI				mayI;
	Custodian								clientCustodian;
	PrecinctClientCallbacks 				callbacks;
	string									staticDataString;
	ClientInterface 						cli;
	string									parseID;

	public UnityOnlineClient(
	    string                          staticDataString,
		GaldaTec.RulesEngine.ClientRender render,
		GaldaTec.RulesEngine.IEventProcessor eventProcessor,
		GaldaTec.RulesEngine.MayI			   mayI,
		GaldaTec.OnlineClientInterface.Connection.Type type,
		string photonAppId,
		string photonAppAddress,
		string photonAppName,
		string parseID,
		string custodianSerial
		)
	{
		this.render				= render;
		this.eventProcessor		= eventProcessor;
		this.mayI				= mayI;
		this.staticDataString	= staticDataString;
		this.parseID			= parseID;
		
		// A null serial starts a new custodian; otherwise the one from a local save is restored.
		if (custodianSerial == null)
		{
			clientCustodian			= new Custodian(999);
		}
		else
		{
			clientCustodian			= Custodian.Deserialize(custodianSerial);
		}
		
		callbacks				= new PrecinctClientCallbacks();
		PrecinctCloudCalls cloudCalls	= new PrecinctCloudCalls();
		cli						= new ClientInterface(
			clientCustodian, this.eventProcessor, this.staticDataString, this.mayI, this.render, callbacks, cloudCalls,
			type,
			photonAppId, photonAppAddress, photonAppName
			);
		
	}
	
	public void ConnectToPhoton(PrecinctClientCallbacks.CBOnline cb, PrecinctClientCallbacks.CBDisconnect cb_disconnect, bool needFullState)
	{
        // The callbacks are stored before GoOnline so they are in place when the online event
        // arrives.
        callbacks.needFullState         = needFullState;
		callbacks.cb_online				= cb;
		callbacks.cb_forcedDisconnect	= cb_disconnect;
		cli.GoOnline();
	}

	public void JoinOnlineGame(string licensePlate, bool needFullState)
	{
		cli.PrivateGame(licensePlate.ToUpper(), parseID, needFullState);
		callbacks.cb_yourTeamIs			= new PrecinctClientCallbacks.CBYourTeamIs(_YourTeamIs);
	}
	
	public void Update()
	{
		cli.Update();
		// At most one render command is forwarded to the server per frame, after the interface has
		// been pumped.
		string command					= render.GetCommand();
		if (command != null)
		{
			cli.GameAction(command);
		}
	}
	
	public void Quit()
	{
		cli.Quit();
	}
	
	public string Status
	{
		get
		{
			return cli.Status;
		}
	}
	
	public void Save()
	{
		// The upper-cased plate matches the key Online_Precinct.Continue uses with LoadOnline.
		PlayerPrefsFileSystem.SaveOnlineFile(cli.GetLicensePlate().ToUpper(), parseID, cli.GetStateForLocalSave(), cli.GetClientCustodianForLocalSave());
	}
	
	public void Load(string stateSerial)
	{
		GameState state					= cli.InitFromLocalSave(stateSerial);
		cli.RenderFreshlyLoadedState(state);
	}
	
	void _YourTeamIs(string team)
	{
		if (OnYourTeamIs != null)
		{
			OnYourTeamIs(team);
		}
		render.YourTeamIs(team);
		cli.SetReadyToStart(true);
	}
	
	public void RefreshFullState()
	{
		cli.GetFullState();
	}
	
	public delegate void YourTeamIsDelegate(string team);
}
