// Stand-in for the brainCloud client SDK's services that BrainCloudClient.cs calls: authentication
// (e-mail/password and Facebook, the saved profile id, password reset), the player's name and cloud
// scripts. Each call is a request queued on the shared BrainCloudClient (sent and answered in Update).
using System;
using System.Text.Json.Nodes;

namespace BrainCloud
{
    public class BrainCloudAuthentication
    {
        readonly BrainCloudClient client;
        string anonymousId;

        internal BrainCloudAuthentication(BrainCloudClient client)
        {
            this.client = client;
        }

        // The profile signed in last (or restored by Initialize); the server refuses to sign in
        // another account over it.
        public string ProfileId { get; private set; }

        public string GenerateAnonymousId()
        {
            return Guid.NewGuid().ToString();
        }

        public void Initialize(string profileId, string anonymousId)
        {
            ProfileId = profileId;
            this.anonymousId = anonymousId;
        }

        public void ClearSavedProfileID()
        {
            ProfileId = null;
        }

        // forceCreate: make the account when there is none yet.
        public void AuthenticateEmailPassword(string email, string password, bool forceCreate, SuccessCallback success, FailureCallback failure)
        {
            Authenticate("Email", email, password, forceCreate, success, failure);
        }

        public void AuthenticateFacebook(string facebookId, string facebookToken, bool forceCreate, SuccessCallback success, FailureCallback failure)
        {
            Authenticate("Facebook", facebookId, facebookToken, forceCreate, success, failure);
        }

        void Authenticate(string type, string externalId, string token, bool forceCreate, SuccessCallback success, FailureCallback failure)
        {
            var data = new JsonObject
            {
                ["authenticationType"] = type, ["externalId"] = externalId, ["authenticationToken"] = token,
                ["forceCreate"] = forceCreate, ["profileId"] = ProfileId, ["anonymousId"] = anonymousId
            };
            client.Queue("authenticate", data, success, failure, answer =>
            {
                client.SessionId = (string) answer["sessionId"];
                ProfileId = (string) answer["profileId"];
            });
        }

        public void ResetEmailPassword(string email)
        {
            client.Queue("resetEmailPassword", new JsonObject { ["externalId"] = email }, null, null);
        }
    }

    public class BrainCloudPlayerState
    {
        readonly BrainCloudClient client;

        internal BrainCloudPlayerState(BrainCloudClient client)
        {
            this.client = client;
        }

        public void UpdatePlayerName(string playerName, SuccessCallback success = null, FailureCallback failure = null)
        {
            client.Queue("updatePlayerName", new JsonObject { ["playerName"] = playerName }, success, failure);
        }
    }

    public class BrainCloudScript
    {
        readonly BrainCloudClient client;

        internal BrainCloudScript(BrainCloudClient client)
        {
            this.client = client;
        }

        // scriptData: the script's arguments as JSON text ("" for none).
        public void RunScript(string scriptName, string scriptData, SuccessCallback success, FailureCallback failure)
        {
            client.Queue("runScript", new JsonObject { ["scriptName"] = scriptName, ["scriptData"] = scriptData }, success, failure);
        }
    }
}
