/*
 * Authoritative server game: builds a Custodian, fresh or restored from a saved one, and hangs the
 * static data, GameState and EventList on it. Either InitGame for a new game or Init for a saved
 * one must run before requests, since both install the state database. Requests flow through DoIt
 * into the EventList, and clients pull the results with SerializeSomeEvents or FullUpdate.
 */
using System;
using HardCore.Blackboard;
using HardCore;
using GaldaTec.Core;

namespace GaldaTec.RulesEngine {
    /// <summary>
    /// I'm the game
    /// </summary>
    public class ServerGame {
        private GameState state;
        private EventList events;
        private Init init;
        private Custodian custodian;
        private uint SERVER_SEED = 100;
        public GameState GetState() {
            return state;
        }
        public EventList GetEvents(){
            return events;
        }
        public Custodian GetCustodian() {
            return custodian;
        }
        public ServerGame(IEventProcessor processor, string staticDataString, Init init, string savedServerCustodian)
        {
            if (savedServerCustodian == null)
            {
                // A null saved custodian starts a new one from the fixed SERVER_SEED.
                custodian = new Custodian(SERVER_SEED);
            }
            else
            {
                Debug.Log(Channel.ALWAYS, "USING SAVED SERVER CUSTODIAN");
                custodian = Custodian.Deserialize(savedServerCustodian);
                // Builds a throwaway database and row only to log the Spuid it is given.
                Debug.Log(Channel.ALWAYS, "ITS NEXT SPUID WOULD BE" + custodian.NewDatabase()["burn"].New().Spuid.Value);
            }
            var staticData = new StaticData(custodian, staticDataString);
            state = new GameState(custodian, processor, staticData);
            events = new EventList(custodian);
            this.init = init;
        }

        /// <summary>
        /// Initializes Server Game with serialized game state
        /// </summary>
        /// <param name="stateSerial">Serial version of GameState</param>
        /// <param name="eventSerial">Serial version of events thus far</param>
        public void Init(string stateSerial, string eventSerial) {
            // A fresh EventList whose database ReceiveEventDB then replaces with the saved one,
            // counter included.
            events = new EventList(custodian);
            state.FullPartialStateFromServer(stateSerial);
            events.ReceiveEventDB(eventSerial);
        }
       
        /// <summary>
        /// Gets the game going with the given config information
        /// </summary>
        public void InitGame(string config) {
            state.state = custodian.NewDatabase();
            Row g = state.state["Global"].New();
            g["Time"] = new HardCore.Blackboard.DateTime(System.DateTime.Now);
            // -1 lets the first event, index 0, count as newer than the cursor.
            g["lastProcessedIndex"] = -1;
            init.Init(state, config);
        }

        public void SetUserInfo(string team, string userName) {
            // Team is written twice in the backslash-separated event; it is applied at once, and
            // any follow-up results are not dispatched here, unlike DoIt.HandleRequest.
            string set = "SERVER_SET_USER_INFO\\" + team + "\\" + team + "\\" + userName;
            events.AddEventToTable(set);
            events.Server_ProcessNewEventsOnce(state);
        }
        public string FullUpdate(int clientID) {
            // -1 yields the full state, or null before any state exists; other ids go to
            // GetPartialForClient, which serializes the same full database.
            if (clientID == -1) {
                return state.FullSerialize();
            }
            return state.GetPartialForClient(clientID);
        }

        public void HandleRequest(string team, int player, string request, MayI mayI, DoIt doIt) {
            doIt.HandleRequest(team, player, request, state, mayI, events);
        }

        public string SerializeAllEvents() {
            return events.SerializeAllEvents();
        }
        public string SerializeSomeEvents(int startIndex) {
            return events.SerializeSomeEvents(startIndex);
        }

        public int GetFinalEventIndex() {
            return events.GetFinalEventIndex();
        }
    }
}
