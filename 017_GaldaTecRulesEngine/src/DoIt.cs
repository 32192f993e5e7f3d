/*
 * Runs one player request on the server: MayI gates it, the subclass's JustDoIt turns it into
 * event strings, and those are appended to the EventList and applied to the state. HandleRequest
 * returns false only when MayI rejects or throws.
 */
using System;
using System.Collections.Generic;
using System.Web;
using HardCore.Blackboard;
using HardCore;
using GaldaTec.Core;

namespace GaldaTec.RulesEngine
{
    public abstract class DoIt
    {
        public abstract List<string> JustDoIt(string team, int player , String request, GameState state);
        public bool HandleRequest(string team, int player, String request, GameState state, MayI mayI, EventList eventList)
        {
            try {
                if (!mayI.PleaseMayI(team, player, request, state)) {
                    Debug.Log(Channel.RULES, String.Format("MayI failed {0},{1},{2}",team,player,request));
                    return false;
                }
            } catch (Exception e) {
                Debug.Error(String.Format("MayI.PleaseMayI ({0},{1},{2}) threw exception:\n{3}",team,player,request,e));
                return false;
            }

            Debug.Log(Channel.RULES, String.Format("MayI success {0},{1},{2}", team,player,request));
            List<string> events =null;
            try {
                events = JustDoIt(team, player, request, state);
            } catch (Exception e) {
                Debug.Error(String.Format("JustDoIt ({0},{1},{2}) threw exception:\n{3}", team, player, request,e));
                // A throwing JustDoIt still yields one backslash-separated server_ERROR event, so
                // the failure is logged as an event and true is returned.
                events = new List<string>();
                events.Add(String.Format("server_ERROR\\{0}\\{1}", e.Message,e.StackTrace));
            }

            foreach(string ev in events) {
                eventList.AddEventToTable(ev);
            }
            var generalEvents = eventList.Server_ProcessNewEventsOnce(state);
            foreach(var e in generalEvents)
                HandleRequest("server", 0, e, state, mayI, eventList);
            return true;
        }
    }
}
