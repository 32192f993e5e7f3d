using GaldaTec.Core;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DateTime = System.DateTime;

#if DEBUG 
using HardCore;
#endif

#pragma warning disable 1591


namespace GaldaTec.OnlineClientInterface
{
	public class InviteData
	{
		string inviterPublicName;
		string roomName;
		public InviteData(string inviterPublicName, string roomName)
		{ this.inviterPublicName = inviterPublicName; this.roomName = roomName;}

		public string GetInviterName()
		{ return inviterPublicName; }

	}

	public class RoomData
	{
		string publicName; 
		bool isReady;
		public RoomData(string publicName, bool isReady) 
		{ this.publicName = publicName; this.isReady = isReady;}

		public bool GetIsReady()
		{ return isReady; }

		public string GetName()
		{ return publicName; }

	}

	public class FriendData
	{
		string publicName; 
		DateTime lastSeenOnline;
		bool inRoom;
		float OFFLINE_TIME = 60; // Number of seconds

		public enum Status { UNAVAILABLE, SETTING_UP_GAME, AVAILABLE };
		public FriendData(string publicName, DateTime lastSeenOnline, bool inRoom) 
		{ this.publicName = publicName; this.lastSeenOnline = lastSeenOnline;
			this.inRoom = inRoom;}

		public string GetName()
		{ return publicName; }

		public Status GetStatus()
		{ 
			if (System.DateTime.UtcNow > lastSeenOnline + TimeSpan.FromSeconds(OFFLINE_TIME))
				return Status.UNAVAILABLE;
			if (inRoom)
				return Status.SETTING_UP_GAME;
			return Status.AVAILABLE;
		}
	}

	public class ClientInterface          // One per Client
	{
		Client client;
		string licensePlate;

		public ClientInterface (Custodian custodian,        // N.B. Client and server share same custidan if local

			IEventProcessor					eventProcessor,	// Your event processor object
			string                          staticDataString,   // Your static data
			MayI							mayI,       // Code used to test the legality of a move.
			ClientRender					render,     // Renderer
			ClientCallbacks					cb,         // Callback object, used to send events to TOP_GUI
			CloudCalls                      cloudCalls,
			Connection.Type					type,
			string							photonAppId,
			string							photonAppAddress,
			string							photonAppName)
		{
			client = new Client (custodian, eventProcessor, staticDataString,  mayI, render, cb, type,
				photonAppId, photonAppAddress, photonAppName, cloudCalls);
		}

		public	void                            PrivateGame  (string name, string parseID, bool needFullState)
		{	licensePlate = name;
			client.PrivateGame(name, parseID, needFullState);	}

		public	void	AcceptInvitation	(InviteData 	invite)
		{	}

		public void Update()
		{	client.Update();	}

		public void Quit()
		{	client.Quit();	}

		public void GameAction(string request) // used by the UI to send a message 
		{	client.SendRequest (request);	}

		public void Disconnect() // used by the UI to disconnect
		{	client.Disconnect ();	}

		public void GoOnline() // used by the UI to initiate communications
		{	client.GoOnline();	}

		public void SetReadyToStart(bool ready)
		{
			client.SetReadyToStart (ready);
		}

		public void AddFriend(string friendName)
		{	client.AddFriend (friendName);	}

		public string GetStateForLocalSave()
		{
			int lastProcessedIndex = (int) (float) client.DebugGetState ().state ["Global"].First ().Get<Number> ("lastProcessedIndex");
			string debugString = " >>>>>>>>>>>>>>>>>>>>>>>>SAVING LPI as  " + lastProcessedIndex;
			HardCore.Debug.Log(Channel.OnlineClient, debugString);

			return client.GetStateForLocalSave ();
		}

		public string GetClientCustodianForLocalSave()
		{
			return client.GetClientCustodianForLocalSave ();
		}

		public string GetLicensePlate()
		{
			return licensePlate;
		}

		public GameState InitFromLocalSave(string state)
		{
			return client.InitFromLocalSave(state);
		}

		public string	Status { get { return client.Status; } }

		public void RenderFreshlyLoadedState(GameState state)
		{
			client.RenderFreshlyLoadedState (state);
		}

		public void GetFullState()
		{
			client.GetFullState ();
		}
	}

	internal class Client
	{
		bool isLiveGame;
		enum Mode { Offline, Connecting, InLobby, EnteringRoom, InRoom, InGame };
		Mode mode;
		bool needFullStateOnConnect;
		ClientComms							comms;
		ClientGame                          game;
		IEventProcessor						eventProcessor;
		MayI								mayI;
		ClientRender						render;
		ClientCallbacks						cb;
		CloudCalls							cloudCalls;
		Dictionary<string, FriendData>		myFriends;
		Custodian clientCustodian;

		int									lastEventReceived;

		DateTime nextParsePollTime;
		float PARSE_POLL_PERIOD = 15;

		public Client (Custodian custodian,        // N.B. Client and server share same custidan if local

			IEventProcessor					eventProcessor,	// Your event processor object
			string                          staticDataString,   // Your static data
			MayI							mayI,       // Code used to test the legality of a move.
			ClientRender					render,     // Renderer
			ClientCallbacks					cb,         // Callback object, used to send events to TOP_GUI
			Connection.Type					type,
			string							photonAppId,
			string							photonAppAddress,
			string							photonAppName,
			CloudCalls						cloudCalls)

		{
			this.eventProcessor	= eventProcessor;
			this.mayI			= mayI;
			this.render			= render;
			this.cb				= cb;
			this.cloudCalls		= cloudCalls;
			this.clientCustodian = custodian;

			lastEventReceived = -1;	
			needFullStateOnConnect = true;
			nextParsePollTime = System.DateTime.UtcNow;

			game				= new ClientGame (custodian, eventProcessor, staticDataString);
			comms				= new ClientComms (this, type, photonAppId, photonAppAddress, photonAppName);

			myFriends			= new Dictionary<string, FriendData>();
		}

		public GameState DebugGetState()
		{
			return game.GetState ();
		}

		public string GetStateForLocalSave()
		{
			return game.GetState().FullSerialize();
		}

		public string GetClientCustodianForLocalSave()
		{
			return clientCustodian.Serialize ();
		}

		public void AddFriend (string friendName)
		{
			cloudCalls.CLOUD_AddFriend(friendName, CLOUD_UpdateFriendsAndInvites);
		}

		public void GoOnline()
		{
			mode = Mode.Connecting;
			comms.GoOnline();
			cloudCalls.CLOUD_Online(CLOUD_UpdateFriendsAndInvites);
		}

		public string Status {  get { return comms.Status; } }

		void CLOUD_UpdateFriendsAndInvites(object data)
		{
			List<object> friendsData =  ((Dictionary<string, object>) data) ["friends"] as List<object>;
			object invitesData       =                (((Dictionary<string, object>) data) ["invites"]);

			foreach (object fd in friendsData)
			{
				var friendData = fd as Dictionary<string, object>;
				string name	= friendData ["name"] as string;
				bool inRoom	= (bool) friendData["inRoom"];
				DateTime lastSeen = (DateTime) (friendData ["lastSeen"]);
				FriendData f = new FriendData (name, lastSeen, inRoom);
				if (myFriends.ContainsKey (name))
					myFriends [name] = f;
				else
					myFriends.Add (name, f);
			}


			cb.UpdateFriendsAndInvites( new List<FriendData>(myFriends.Values), null);

		}


		public void CreateGame (string gameName)
		{
			isLiveGame				= false;
			needFullStateOnConnect 	= true;
			mode					= Mode.EnteringRoom;
			comms.Create (gameName);
		}

		public	void PrivateGame  (string name, string parseID, bool needFullState)
		{
			isLiveGame				= false;
			needFullStateOnConnect 	= needFullState;
			mode					= Mode.EnteringRoom;
			comms.JoinOrCreate(name, parseID);	}

		public	void JoinNewGame  (string gameName)
		{
			isLiveGame				= false;
			needFullStateOnConnect 	= true;
			mode					= Mode.EnteringRoom;
			comms.Join (gameName);
		}

		public void SetReadyToStart(bool ready)
		{
			if (ready)
				comms.OpRaiseEvent ((byte)Protocol.OC.ReadyToPlay, null, true, null);
			else
				comms.OpRaiseEvent ((byte)Protocol.OC.NotReadyToPlay, null, true, null);
		}

		public void Update()
		{
			comms.Update();
			if (System.DateTime.UtcNow > nextParsePollTime)
			{
				bool heArrived = false;
				if (mode == Mode.InRoom || mode == Mode.InGame)
					heArrived = true;
				
				if (mode != Mode.InGame)
					cloudCalls.CLOUD_Update (heArrived, CLOUD_UpdateFriendsAndInvites);
				nextParsePollTime = System.DateTime.UtcNow + TimeSpan.FromSeconds (PARSE_POLL_PERIOD);
			}
		}
		public void CB_LoginError()
		{
			cb.LoginError ();
		}

		public void CB_Disconnected()
		{
			cb.ForcedDisconnect ();
		}

		public void CB_Online()
		{
			if (mode == Mode.Connecting)
				mode = Mode.InLobby;
			cb.Online ();
		}

		public void CB_EnteredGame()
		{
			if (mode == Mode.EnteringRoom)
				mode = Mode.InRoom;
			cb.EnteredRoom ();
		}

		public void YourTeamIs(string team)
		{
			cb.YourTeamIs (team);
		}

		public void AskForInitialState()
		{
			Hashtable args = new Hashtable();
			args[(byte)Protocol.Key.NeedFullState] = needFullStateOnConnect;
			if (!needFullStateOnConnect)
			{
				HardCore.Debug.Log (Channel.OnlineClient, ">>>>>>>>>>>>>>>>>>>>>>>>> LAST EVENT RECEIVED:" + lastEventReceived + "<<<<<<<<<<<<<<<<<<");
				args[(byte)Protocol.Key.LastProcessedEventIndex] = lastEventReceived;
			}
			comms.OpRaiseEvent((byte)Protocol.OC.SendFullState, args, true, null);

		}

		public void GetFullState()
		{
			Hashtable args = new Hashtable();
			args[(byte)Protocol.Key.NeedFullState] = true;
			comms.OpRaiseEvent((byte)Protocol.OC.SendFullState, args, true, null);
		}

		public void SendRequest(string request)
		{
			Hashtable args = new Hashtable();
			args[(byte)Protocol.Key.Request] = request;
			args[(byte)Protocol.Key.LastProcessedEventIndex] = lastEventReceived;
			HardCore.Debug.Log (Channel.OnlineClient, ">>>>>>>>>>>>>>>>>>>>>>>>> LAST EVENT RECEIVED:" + lastEventReceived + "<<<<<<<<<<<<<<<<<<");
			comms.OpRaiseEvent((byte)Protocol.OC.SendRequest, args, true, null);
		}

		public GameState InitFromLocalSave(string serial)
		{
			game.ReceiveFullPartialState(serial);
			lastEventReceived = (int) (float) game.GetState().state  ["Global"].First().Get<Number>("lastProcessedIndex");

			HardCore.Debug.Log (Channel.OnlineClient, ">>>>>>>>>>>>>>>>>>>>>>>>> INIT FROM LOCAL SAVE:" + lastEventReceived + "<<<<<<<<<<<<<<<<<<");
			return game.GetState();
		}

		public void ReceivedEvents(string serial, int playerNumber)
		{
			List<string> newEvents = game.ReceiveEvents(serial, lastEventReceived, out lastEventReceived);
			GameState state = game.GetState ();

			render.ShowEvent ("empty", state);
			foreach (string e in newEvents)
			{
				render.ShowEvent (e, state);
			}
		}

		public void GameOn()
		{
			mode = Mode.InGame;
			isLiveGame = true;
			render.GameOn ();
		}

		public void ReceivedState(string serial, int playerNumber, int highestIndex)
		{
			game.ReceiveFullPartialState(serial);

			lastEventReceived = highestIndex;
			render.CompletelyNewState (game.GetState ());
			return;
		}

		public void Disconnect()
		{
			comms.Disconnect();
			mode = Mode.Offline;
		}

		public void Quit()
		{
			comms.Disconnect();
			mode = Mode.Offline;
			ExitGames.Client.Photon.LoadBalancing.LoadBalancingPeer peer = comms.loadBalancingPeer;

			peer.StopThread ();
		}

		public void CB_SomeoneLeft(int playerNr)
		{
			if (isLiveGame)
				cb.OpponentQuit ();
		}

		public	void	RoomUpdate		()
		{
			cb.UpdateRoom (null);
		}

		public void RenderFreshlyLoadedState(GameState state)
		{
			render.RenderFreshlyLoadedState (state);
		}
	}

	//========================================================================
	//========================================================================

	internal class ClientComms : 
	ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient
	{
		public Client client;
		int myPlayerNumber;
		Connection.Type type;
		string      photonAppId;
		string		photonAppAddress;
		string		appName;

		Connection.CloudPhase					cloudConnect;
		bool everConnected;

		public ClientComms (Client client, Connection.Type type, string photonAppId, string photonAppAddress, string appName)
			: base (ExitGames.Client.Photon.ConnectionProtocol.Udp)
		{	this.client = client; myPlayerNumber = -1; this.type = type; 
			this.photonAppId					= photonAppId;
			this.photonAppAddress				= photonAppAddress;
			this.appName						= appName;
			cloudConnect = Connection.CloudPhase.None;
			everConnected = false;
		}

		public void			Update			()
		{
			Service (); 
			if (!IsConnected && everConnected)
			{
				everConnected = false;
				myPlayerNumber = -1;
				client.CB_Disconnected ();
			}

			switch (cloudConnect)
			{
			case Connection.CloudPhase.None:
				break;
			case Connection.CloudPhase.ConnectingToNameServer:
				if (State == ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToNameServer)
				{
					HardCore.Debug.Log(Channel.OnlineClient,  "ConnectedToNameServer -> Getting Regions");
					cloudConnect = Connection.CloudPhase.GettingRegions;
					OpGetRegions ();
				}
				break;
			case Connection.CloudPhase.GettingRegions:
				break;
			case Connection.CloudPhase.ConnectingToRegionMaster:
				break;
			}
		}


		public Connection.CloudPhase CloudConnect
		{ get { return cloudConnect; } }

		public string Status { get { return cloudConnect.ToString (); } }

		public void GoOnline()
		{
			switch (type)
			{
			case Connection.Type.Cloud:
				AppId = photonAppId;
				MasterServerAddress = "";
				ConnectCloud ();
				break;
			case Connection.Type.Local:
				AppId = appName;
				MasterServerAddress = photonAppAddress;
				Connect ();
				break;
			}
		}

		public	void PublicMatch()
		{
			bool x = OpJoinRandomRoom(null, 0); 
		}

		public	void Create  (string roomName)
		{
			ExitGames.Client.Photon.LoadBalancing.RoomOptions ro = new ExitGames.Client.Photon.LoadBalancing.RoomOptions ();
			ro.IsOpen = true;
			ro.IsVisible = false;         // Don't appear in the lobby
			ro.MaxPlayers = 10;

			this.OpCreateRoom (roomName, ro, null);
		}

		public	void JoinOrCreate  (string roomName, string parseID)
		{
			ExitGames.Client.Photon.LoadBalancing.RoomOptions ro = new ExitGames.Client.Photon.LoadBalancing.RoomOptions ();
			ro.IsOpen = true;
			ro.IsVisible = false;   // Don't appear in the lobby
			ro.MaxPlayers = 10;

			this.PlayerName = parseID;
			this.OpJoinOrCreateRoom (roomName, 0, ro, null);
		}

		public	void Join  (string roomName)
		{
			this.OpJoinRoom  (roomName);
		}

		public void ConnectCloud()
		{
			HardCore.Debug.Log (Channel.OnlineClient,  "Connecting To Name Server ...");
			ConnectToNameServer ();
			cloudConnect = Connection.CloudPhase.ConnectingToNameServer;
		}


		public override void OnOperationResponse(ExitGames.Client.Photon.OperationResponse operationResponse)
		{
			everConnected = true;
			base.OnOperationResponse(operationResponse);
			switch (operationResponse.OperationCode)
			{
			case ExitGames.Client.Photon.LoadBalancing.OperationCode.JoinRandomGame:
				if (operationResponse.ReturnCode != ExitGames.Client.Photon.LoadBalancing.ErrorCode.Ok)
				{
					ExitGames.Client.Photon.LoadBalancing.RoomOptions roomOptions = new ExitGames.Client.Photon.LoadBalancing.RoomOptions();
					roomOptions.IsOpen = true;
					roomOptions.IsVisible = true;
					roomOptions.MaxPlayers = 2;
					this.OpCreateRoom(null, roomOptions, null);
				}

				break;

				case ExitGames.Client.Photon.LoadBalancing.OperationCode.JoinGame:
				{
					if (operationResponse.ReturnCode > 32000)
					{
						HardCore.Debug.Warning("join error #" + operationResponse.DebugMessage + " " + operationResponse.ReturnCode);
						client.CB_LoginError ();
					}
				}
				break;
			case ExitGames.Client.Photon.LoadBalancing.OperationCode.GetRegions:
				HardCore.Debug.Log (Channel.OnlineClient,  string.Format("OnOperationResponse(GetRegion): ({0}) -> {1}", this.AvailableRegions == null?"Null":this.AvailableRegions.Length.ToString(), operationResponse.DebugMessage));
				if (cloudConnect == Connection.CloudPhase.GettingRegions)
				{
					if (this.AvailableRegions != null && this.AvailableRegions.Length > 0)
					{
						HardCore.Debug.Log (Channel.OnlineClient,  string.Format ("Connecting to Region Master: {0}", this.AvailableRegions [0]));

						ConnectToRegionMaster (this.AvailableRegions [0]);
						cloudConnect = Connection.CloudPhase.ConnectingToRegionMaster;
					} 
					else
					{
						cloudConnect = Connection.CloudPhase.FailedToFindRegions;
					}
				}
				break;
			case ExitGames.Client.Photon.LoadBalancing.OperationCode.JoinLobby:
				if (cloudConnect == Connection.CloudPhase.ConnectingToRegionMaster)
				{	
					HardCore.Debug.Log (Channel.OnlineClient,  string.Format("OnOperationResponse(JoinLobby): -> {0}", operationResponse.DebugMessage));
					cloudConnect = Connection.CloudPhase.ConnectedToRegionMaster;
				}
				break;
			case (byte) 254:
				break;
			default:
				HardCore.Debug.Log(Channel.OnlineClient,  "OnOperationResponse: " + operationResponse.OperationCode);
				break;
			}
		}

		public override void OnEvent(ExitGames.Client.Photon.EventData photonEvent)
		{
			HardCore.Debug.Log(Channel.OnlineClient,  "Msg from server:" + photonEvent);
			base.OnEvent(photonEvent);
			if (photonEvent.Code == (byte) 230) // Game list (in lobby)
			{
					client.CB_Online ();
			}
			else if (photonEvent.Code == (byte) 255) // Join
			{
				if (myPlayerNumber == -1)  // Just joined the game session
				{
					client.CB_EnteredGame ();
					myPlayerNumber = (int) (photonEvent.Parameters [(byte) 254]);
				}
			}
			else if (photonEvent.Code == (byte) 254) // Leave
			{
				int playerNr = (int) (photonEvent.Parameters [(byte) 254]);
				client.CB_SomeoneLeft (playerNr);
			}
			else if (photonEvent.Code == (byte) 66) // New events
			{
				byte[] returnValue = photonEvent.Parameters [(byte) 1] as byte[];
				string serial = Decompress(returnValue);
				client.ReceivedEvents (serial, myPlayerNumber);
			}
			else if (photonEvent.Code == (byte) 67) // Full state
			{
				byte[] returnValue = photonEvent.Parameters [(byte) 1] as byte[];
				int highestIndex   = (int) photonEvent.Parameters [(byte) 2];
				string serial = Decompress(returnValue);
				client.ReceivedState (serial, myPlayerNumber, highestIndex);
			}
			else if (photonEvent.Code == (byte) 68) // Team Assignment
			{
				client.YourTeamIs (photonEvent.Parameters [(byte) 1] as String);
				client.AskForInitialState ();
			}
			else if (photonEvent.Code == (byte) 69) // Game on
			{
				client.GameOn ();
			}
			else if (photonEvent.Code == (byte) 88) // UpdateRoom
			{
				client.RoomUpdate();
			}
		}

		public void GetFullState()
		{
			client.GetFullState ();
		}

		public static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer = new byte[32768];
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, read);
			}
		}

		static string Decompress (byte[] input)
		{
			using (var compressStream = new MemoryStream (input))
			using (var decompressor = new Unity.IO.Compression.GZipStream (
				compressStream, Unity.IO.Compression.CompressionMode.Decompress))
			using (var resultStream = new MemoryStream ()) {
				CopyStream (decompressor, resultStream);
				string output = Encoding.Unicode.GetString(resultStream.ToArray());
				return output;
			}
		}
	}

}

namespace Unity.IO.Compression
{
	internal class CopyEncoder
	{
		private const int PaddingSize = 5;
		private const int MaxUncompressedBlockSize = 65536;

		public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
		{
			System.Diagnostics.Debug.Assert(output != null);
			System.Diagnostics.Debug.Assert(output.FreeBytes >= PaddingSize);

			Int32 count = 0;

			// Make the block size large enough to avoid header overhead
			if (input != null)
			{
				count = System.Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);

				// We have to limit uncompressed blocks to 64K on the platforms
				// that have 16-bit integers.  Rather than test for this condition,
				// always limit the block size to 64K-4.
				if (count > (MaxUncompressedBlockSize - PaddingSize))
				{
					count = (MaxUncompressedBlockSize - PaddingSize);
				}
			}
			// Write block (1 Bit = isFinal, 2 Bits = NoComp = 0)
			if (isFinal)
			{
				output.WriteBits(3, 1);
			}
			else
			{
				output.WriteBits(3, 0);
			}
			// Flush first since we are going to perform direct writes into the output buffer
			// before sending the block to the caller. These direct writes will fail if there
			// is anything left in the BitBuffer.
			output.FlushBits();
			WriteLenNLen((UInt16)count, output);
			if (input != null && count > 0)
			{
				// Write compressed stream (direct)
				output.WriteBytes(input.Buffer, input.StartIndex, count);
				input.ConsumeBytes(count);
			}
			return;
		}

		private void WriteLenNLen(UInt16 len, OutputBuffer output)
		{
			output.WriteUInt16(len);
			System.UInt16 nlen = (UInt16)~len;
			output.WriteUInt16(nlen);
		}
	}
}
