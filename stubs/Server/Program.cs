// Stand-in for the game's back-end servers, which are not in the tree: one console program on
// 127.0.0.1 over one registry (Registry.cs, kept in a JSON file).
//   dotnet run --project stubs/Server -- [--port N] [--data PATH] [--online-version N]
// (or SERVER_PORT, SERVER_DATA, ONLINE_VERSION; defaults 1337, server-data.json, 1).
// The Parse back end (ParseService.cs) answers at http://127.0.0.1:<port>/ the paths signup, login,
// logout, requestPasswordReset, facebookLogin, classes/_User and the cloud functions
// functions/CreateOnlineGame, functions/AcceptInvite, functions/GetMyOnlineGames.
// The brainCloud back end (BrainCloudService.cs) answers at http://127.0.0.1:<port>/braincloud/.
// The online version number is served bare at /version (any method, no session needed), where
// HardCoreVersionChecker asks VERSION_SERVER_URL + "version".
// The room server (RoomService.cs) that the Photon stand-in talks to listens on 127.0.0.1:<room port>
// (--room-port N or ROOM_PORT, default 5055, as the client's PHOTON_SERVER default).
// In-process (tests): using (var host = new Host(new Settings { Port = p, DataFile = f })) { … }
using System;
using System.Threading;

namespace Server
{
    // The running server: the registry and the services over it; Dispose stops them.
    public sealed class Host : IDisposable
    {
        public readonly Registry Registry;
        readonly ParseService parse;
        readonly BrainCloudService brainCloud;
        readonly RoomService rooms;

        public Host(Settings settings)
        {
            Registry = new Registry(settings.DataFile);
            parse = new ParseService(Registry, settings);
            brainCloud = new BrainCloudService(Registry, settings);
            rooms = new RoomService(Registry, settings);
        }

        public void Dispose()
        {
            brainCloud.Dispose();
            parse.Dispose();
            rooms.Dispose();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Settings settings = Settings.FromArgs(args);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (new Host(settings))
            {
                Console.WriteLine("Parse back end on http://127.0.0.1:{0}/, rooms on 127.0.0.1:{3}, data in {1}, online version {2}. Ctrl+C stops.",
                    settings.Port, settings.DataFile, settings.OnlineVersion, settings.RoomPort);
                stop.Wait();
            }
        }
    }
}
