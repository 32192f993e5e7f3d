// Stand-in for the Photon LoadBalancing client (ExitGames.Client.Photon.LoadBalancing): connects to
// a name server or master server, sends the room and event operations, and hands the server's
// answers and events to OnOperationResponse and OnEvent from Service(). Every byte goes through its
// LoadBalancingPeer; with no server there, the client goes Disconnected in Service().
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToNameServer,
        ConnectedToNameServer,
        ConnectingToMasterserver,
        ConnectedToMaster,
        Disconnected
    }

    public static class OperationCode
    {
        public const byte GetRegions = 220;
        public const byte JoinRandomGame = 225;
        public const byte JoinGame = 226;
        public const byte CreateGame = 227;
        public const byte JoinLobby = 229;
        public const byte RaiseEvent = 253;
    }

    public static class ErrorCode
    {
        public const short Ok = 0;
    }

    // The keys of the operations' parameters on the wire.
    internal static class ParameterKey
    {
        public const byte AppId = 1, RoomName = 2, PlayerName = 3, IsOpen = 4, IsVisible = 5, MaxPlayers = 6,
            CreateIfNotExists = 7, ActorNr = 8, Properties = 9, Code = 10, Data = 11, Regions = 12;
    }

    public class RoomOptions
    {
        public bool IsOpen;
        public bool IsVisible;
        public byte MaxPlayers;
    }

    public class RaiseEventOptions
    {
    }

    public class LoadBalancingClient
    {
        public LoadBalancingPeer loadBalancingPeer;

        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            loadBalancingPeer = new LoadBalancingPeer(this);
            State = ClientState.PeerCreated;
        }

        public string AppId { get; set; }
        public string MasterServerAddress { get; set; }
        public string PlayerName { get; set; }
        public string[] AvailableRegions { get; private set; }
        public ClientState State { get; private set; }

        public bool IsConnected
        {
            get { return loadBalancingPeer.IsConnected; }
        }

        // To MasterServerAddress, or to the PHOTON_SERVER setting when that is empty.
        public bool Connect()
        {
            return Start(string.IsNullOrEmpty(MasterServerAddress) ? LoadBalancingPeer.ServerAddress : MasterServerAddress,
                ClientState.ConnectingToMasterserver);
        }

        public bool ConnectToNameServer()
        {
            return Start(LoadBalancingPeer.ServerAddress, ClientState.ConnectingToNameServer);
        }

        // The server of the PHOTON_SERVER setting is the master of every region it names.
        public bool ConnectToRegionMaster(string region)
        {
            return Start(LoadBalancingPeer.ServerAddress, ClientState.ConnectingToMasterserver);
        }

        bool Start(string address, ClientState connecting)
        {
            loadBalancingPeer.Disconnect();
            State = loadBalancingPeer.Connect(address) ? connecting : ClientState.Disconnected;
            return State == connecting;
        }

        public void Disconnect()
        {
            loadBalancingPeer.Disconnect();
            State = ClientState.Disconnected;
        }

        public void Service()
        {
            loadBalancingPeer.Service();
        }

        // From Service(): the connection is up (on a master, the client then joins its lobby) or gone.
        internal void OnStatusChanged(bool connected)
        {
            if (!connected)
                State = ClientState.Disconnected;
            else if (State == ClientState.ConnectingToNameServer)
                State = ClientState.ConnectedToNameServer;
            else
            {
                State = ClientState.ConnectedToMaster;
                Send(OperationCode.JoinLobby, new Dictionary<byte, object> { { ParameterKey.AppId, AppId } });
            }
        }

        public bool OpGetRegions()
        {
            return Send(OperationCode.GetRegions, new Dictionary<byte, object> { { ParameterKey.AppId, AppId } });
        }

        public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            return Send(OperationCode.JoinRandomGame, new Dictionary<byte, object>
            {
                { ParameterKey.Properties, expectedCustomRoomProperties }, { ParameterKey.MaxPlayers, expectedMaxPlayers },
                { ParameterKey.PlayerName, PlayerName }
            });
        }

        /// <summary>
        /// The lobby argument is ignored in this stub; the SDK's OpCreateRoom uses it to choose
        /// which lobby lists the room.
        /// </summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, object lobby)
        {
            return Send(OperationCode.CreateGame, Room(roomName, roomOptions));
        }

        /// <summary>
        /// The lobby argument is ignored here as in OpCreateRoom; only the room fields, the create
        /// flag and actorNumber are sent.
        /// </summary>
        public bool OpJoinOrCreateRoom(string roomName, int actorNumber, RoomOptions roomOptions, object lobby)
        {
            Dictionary<byte, object> parameters = Room(roomName, roomOptions);
            parameters[ParameterKey.CreateIfNotExists] = true;
            parameters[ParameterKey.ActorNr] = actorNumber;
            return Send(OperationCode.JoinGame, parameters);
        }

        public bool OpJoinRoom(string roomName)
        {
            return Send(OperationCode.JoinGame, new Dictionary<byte, object>
            {
                { ParameterKey.RoomName, roomName }, { ParameterKey.PlayerName, PlayerName }
            });
        }

        // Over TCP every event is reliable; the options (none are set) change nothing.
        public bool OpRaiseEvent(byte eventCode, Hashtable customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            return Send(OperationCode.RaiseEvent, new Dictionary<byte, object>
            {
                { ParameterKey.Code, eventCode }, { ParameterKey.Data, customEventContent }
            });
        }

        Dictionary<byte, object> Room(string roomName, RoomOptions roomOptions)
        {
            return new Dictionary<byte, object>
            {
                { ParameterKey.RoomName, roomName }, { ParameterKey.PlayerName, PlayerName },
                { ParameterKey.IsOpen, roomOptions.IsOpen }, { ParameterKey.IsVisible, roomOptions.IsVisible },
                { ParameterKey.MaxPlayers, roomOptions.MaxPlayers }
            };
        }

        bool Send(byte operationCode, Dictionary<byte, object> parameters)
        {
            return loadBalancingPeer.SendOperation(operationCode, parameters);
        }

        /// <summary>
        /// Only a successful GetRegions answer changes any state in this stub; the SDK's client
        /// also acts on other answers, such as moving to the game server once a room is created or
        /// joined.
        /// </summary>
        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            if (operationResponse.OperationCode == OperationCode.GetRegions && operationResponse.ReturnCode == ErrorCode.Ok)
                AvailableRegions = operationResponse.Parameters[ParameterKey.Regions] as string[];
        }

        /// <summary>
        /// Empty in this stub; the SDK's client updates its room and player lists from events such
        /// as a player joining or leaving.
        /// </summary>
        public virtual void OnEvent(EventData photonEvent)
        {
        }
    }
}
