// Stand-in for the Facebook SDK's FB: the calls the game makes. There is no Facebook service here:
// Init has nothing to load, a log-in is cancelled and a Graph API call fails, as with no network.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init()
        {
            IsInitialized = true;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            callback(new Result(true, null));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            callback(new Result(false, "No Facebook service"));
        }

        class Result : ILoginResult, IGraphResult
        {
            public Result(bool cancelled, string error)
            {
                Cancelled = cancelled;
                Error = error;
            }

            public string Error { get; private set; }
            public bool Cancelled { get; private set; }
            public IDictionary<string, object> ResultDictionary { get { return null; } }
            public string RawResult { get { return null; } }
            public AccessToken AccessToken { get { return null; } }
            public IList<object> ResultList { get { return null; } }
            public Texture2D Texture { get { return null; } }
        }
    }
}
