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
	public class ClientInterface          // One per Client
	{
		ClientCallbacks	           cb;
		ClientRender               render;
		ServerInterface			   server;
		int							id;
		static int					lastProcessedEvent;
		static ClientGame			game;

		static int					currentClientID;

		public ClientInterface (Custodian custodian,        // N.B. Client and server share same custidan if local
			int									id,         // Player's ID number (0-based)
			ClientCallbacks						cb,         // Callback object, used to send events to TOP_GUI
			ClientRender						render,     // Renderer
			ServerInterface						server,     // ServerInterface that relays TO and FROM the players
		IEventProcessor			processor,			// Your event processor object
							    string                  staticDataString)			// Your static data
		{
			this.id = id;
			this.cb = cb;
			this.render = render;
			this.server = server;

			lastProcessedEvent = -1;
			if ( game == null )
				game = new ClientGame (custodian, processor, staticDataString);

			currentClientID = 1;

		}

		public	ClientRender				GetRenderer	()
		{	return render;	}

		public void AddOfflinePlayer()
		{
			server.AddOfflinePlayer(cb);
		}

		public void BeginOfflineGame()
		{
			Console.WriteLine("BEGIN OFFLINE GAME!");
			server.StartGame();
		}

		public void GameAction( string s) // send a game action to the server.
		{
			Console.WriteLine("GOING TO PROCESS:" + s);
			server.ReceiveMessage("a", -1, s, lastProcessedEvent);
		}

		public void FullUpdate(string serial)  // Called by server
		{
			if (id != currentClientID) 
			{
				return;
			}
			game.ReceiveFullPartialState (serial);
			render.CompletelyNewState (game.GetState());
			render.GameOn();
		}

		public void SetCurrentClient()
		{
			currentClientID = id;
			render.GameOn();
		}

		public void ReceiveEvents(string serial)  // Called by server
		{
			if (id != currentClientID) 
			{
				return;
			}
			List<string> newEvents = game.ReceiveEvents(serial, lastProcessedEvent, out lastProcessedEvent);
			GameState state = game.GetState ();
			foreach (string e in newEvents)
			{
				render.ShowEvent (e, state);
			}
		}
	}
}
