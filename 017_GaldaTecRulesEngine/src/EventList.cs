/*
 * Keeps a numbered event log in a Custodian database: an events table of index/data rows and a
 * countTable row holding highestIndex. The server appends and prunes events and serves them whole
 * or from an index onward; the client swaps in the received database and applies only rows newer
 * than the state's lastProcessedIndex. That Global-row value is the shared cursor both processing
 * methods read and advance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using HardCore.Blackboard;
using GaldaTec.Core;
using HardCore;

namespace GaldaTec.RulesEngine
{
    public class EventList
    {
        private Database db;
        private Table events;
        private Custodian custodian;
        /// <summary>
        /// Row in countTable whose highestIndex is the last index handed out; it starts at -1 so
        /// the first event gets index 0.
        /// </summary>
        private Row indexRow;
        
        public EventList(Custodian custodian) {
            Debug.Log(Channel.EVENTS, "init event list");
            this.custodian = custodian;
            db = custodian.NewDatabase();
            events = db["events"];
            indexRow = db["countTable"].New();
            indexRow["highestIndex"] = -1;
        }

        public void AddEventToTable(string data) {
            int count = events.Count;
            int hi = (int)indexRow.Get<Number>("highestIndex");
            if (events == null)
            {
                Debug.Log(Channel.EVENTS, "events is null");
            }
            Row ev = events.New();
            int count2 = events.Count;
            // Indexes come from the counter, not the table size, so they keep rising after
            // pruning.
            ev["index"] = hi+1;
            indexRow["highestIndex"] = hi+1;
            ev["data"] = data;
            // The cutoff uses the old highest: with highestIndex 150 the new row gets 151 and rows
            // matched as below 50 are deleted, leaving 50 through 151.
            int lowest = hi - 100;
            List<Row> lowestRows = events.Where("index", Value.LessThan(lowest)).Get();
            foreach (Row row in lowestRows)
            {
                events.Delete(row);
            }
        }

        public string SerializeAllEvents() {
            return custodian.Serialize(db);
        } 

        public string SerializeSomeEvents(int startIndex) {
            Database evc = custodian.NewDatabase();
            // Copies the counter so the receiver's ReceiveEventDB finds a countTable row.
            evc["countTable"].New()["highestIndex"] = db["countTable"].First().Get<Number>("highestIndex");

            List<Row> ev = db["events"].Get();
            // If the first stored event is already past the requested start, events the client
            // lacks are gone and it must reload: first row 50 with startIndex 40 gives
            // NEED_FULL_STATE. A negative startIndex skips this check and copies every row.
            if (ev.Count>0&&(int)ev[0].Get<Number>("index") > startIndex  && startIndex >= 0) {
                return "NEED_FULL_STATE";
            }

            int c = 0;
            foreach (Row row in ev) {
                if ((float)row.Get<Number>("index") >= startIndex) {
                    c++;
                    Row erow = evc["events"].New();
                    erow["index"] = row.Get<Number>("index");
                    erow["data"] = row.Get<Text>("data");
                }
            }
            // Having nothing at or after startIndex also asks for a full reload.
            if (c == 0)
                return "NEED_FULL_STATE";
            return custodian.Serialize(evc);

        }
        /// <summary>
        /// Client calls this, getting the events from Server.
        /// </summary>
        /// <param name="serial">Serial version of database</param>
        public void ReceiveEventDB(string serial) {
            db = custodian.DeserializeDatabase(serial);
            events = db["events"];
            // The client's counter now comes from the received database rather than its own.
            indexRow = db["countTable"].First();
            if (events == null)
                Debug.Log(Channel.EVENTS, "EVENTS IS NULL!! serial is "+serial.Length+" "+serial);
        }

        public List<string> ProcessNewEventsOnce(GameState state,int startingIndex,out int highest) {
            // highest stays at startingIndex unless some event is applied.
            highest = startingIndex;
            List<string> generalEvents = new List<string>();
            if (events == null)
                Debug.Log(Channel.EVENTS, "eventsnull");
            List<Row> allEvents = events.Get();
            int last=(int)state.state["Global"].First().Get<Number>("lastProcessedIndex");
            int final=last;
            foreach (Row r in allEvents)
            {
                int index = (int)r.Get<Number>("index");
                // Example: lastProcessedIndex 5 and rows 4 to 7 apply 6 and 7, store 7 and report
                // highest 7; a second call on the same database applies nothing.
                if (index > last)
                {
                    Debug.Log(Channel.EVENTS, "Processing event " + index + " because its newer than " + last);
                    string ev = r.Get<Text>("data");
                    generalEvents.Add(ev);
                    state.ProcessEvent(ev);
                    final = index;
                    highest = final;
                }
                else {
                    Debug.Log(Channel.EVENTS, "Not Processing event " + index + " because its not newer than " + last);
                }
            }
            // Writing the cursor back is what makes repeated calls process each event once.
            state.state["Global"].First()["lastProcessedIndex"] = final;
            Debug.Log(Channel.EVENTS, "PNEO end:" +final);
            return generalEvents;
        }
    
        /// <summary>
        /// Server calls this to process the events to see if 
        /// it has any additional events so that they
        /// can be packaged for all clients with the necessary linking
        /// </summary>
        /// <param name="state">gamestate</param>
        /// <returns>list of server generated events</returns>
        public List<string> Server_ProcessNewEventsOnce(GameState state) {
            List<string> generalEvents = new List<string>();
            List<Row> allEvents = events.Get();
            int last=(int)state.state["Global"].First().Get<Number>("lastProcessedIndex");
            int final = last;
            int lasti = last;
            if (lasti < 0)
                lasti = 0;
            foreach (Row r in allEvents) {
                int index = (int)r.Get<Number>("index");
                if (index > last) {
                    string ev = r.Get<Text>("data");
                    Debug.Log(Channel.EVENTS, "Server Processing Event: " + ev + " (" + (int)r.Get<Number>("index") + ")");
                    // Unlike the client path, raw event strings are not returned; only non-null
                    // processor results are, as follow-up requests for the server to dispatch.
                    string retEv = state.ProcessEvent(ev);
                    if(retEv!=null)
                        generalEvents.Add(retEv);
                    final = index;
                }
            }
            state.state["Global"].First()["lastProcessedIndex"] = final;
            return generalEvents;
        }

    

        public int GetFinalEventIndex() {
            return (int)indexRow.Get<Number>("highestIndex");
        }
    }
}
