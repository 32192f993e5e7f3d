// Stand-in for the game-hosting application that the Photon client (stubs/Photon) talks to: name
// server, master server with its lobby, and the rooms, in one TCP server on 127.0.0.1 (port from the
// settings), in the Photon stand-in's wire format (stubs/Photon/PhotonWire.cs). A room is named by a
// game's invite code and hosts that game of the registry (Room.cs); a player enters it by the Parse
// objectId as player name and plays the team of his seat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ExitGames.Client.Photon.LoadBalancing;

namespace Server
{
    public class RoomService : IDisposable
    {
        // Events the client reads (ClientComms.OnEvent) and the key of an actor number in them.
        internal const byte GameList = 230, Join = 255, Leave = 254, ActorNr = 254;
        // The answer to a join of a game that has no such code or no seat for the player.
        const short CannotJoin = 32758;
        // The one region this server is the master of.
        const string Region = "local";

        readonly Registry registry;
        readonly string gameData;
        readonly TcpListener listener;
        // Rooms by invite code, while someone is in them; the connected peers. Both lock every game.
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly List<Peer> peers = new List<Peer>();

        public RoomService(Registry registry, Settings settings)
        {
            this.registry = registry;
            gameData = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GAMEDATA", "GAMEDATA.txt"));
            listener = new TcpListener(IPAddress.Loopback, settings.RoomPort);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (rooms)
                foreach (Peer peer in peers)
                    peer.Connection.Close();
        }

        async Task Serve()
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Talk(connection));
            }
        }

        // Reads the client's operations until its connection closes; then it leaves its room.
        void Talk(TcpClient connection)
        {
            var peer = new Peer(connection);
            lock (rooms)
                peers.Add(peer);
            try
            {
                var reader = new BinaryReader(connection.GetStream());
                while (true)
                {
                    Dictionary<byte, object> parameters;
                    byte code = PhotonWire.ReadOperation(reader, out parameters);
                    lock (rooms)
                        Operate(peer, code, parameters);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                lock (rooms)
                {
                    Exit(peer);
                    peers.Remove(peer);
                }
                connection.Close();
            }
        }

        void Operate(Peer peer, byte code, Dictionary<byte, object> parameters)
        {
            switch (code)
            {
                case OperationCode.GetRegions:
                    peer.Respond(code, ErrorCode.Ok, null, new Dictionary<byte, object> { { ParameterKey.Regions, new[] { Region } } });
                    break;
                case OperationCode.JoinLobby:
                    peer.Respond(code, ErrorCode.Ok, null, new Dictionary<byte, object>());
                    // The lobby's game list: the visible rooms and how many are in each.
                    var list = new Hashtable();
                    foreach (Room room in rooms.Values.Where(r => r.Visible))
                        list[room.Name] = room.Count;
                    peer.Send(GameList, new Dictionary<byte, object> { { ParameterKey.Data, list } });
                    break;
                case OperationCode.CreateGame:
                case OperationCode.JoinGame:
                    Enter(peer, code, parameters);
                    break;
                case OperationCode.RaiseEvent:
                    if (peer.Room != null)
                        peer.Room.Receive(peer, (byte) parameters[ParameterKey.Code], parameters[ParameterKey.Data] as Hashtable);
                    break;
                default:
                    peer.Respond(code, CannotJoin, "This server has no operation " + code, null);
                    break;
            }
        }

        // Into the room of the game with this code, opened when it is the first in, as the team of
        // the player's seat in that game.
        void Enter(Peer peer, byte code, Dictionary<byte, object> parameters)
        {
            Exit(peer);
            string roomName = parameters[ParameterKey.RoomName] as string;
            string player = parameters[ParameterKey.PlayerName] as string;
            Game game = registry.Find(roomName);
            int seat = game == null || player == null ? -1 : Array.IndexOf(game.Seats, player);
            if (seat < 0)
            {
                peer.Respond(code, CannotJoin, game == null ? "No game has the code " + roomName : "No seat in " + game.Code + " for " + player, null);
                return;
            }
            Room room;
            if (!rooms.TryGetValue(game.Code, out room))
            {
                rooms[game.Code] = room = new Room(registry, game, gameData);
                object visible;
                room.Visible = parameters.TryGetValue(ParameterKey.IsVisible, out visible) && (bool) visible;
            }
            room.Enter(peer, seat, code);
        }

        void Exit(Peer peer)
        {
            Room room = peer.Room;
            if (room == null)
                return;
            room.Exit(peer);
            if (room.Count == 0)
                rooms.Remove(room.Name);
        }
    }

    // A client's connection, and its place in a room once it is in one.
    class Peer
    {
        public readonly TcpClient Connection;
        readonly BinaryWriter writer;
        public Room Room;
        public int ActorNr, Seat;
        // It said ReadyToPlay; it has had its first state; it has had game on.
        public bool Ready, HasState, On;

        public Peer(TcpClient connection)
        {
            Connection = connection;
            writer = new BinaryWriter(connection.GetStream());
        }

        // What can't be written to a closed connection is dropped; its reader ends the peer.
        public void Respond(byte operationCode, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
        {
            try
            {
                PhotonWire.WriteResponse(writer, operationCode, returnCode, debugMessage, parameters);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        public void Send(byte eventCode, Dictionary<byte, object> parameters)
        {
            try
            {
                PhotonWire.WriteEvent(writer, eventCode, parameters);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }
    }
}
