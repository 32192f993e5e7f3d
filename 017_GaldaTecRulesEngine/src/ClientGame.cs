/*
 * Client-side mirror of a game: one Custodian is shared by the static data, the GameState and the
 * EventList built from it. ReceiveFullPartialState has to run before ReceiveEvents, because event
 * processing reads the Global row of the state database that it installs.
 */
using System.Collections.Generic;
using System.Web;
using HardCore.Blackboard;
using HardCore;
using GaldaTec.Core;

namespace GaldaTec.RulesEngine
{
    public class ClientGame
    {
        private GameState state;
        private EventList eventList;
        private Custodian custodian;
        public ClientGame(Custodian custodian, IEventProcessor processor, string staticDataString)
        {
            var staticData = new StaticData(custodian, staticDataString);
            this.custodian = custodian;
            this.state = new GameState(custodian, processor, staticData);
            eventList = new EventList(custodian);
        }
        public Custodian GetCustodian() {
            return custodian;
        }
        public string SerializeOut() {
            return custodian.Serialize(state.state);
        }
        public void ReceiveFullPartialState(string serial) {
            state.FullPartialStateFromServer(serial);
        }
        
        /// <summary>
        /// Replaces the whole local event database with the received one each call;
        /// lastProcessedEvent only seeds highest, while the skip threshold comes from the state's
        /// lastProcessedIndex.
        /// </summary>
        public List<string> ReceiveEvents(string serial, int lastProcessedEvent, out int highest) {
            eventList.ReceiveEventDB(serial);
            return eventList.ProcessNewEventsOnce(state, lastProcessedEvent, out highest);
        }
        public GameState GetState() {
            return state;
        }
    }
}
