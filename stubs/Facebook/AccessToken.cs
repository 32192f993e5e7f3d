// Stand-in for the Facebook SDK's AccessToken: the signed-in Facebook user and their token.
namespace Facebook.Unity
{
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }

        public string TokenString { get; internal set; }
    }
}
