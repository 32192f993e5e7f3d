/*
 * Adds a my-turn flag to the shared game details and sets the order used for game lists: games
 * where it is the user's turn come first, and the newest comes first within each group.
 */
using System;
using System.Collections.Generic;

namespace GaldaTec.CloudDB
{
    public class ClientGameDetails : GameDetails
    {
        //==============================================================
        public bool MyTurn;

        //==============================================================
        public ClientGameDetails(string name, GameCode code, string data, DateTime lastTime, bool myTurn)
            : base(name, code, data, lastTime)
        {
            MyTurn = myTurn;
        }

        //==============================================================
        public override string ToString()
        {
            return string.Format ("{0} - {1}", base.ToString(), MyTurn ? "My Turn" : "Not My Turn");
        }

        //==============================================================
        public static void Sort(List<ClientGameDetails> games)
        {
            // The arguments are compared in swapped order so true sorts before false and a later
            // LastTime before an earlier one; a my-turn game updated yesterday still comes before
            // a not-my-turn game updated today.
            games.Sort ((a, b) =>
                {
                    if(a.MyTurn == b.MyTurn)
                    {
                        return b.LastTime.CompareTo(a.LastTime);
                    }
                    else
                    {
                        return b.MyTurn.CompareTo(a.MyTurn);
                    }
                });
        }
    }
}
