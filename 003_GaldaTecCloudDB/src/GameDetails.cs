/*
 * Carries one online game's name, invite code, status text and last change time for a games list,
 * with a one-line text form of all four.
 */
using System;

namespace GaldaTec.CloudDB
{
    //==============================================================
    // One online game as a games list shows it: its name, code, status text and last change.
    public class GameDetails
    {
        //==============================================================
        public string Name;
        public GameCode Code;
        public string Data;
        public DateTime LastTime;

        //==============================================================
        public GameDetails(string name, GameCode code, string data, DateTime lastTime)
        {
            Name = name;
            Code = code;
            Data = data;
            LastTime = lastTime;
        }

        //==============================================================
        public override string ToString()
        {
            // string.Format writes a null Code or Data as an empty string, so a game without a
            // code still formats.
            return string.Format ("{0} ({1}) {2}, {3}", Name, Code, Data, LastTime);
        }
    }
}
