using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using System;
using System.Collections.Generic;

#if DEBUG 
using HardCore;
#endif

#pragma warning disable 1591


namespace GaldaTec.OfflineClientInterface
{
	public class ServerInterface
	{
		DoIt										doIt;
		Init								        init;
		MayI										mayI;
		List<ClientInterface>						clients;
		GameState									state;
		EventList									events;

		public ServerInterface (
			Custodian									custodian,  // Used by server only, client has their own
			DoIt										doIt,       // Code to process the client's MESSAGE (depends on rule set)
			Init								        init,       // Initialize the state (depends on rule set)
			MayI										mayI,       // Test the legality of a move (depends on rule set)
			IEventProcessor			                    processor,	// Your event processor object
			StaticData									staticData, // Your static data
			string										config)     // Initial state configuration
		{
			this.doIt			= doIt;
			this.mayI			= mayI;
			this.init			= init;
			this.state			= new GameState (custodian, processor, staticData);

			state.state	        = custodian.NewDatabase();
			events              = new EventList (custodian);

			clients				= new List<ClientInterface>();

			Row global			= state.state["Global"].New(); // One global record
			global["Time"]		= new HardCore.Blackboard.DateTime (System.DateTime.Now);
			global["lastProcessedIndex"] = -1;

			init.Init (state, config);
		}

		public void AddOfflinePlayer(ClientCallbacks		    cb ) // Called by ClientInterface when new player joins
		{
			Console.WriteLine ("OFFLINE PLAYER ADDED!");
			clients.Add(cb.AddOfflinePlayer());
		}

		public void StartGame(  ) // Called by ClientInterface
		{
			string serial = state.FullSerialize ();
			foreach (ClientInterface c in clients)
			{
				c.FullUpdate (serial);
			}
		}

		public void ReceiveMessage(string team, int player,
			string message, 
			int lastProcessedEvent)
		{
			doIt.HandleRequest (team, player, message, state, mayI, events, null);
			string s = events.SerializeSomeEvents (lastProcessedEvent);
			foreach (ClientInterface c in clients)
			{
				c.ReceiveEvents(s);
			}
		}
	}
}
