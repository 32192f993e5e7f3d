// Stand-in for a room of the game-hosting application: one online game of the registry, hosted with
// the project's own ServerGame and Precinct rules on the shipped game data. The first room of a game
// starts it from the registry's config; later rooms go on from the state, events and custodian the
// registry keeps. Seat i plays team "i+1". The client's events (GaldaTec.OnlineClientInterface's
// Protocol.OC and .Key, byte enums) are answered as ClientComms.OnEvent reads them.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ExitGames.Client.Photon.LoadBalancing;
using GaldaTec.RulesEngine;
using Precinct;

namespace Server
{
    class Room
    {
        // Protocol.OC and Protocol.Key: what the client raises, and the keys of their arguments.
        const byte ReadyToPlay = 0, NotReadyToPlay = 1, SendFullState = 2, SendRequest = 3;
        const byte NeedFullState = 0, LastProcessedEventIndex = 1, Request = 2;
        // Events to the client: new events, full state, your team, game on.
        const byte NewEvents = 66, FullState = 67, Team = 68, GameOn = 69;
        const string NeedFull = "NEED_FULL_STATE";

        readonly Registry registry;
        readonly Game game;
        readonly ServerGame server;
        readonly Precinct_MayI mayI = new Precinct_MayI();
        readonly Precinct_DoIt doIt = new Precinct_DoIt();
        readonly List<Peer> peers = new List<Peer>();
        int lastActorNr;

        public bool Visible;

        public Room(Registry registry, Game game, string gameData)
        {
            this.registry = registry;
            this.game = game;
            server = new ServerGame(new Precinct_EventProcessor(), gameData, new Precinct_Init(), game.Custodian);
            if (game.State == null)
                server.InitGame(game.Config);
            else
                server.Init(game.State, game.Events);
        }

        public string Name
        {
            get { return game.Code; }
        }

        public int Count
        {
            get { return peers.Count; }
        }

        // The join answer and event 255 (to all in the room), the player's user info as a game event,
        // then event 68 with his team; the client answers that with ReadyToPlay and SendFullState.
        public void Enter(Peer peer, int seat, byte operationCode)
        {
            peer.Room = this;
            peer.Seat = seat;
            peer.ActorNr = ++lastActorNr;
            peer.Ready = peer.HasState = peer.On = false;
            peers.Add(peer);
            peer.Respond(operationCode, ErrorCode.Ok, null, new Dictionary<byte, object> { { ParameterKey.ActorNr, peer.ActorNr } });
            foreach (Peer p in peers)
                p.Send(RoomService.Join, new Dictionary<byte, object> { { RoomService.ActorNr, peer.ActorNr } });

            int next = server.GetFinalEventIndex() + 1;
            User user = registry.FindUser(game.Seats[seat]);
            server.SetUserInfo(TeamOf(peer), user.DisplayName ?? user.Username ?? user.Id);
            SendEvents(next);
            Save();
            peer.Send(Team, new Dictionary<byte, object> { { 1, TeamOf(peer) } });
        }

        public void Exit(Peer peer)
        {
            peers.Remove(peer);
            peer.Room = null;
            foreach (Peer p in peers)
                p.Send(RoomService.Leave, new Dictionary<byte, object> { { RoomService.ActorNr, peer.ActorNr } });
        }

        public void Receive(Peer peer, byte code, Hashtable data)
        {
            switch (code)
            {
                case ReadyToPlay:
                    peer.Ready = true;
                    break;
                case NotReadyToPlay:
                    peer.Ready = false;
                    break;
                case SendFullState:
                    // The events since the client's last one, or the full state when it asks for
                    // that or the events since then are no longer kept.
                    string events = (bool) data[NeedFullState] ? NeedFull : server.SerializeSomeEvents((int) data[LastProcessedEventIndex]);
                    if (events == NeedFull)
                        SendState(peer);
                    else
                        peer.Send(NewEvents, new Dictionary<byte, object> { { 1, Zip(events) } });
                    peer.HasState = true;
                    break;
                case SendRequest:
                    server.HandleRequest(TeamOf(peer), peer.Seat + 1, (string) data[Request], mayI, doIt);
                    SendEvents((int) data[LastProcessedEventIndex]);
                    registry.SetStatus(game, new Precinct_StatusBuilder().BuildStatusString(server.GetState()));
                    Save();
                    break;
            }
            if (peer.Ready && peer.HasState && !peer.On)
            {
                peer.On = true;
                peer.Send(GameOn, new Dictionary<byte, object>());
            }
        }

        // The events from this index on, to everyone in the room who has had a state.
        void SendEvents(int startIndex)
        {
            string events = server.SerializeSomeEvents(startIndex);
            foreach (Peer p in peers)
            {
                if (!p.HasState)
                    continue;
                if (events == NeedFull)
                    SendState(p);
                else
                    p.Send(NewEvents, new Dictionary<byte, object> { { 1, Zip(events) } });
            }
        }

        void SendState(Peer peer)
        {
            peer.Send(FullState, new Dictionary<byte, object> { { 1, Zip(server.FullUpdate(peer.Seat + 1)) }, { 2, server.GetFinalEventIndex() } });
        }

        void Save()
        {
            registry.SaveGame(game, server.FullUpdate(-1), server.SerializeAllEvents(), server.GetCustodian().Serialize());
        }

        static string TeamOf(Peer peer)
        {
            return (peer.Seat + 1).ToString();
        }

        // As the client's Decompress reads it: gzip of the UTF-16LE text.
        static byte[] Zip(string serial)
        {
            var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.Unicode.GetBytes(serial);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return zipped.ToArray();
        }
    }
}
