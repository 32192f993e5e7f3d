// Stand-in for the Parse SDK's ParseUser: sign-up, log-in, log-out and the signed-in CurrentUser.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        public ParseUser() : base("_User")
        {
        }

        public static ParseUser CurrentUser { get; internal set; }

        internal string SessionToken { get; set; }

        /// <summary>
        /// Username and Email are write-only in this stub, while the SDK's ParseUser also gives
        /// getters that read the stored fields.
        /// </summary>
        public string Username
        {
            set { this["username"] = value; }
        }

        public string Password
        {
            set { this["password"] = value; }
        }

        public string Email
        {
            set { this["email"] = value; }
        }

        public static async Task<ParseUser> LogInAsync(string username, string password)
        {
            var args = new Dictionary<string, object> { { "username", username }, { "password", password } };
            var user = (ParseUser) await ParseTransport.Call("login", args);
            CurrentUser = user;
            return user;
        }

        /// <summary>
        /// This stub sends whatever fields are set, without the SDK's check that throws when the
        /// username or password is empty.
        /// </summary>
        public async Task SignUpAsync()
        {
            CopyFrom((ParseObject) await ParseTransport.Call("signup", new Dictionary<string, object>(Fields)));
            CurrentUser = this;
        }

        // The local sign-out happens at once, whatever the server says.
        public static Task LogOutAsync()
        {
            Task call = ParseTransport.Call("logout", new Dictionary<string, object>());
            CurrentUser = null;
            return call;
        }

        public static Task RequestPasswordResetAsync(string email)
        {
            return ParseTransport.Call("requestPasswordReset", new Dictionary<string, object> { { "email", email } });
        }

        internal override void CopyFrom(ParseObject other)
        {
            base.CopyFrom(other);
            SessionToken = ((ParseUser) other).SessionToken ?? SessionToken;
        }
    }
}
