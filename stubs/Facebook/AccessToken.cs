// Stand-in for the Facebook SDK's AccessToken: the signed-in Facebook user and their token. The SDK keeps
// the session on the device between runs; here it lives in PlayerPrefs (FB_USER_ID, FB_ACCESS_TOKEN,
// FB_USER_NAME), so a new run that calls FB.Init finds it.
using UnityEngine;

namespace Facebook.Unity
{
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }

        public string TokenString { get; internal set; }

        // The user's name, which the Graph API's "me" answers.
        internal string UserName { get; set; }

        internal static void Restore()
        {
            CurrentAccessToken = PlayerPrefs.HasKey("FB_USER_ID")
                ? new AccessToken { UserId = PlayerPrefs.GetString("FB_USER_ID"), TokenString = PlayerPrefs.GetString("FB_ACCESS_TOKEN"), UserName = PlayerPrefs.GetString("FB_USER_NAME") }
                : null;
        }

        internal static void Keep(AccessToken token)
        {
            CurrentAccessToken = token;
            if (token == null)
            {
                PlayerPrefs.DeleteKey("FB_USER_ID");
                PlayerPrefs.DeleteKey("FB_ACCESS_TOKEN");
                PlayerPrefs.DeleteKey("FB_USER_NAME");
                return;
            }
            PlayerPrefs.SetString("FB_USER_ID", token.UserId);
            PlayerPrefs.SetString("FB_ACCESS_TOKEN", token.TokenString);
            PlayerPrefs.SetString("FB_USER_NAME", token.UserName);
        }
    }
}
