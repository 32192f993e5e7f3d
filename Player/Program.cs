// The start: does the Unity player's part for the game. It loads the first scene (Scene.Build), runs frames,
// prints what the player would see when it changes, and takes console lines as the player's input (Scene.Do).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
                Scene.Settle();
                Print(seen);
                while (!Engine.HasQuit)
                {
                    string line = Console.ReadLine();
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
