/*
 * Runs a server game and a client game in one process and relays between them. Update takes a
 * command from the renderer and passes it to the server, then sends the client either the new
 * events or the full state, and the renderer is told of the result. Init or Load must run before
 * any other method, because they create both games. lastProcessedEvent is shared by these steps
 * and records how far the client has read the server's events.
 */
using System;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using HardCore;

namespace GaldaTec
{
    public class UnityOfflineClient
    {
        const uint SERVER_SEED = 100;
        /// <summary>
        /// Seed for the fresh client custodian made in Init; Load restores the custodian from its
        /// saved string instead.
        /// </summary>
        const uint CLIENT_SEED = 107;

        [Flags]
        [Channels]
        public enum Channel
        {
            Events = 1 << 0
        }

        Init init;
        DoIt doit;
        ClientRender render;
        IEventProcessor eventProcessor;
        MayI mayI;

        private Custodian clientCustodian; 
        private ClientGame client;
        private ServerGame server;
        private string staticDataString; 
        /// <summary>
        /// Index of the last server event the client has applied; -1 means none yet. Event requests
        /// and client event handling both move it forward.
        /// </summary>
        private int lastProcessedEvent = -1;

        /// <summary>
        /// Only stores its arguments; no game exists until Init or Load.
        /// </summary>
        public UnityOfflineClient(string staticDataString, Init init, DoIt doit, ClientRender render, IEventProcessor eventProcessor, MayI mayI)
        {
            this.init = init;
            this.doit = doit;
            this.render = render;
            this.eventProcessor = eventProcessor;
            this.mayI = mayI;
            this.staticDataString = staticDataString; 
        }

        public GameState GetCurrentState()
        {
            return client.GetState();
        }

        public string GetSaveData()
        {
            // This string, the events string and both custodian strings are the four inputs Load
            // takes back.
            return server.FullUpdate(-1);
        }

        public string GetEventsData()
        {
            return server.GetEvents().SerializeAllEvents();
        }

        public string GetClientCustodian()
        {
            return client.GetCustodian().Serialize(); 
        }

        public string GetServerCustodian()
        {
            return server.GetCustodian().Serialize();
        }

        /// <summary>
        /// Builds the client only after the server has started, so the first full update already
        /// holds the configured game before GameOn.
        /// </summary>
        public void Init(string config)
        {
            server = new ServerGame(eventProcessor, staticDataString, init, null);
            server.InitGame(config);
            clientCustodian = new Custodian(CLIENT_SEED);
            render.YourTeamIs("ALL");
            client = new ClientGame(clientCustodian, eventProcessor, staticDataString);
            lastProcessedEvent = -1;
            string sendStr = server.FullUpdate(-1);
            _ClientFullUpdate(sendStr);
            render.GameOn();
        }

        public void Load(string savedGame, string savedEvents, string savedClientCustodian, string savedServerCustodian)
        {
            server = new ServerGame(eventProcessor, staticDataString, init, savedServerCustodian);
            server.Init(savedGame, savedEvents);
            clientCustodian = Custodian.Deserialize(savedClientCustodian);
            render.YourTeamIs("ALL");
            client = new ClientGame(clientCustodian, eventProcessor, staticDataString);
            string sendStr = server.FullUpdate(-1);
            _ClientFullUpdate(sendStr);
            // Reads lastProcessedIndex from the first Global entry; the number goes through float
            // to int, so 12.0 gives 12.
            lastProcessedEvent = (int)(float)((Query)server.GetState().state["Global"]).First().Get<Number>("lastProcessedIndex");
            Debug.Log(Channel.Events, "LastProcessedEvent:" + lastProcessedEvent  );
            // Replays the saved events after that index so the client catches up past the full
            // state, and moves the index forward.
            client.ReceiveEvents(savedEvents, lastProcessedEvent, out lastProcessedEvent);
            Debug.Log(Channel.Events, "After:" + lastProcessedEvent);

        }

        public void Update()
        {
            // Polls once per call; null means no command this time.
            string command = render.GetCommand();
            if (command != null)
            {
                _ServerReceiveMessage(command);
            }
        }

        void _ServerReceiveMessage(string command)
        {
            server.HandleRequest("a", -1, command, mayI, doit);
            // The request is handled first so that the events it creates come after
            // lastProcessedEvent and are sent.
            string sendStr = server.SerializeSomeEvents(lastProcessedEvent);
            // With no events to send (a refused command in a fresh game) or events already pruned,
            // the answer is "NEED_FULL_STATE": the client takes the full state instead.
            if (sendStr == "NEED_FULL_STATE")
            {
                _ClientFullUpdate(server.FullUpdate(-1));
                return;
            }
            _ClientReceiveEvents(sendStr);
        }

        void _ClientReceiveEvents(string serial)
        {
            List<string> events;
            // The out argument moves lastProcessedEvent forward. The state is read once after all
            // events are applied, so every ShowEvent call gets that same final state.
            events = client.ReceiveEvents(serial, lastProcessedEvent, out lastProcessedEvent);
            GameState state = client.GetState();
            foreach (string ev in events)
            {
                render.ShowEvent(ev, state);
            }
        }

        /// <summary>
        /// Replaces the client's state wholesale and redraws it; lastProcessedEvent is left as it
        /// is.
        /// </summary>
        public void _ClientFullUpdate(string serial)
        {
            GameState state;
            client.ReceiveFullPartialState(serial);
            state = client.GetState();
            render.CompletelyNewState(state);
        }
    }
}
