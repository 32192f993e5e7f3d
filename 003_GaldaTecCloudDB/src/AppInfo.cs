namespace GaldaTec.CloudDB
{
    //==============================================================
    // What a client knows of the app it serves on its back end.
    public interface IAppInfo
    {
    }

    //==============================================================
    // The brainCloud app: its id, secret and version, as BrainCloudClient initialises the SDK with.
    public class BrainCloudAppInfo : IAppInfo
    {
        //==============================================================
        public readonly string GameId;
        public readonly string SecretKey;
        public readonly string GameVersion;

        //==============================================================
        public BrainCloudAppInfo(string gameId, string secretKey, string gameVersion)
        {
            GameId = gameId;
            SecretKey = secretKey;
            GameVersion = gameVersion;
        }
    }

    //==============================================================
    // The Parse app; the Parse SDK is set up outside the client, so nothing is read from it.
    public class ParseAppInfo : IAppInfo
    {
    }

    //==============================================================
    // Field names of the Parse back end's online games.
    public static class ParseAppDetails
    {
        //==============================================================
        // The _User pointer of seat index: player0, player1, ...
        public static string GetPlayerKey(int index)
        {
            return "player" + index;
        }
    }
}
