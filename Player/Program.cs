// The start: does the Unity player's part for the game. It loads the first scene (Scene.Build), runs frames,
// prints what the player would see when it changes, and takes console lines as the player's input (Scene.Do).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngineHost;

namespace PrecinctPlayer
{
    static class Program
    {
        static int Main(string[] args)
        {
            string log = Path.Combine(AppContext.BaseDirectory, "Player.log");
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 < args.Length && args[i] == "--prefs")
                    Engine.PlayerPrefsPath = args[i + 1];
                else if (i + 1 < args.Length && args[i] == "--log")
                    log = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: Player [--prefs FILE] [--log FILE]   (PlayerPrefs: $UNITY_PLAYERPREFS by default)");
                    return 2;
                }
            }
            using (var logFile = new StreamWriter(log) { AutoFlush = true })
            {
                // Like a Unity player, the game's log goes to a file.
                Engine.Log = logFile;
                Scene.Build();
                Console.WriteLine("Input: a button number, Object.Method args, click Name, type Field text, or quit (README.md, Start).");
                var seen = new Dictionary<string, string>();
                // Lines are read on a thread of their own: as in Unity, frames go on while the player thinks.
                var lines = new BlockingCollection<string>();
                new Thread(() => { string l; do lines.Add(l = Console.ReadLine()); while (l != null); }) { IsBackground = true }.Start();
                Scene.Settle();
                Print(seen);
                while (!Engine.HasQuit)
                {
                    string line = Next(lines, seen);
                    if (line == null)
                        line = "quit"; // the window closes
                    else if (Console.IsInputRedirected)
                        Console.WriteLine("> " + line);
                    string answer = Scene.Do(line);
                    if (answer != null)
                        Console.WriteLine(answer);
                    Scene.Settle();
                    if (!Engine.HasQuit)
                        Print(seen);
                }
            }
            return 0;
        }

        /// <summary>
        /// Waits for the next console line. Meanwhile frames run at Unity's pace, 30 a second, and what changes
        /// without the player (an answer from a server, another player's move) is printed once it has settled.
        /// </summary>
        static string Next(BlockingCollection<string> lines, Dictionary<string, string> seen)
        {
            string line, last = null;
            for (int quiet = 0; !lines.TryTake(out line, 33); )
            {
                Engine.Frame();
                string now = string.Join("\n", Scene.View().Select(p => p.Value));
                quiet = now == last ? quiet + 1 : 0;
                last = now;
                if (quiet == 5)
                    Print(seen);
            }
            return line;
        }

        /// <summary>Prints each part of the view that changed since it was last printed; of the event queue, only the new events.</summary>
        static void Print(Dictionary<string, string> seen)
        {
            var view = Scene.View();
            // Parts that went away are named as gone, and printed again when they come back.
            var gone = seen.Keys.Where(k => !view.Any(p => p.Key == k)).ToList();
            foreach (string part in gone)
                seen.Remove(part);
            foreach (var part in view)
            {
                seen.TryGetValue(part.Key, out string before);
                if (part.Value == (before ?? ""))
                    continue;
                seen[part.Key] = part.Value;
                string text = part.Key == "events" && before != null && part.Value.StartsWith(before + "\n") ? part.Value.Substring(before.Length + 1) : part.Value;
                Console.WriteLine("-- " + part.Key + (text.Contains("\n") ? ":\n" : ": ") + (text.Length > 0 ? text : "(none)"));
            }
            if (gone.Count > 0)
                Console.WriteLine("-- gone: " + string.Join(" ", gone));
        }
    }
}
