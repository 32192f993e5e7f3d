// Stand-in for the Facebook SDK's FB: the calls the game makes. Facebook's sign-in service is not rebuilt:
// the one Facebook user is local, from the settings FACEBOOK_USER_ID and FACEBOOK_USER_NAME. A log-in
// answers a new access token for that user (cancelled when FACEBOOK_USER_ID is empty or unset); the
// Graph API's "me" answers the signed-in user's id and name; Init restores the session that a log-in
// kept (AccessToken), LogOut forgets it.
using System;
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
            AccessToken.Restore();
            IsInitialized = true;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string userId = Environment.GetEnvironmentVariable("FACEBOOK_USER_ID");
            if (string.IsNullOrEmpty(userId))
            {
                callback(new Result(true, null, null, null));
                return;
            }
            var token = new AccessToken { UserId = userId, TokenString = Guid.NewGuid().ToString("N"), UserName = Environment.GetEnvironmentVariable("FACEBOOK_USER_NAME") ?? "" };
            AccessToken.Keep(token);
            callback(new Result(false, null, null, token));
        }

        public static void LogOut()
        {
            AccessToken.Keep(null);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
                callback(new Result(false, "Not logged in", null, null));
            else if (!query.TrimStart('/').StartsWith("me"))
                callback(new Result(false, "Unknown query " + query, null, null));
            else
                callback(new Result(false, null, new Dictionary<string, object> { { "id", token.UserId }, { "name", token.UserName } }, null));
        }

        class Result : ILoginResult, IGraphResult
        {
            public Result(bool cancelled, string error, IDictionary<string, object> resultDictionary, AccessToken accessToken)
            {
                Cancelled = cancelled;
                Error = error;
                ResultDictionary = resultDictionary;
                AccessToken = accessToken;
            }

            public string Error { get; private set; }
            public bool Cancelled { get; private set; }
            public IDictionary<string, object> ResultDictionary { get; private set; }
            public string RawResult { get { return null; } }
            public AccessToken AccessToken { get; private set; }
            public IList<object> ResultList { get { return null; } }
            public Texture2D Texture { get { return null; } }
        }
    }
}
