// Stand-in for the Parse SDK's ParseFacebookUtils: signs in (or up) with a Facebook id and token.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseFacebookUtils
    {
        public static async Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
        {
            var args = new Dictionary<string, object>
            {
                { "facebookId", userId }, { "accessToken", accessToken }, { "expiration", expiration }
            };
            var user = (ParseUser) await ParseTransport.Call("facebookLogin", args);
            ParseUser.CurrentUser = user;
            return user;
        }
    }
}
