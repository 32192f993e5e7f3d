// Stand-in for the back-end servers' configuration: where the server stand-in listens and keeps its data.
using System;

namespace Server
{
    public class Settings
    {
        // The Parse back end's port on 127.0.0.1 (the Parse client stand-in's default PARSE_SERVER_URL).
        public int Port = 1337;

        // The JSON file holding accounts, sessions, games and password-reset requests.
        public string DataFile = "server-data.json";

        // The online version number the game's version checker compares with FlowMan.OnlineVersion.
        public int OnlineVersion = 1;

        // The room server's port on 127.0.0.1 (the Photon client stand-in's default PHOTON_SERVER is 127.0.0.1:5055).
        public int RoomPort = 5055;

        // Command-line options (--port N, --data PATH, --online-version N, --room-port N) win over the
        // environment (SERVER_PORT, SERVER_DATA, ONLINE_VERSION, ROOM_PORT), which wins over the defaults above.
        public static Settings FromArgs(string[] args)
        {
            var s = new Settings();
            s.Port = int.Parse(Environment.GetEnvironmentVariable("SERVER_PORT") ?? s.Port.ToString());
            s.DataFile = Environment.GetEnvironmentVariable("SERVER_DATA") ?? s.DataFile;
            s.OnlineVersion = int.Parse(Environment.GetEnvironmentVariable("ONLINE_VERSION") ?? s.OnlineVersion.ToString());
            s.RoomPort = int.Parse(Environment.GetEnvironmentVariable("ROOM_PORT") ?? s.RoomPort.ToString());
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": s.Port = int.Parse(args[i + 1]); break;
                    case "--data": s.DataFile = args[i + 1]; break;
                    case "--online-version": s.OnlineVersion = int.Parse(args[i + 1]); break;
                    case "--room-port": s.RoomPort = int.Parse(args[i + 1]); break;
                    default: throw new ArgumentException("Unknown option " + args[i] + " (--port N, --data PATH, --online-version N, --room-port N)");
                }
            }
            if (args.Length % 2 != 0)
                throw new ArgumentException("Option " + args[args.Length - 1] + " has no value");
            return s;
        }
    }
}
