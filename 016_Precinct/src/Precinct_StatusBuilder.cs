/*
 * Builds a one-line game status from the game and player rows, returned as the current player's
 * position in the players list and a readable summary joined by a tilde, such as "-1~Rookie - 3
 * Players - Game Over".
 */
using System.Collections.Generic;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

namespace Precinct
{
	public class Precinct_StatusBuilder : IStatusBuilder
	{

		public string BuildStatusString(GameState state)
		{
			string status;
			// Stays -1 if the current player row is not found among the players.
			int player = -1;

			List<Row> players = state.state["players"].Get();

			Row game = state.state["game"].First();
			Row currentPlayer = game.Get<Row>("currentPlayer");

			int index = 0;
			// There is no break, so if one row appeared twice the later index would be kept.
			foreach(Row p in players)
			{
				if(currentPlayer == p)
				{
					player = index;
				}
				index++;
			}

			int playerCount = (int)game.Get<Number>("playerCount");
			string name = game.Get<Text>("name");
			string difficulty = game.Get<Text>("difficulty");

			// Any difficulty id not matched below is shown as "Custom".
			if (difficulty == "rookie")
			{
				difficulty = "Rookie";
			}
			else if(difficulty == "patrol_officer")
			{
				difficulty = "Patrol Officer";
			}
			else if(difficulty == "sergeant")
			{
				difficulty = "Sergeant";
			}
			else if(difficulty == "lieutenant")
			{
				difficulty = "Lieutenant";
			}
			else if(difficulty == "captain")
			{
				difficulty = "Captain";
			}
			else if(difficulty == "chief")
			{
				difficulty = "Chief";
			}
			else
			{
				difficulty = "Custom";
			}

			if(game.Get<Text>("phase") == "gameover")
			{
				status = difficulty + " - " + playerCount + " Players - Game Over";
				// No current player is reported during these two phases.
				player = -1;
			}
			else if(game.Get<Text>("phase") == "choosePolice")
			{
				status = difficulty + " - " + playerCount + " Players - Choosing Police";
				player = -1;
			}
			else
			{
				int turn = (int)game.Get<Number>("date");
				string police = game.Get<Row>("currentPlayer").Get<Row>("police").Get<Text>("id");
				string daysLeft = "";

				// The current day counts as remaining, so date 1 gives 21 days and date 21 gives 1
				// day.
				int remaining = 21 - turn + 1;
				if(remaining == 1)
				{
					daysLeft = "1 day left!";
				}
				else
				{
					daysLeft = remaining + " days left";
				}

				status = difficulty + " - " + playerCount + " Players - " + daysLeft + " - " + police + "'s turn";
			}

			// The index comes before the tilde, and -1 means no current player.
			return (player + "~" + status);
		}
	}
}
