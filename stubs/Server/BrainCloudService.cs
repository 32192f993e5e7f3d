// Stand-in for the brainCloud back end: answers the brainCloud client stand-in (stubs/BrainCloud)
// at http://127.0.0.1:<port>/braincloud/ over the same Registry as the Parse back end. Each call is a
// POST of JSON data to an operation: authenticate, resetEmailPassword, updatePlayerName, runScript
// (the scripts CreateOnlineGame, AcceptInvite, GetMyOnlineGames). The answer is {"status": 200,
// "data": …} or {"status": 400, "reason_code": N, "status_message": "…"}; the signed-in profile comes
// from the Session-Id header. An AcceptInvite the game refuses is answered in its response text.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Server
{
    public class BrainCloudService : JsonService
    {
        // The reason codes BrainCloudClient.cs tells apart, and one for any other refusal.
        const int ProfileMismatch = 40206, MissingProfile = 40208, NoSession = 40303, TokenMismatch = 40307, Refused = 40001;

        // A refusal with a reason code of its own.
        class Refusal : Exception
        {
            public readonly int Code;

            public Refusal(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        readonly Registry registry;

        public BrainCloudService(Registry registry, Settings settings)
        {
            this.registry = registry;
            Listen("http://127.0.0.1:" + settings.Port + "/braincloud/");
        }

        protected override void Answer(HttpListenerContext context)
        {
            JsonObject answer;
            try
            {
                string body = Body(context);
                JsonNode args = JsonNode.Parse(body.Length == 0 ? "{}" : body);
                string operation = context.Request.Url.AbsolutePath.Substring("/braincloud/".Length);
                answer = new JsonObject { ["status"] = 200, ["data"] = Call(operation, args, context.Request.Headers["Session-Id"]) };
            }
            catch (Exception e) when (e is RegistryException || e is Refusal || e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                answer = new JsonObject { ["status"] = 400, ["reason_code"] = Reason(e), ["status_message"] = e.Message };
                context.Response.StatusCode = 400;
            }
            Reply(context, answer);
        }

        JsonNode Call(string operation, JsonNode args, string session)
        {
            switch (operation)
            {
                case "authenticate":
                    return Authenticate((string) args["authenticationType"], (string) args["externalId"], (string) args["authenticationToken"],
                        (bool?) args["forceCreate"] == true, (string) args["profileId"]);
                case "resetEmailPassword":
                    registry.RequestPasswordReset((string) args["externalId"]);
                    return new JsonObject();
                case "updatePlayerName":
                    User user = registry.UpdateUser(registry.UserOfSession(session), null, null, (string) args["playerName"], null);
                    return new JsonObject { ["playerName"] = user.DisplayName };
                case "runScript":
                    string data = (string) args["scriptData"];
                    JsonNode scriptArgs = JsonNode.Parse(string.IsNullOrEmpty(data) ? "{}" : data);
                    return new JsonObject { ["response"] = RunScript((string) args["scriptName"], scriptArgs, registry.UserOfSession(session)) };
                default:
                    throw new RegistryException(RegistryException.Reason.BadRequest, "Nothing is served at braincloud/" + operation);
            }
        }

        // E-mail: the account named by the e-mail, made first when forceCreate and there is none.
        // Facebook: the account linked to the Facebook id, made the first time. An existing account
        // other than the client's saved profile is refused (ProfileMismatch).
        JsonNode Authenticate(string type, string externalId, string token, bool forceCreate, string savedProfileId)
        {
            User user;
            bool created = false;
            if (type == "Facebook")
                user = registry.FacebookLogIn(externalId, out created);
            else
            {
                try
                {
                    user = registry.LogIn(externalId, token);
                }
                catch (RegistryException e) when (e.Why == RegistryException.Reason.NotFound && forceCreate)
                {
                    user = registry.SignUp(externalId, token, externalId, null);
                    created = true;
                }
            }
            if (!created && savedProfileId != null && savedProfileId != user.Id)
                throw new Refusal(ProfileMismatch, "The saved profile is not " + user.Id);
            return new JsonObject
            {
                ["profileId"] = user.Id, ["sessionId"] = registry.NewSession(user), ["newUser"] = created ? "true" : "false", ["playerName"] = user.DisplayName
            };
        }

        JsonNode RunScript(string name, JsonNode args, User user)
        {
            switch (name)
            {
                case "CreateOnlineGame":
                    int players;
                    int.TryParse((string) args["numPlayers"], out players);
                    return new JsonObject { ["gameCode"] = registry.CreateGame(user, (string) args["config"], players).Code };
                case "AcceptInvite":
                    try
                    {
                        return registry.AcceptInvite(user, (string) args["gameCode"]).Code;
                    }
                    catch (RegistryException e) when (e.Why == RegistryException.Reason.BadCode || e.Why == RegistryException.Reason.AlreadyIn || e.Why == RegistryException.Reason.Full)
                    {
                        return (e.Why == RegistryException.Reason.BadCode ? "Game not found" : e.Why == RegistryException.Reason.Full ? "Game is full" : "Already accepted invite") + ": " + e.Message;
                    }
                case "GetMyOnlineGames":
                    var games = new JsonArray(registry.GamesOf(user).Select(GameJson).ToArray());
                    return new JsonObject { ["data"] = new JsonObject { ["entityList"] = games } };
                default:
                    throw new RegistryException(RegistryException.Reason.BadRequest, "No script is named " + name);
            }
        }

        // A game entity: its data (name, code, status, the players by seat, {} for a free seat) and
        // its last change in milliseconds since 1970.
        static JsonNode GameJson(Game game)
        {
            var data = new JsonObject { ["gameCode"] = game.Code };
            if (game.Name != null) data["name"] = game.Name;
            if (game.Status != null) data["status"] = game.Status;
            data["players"] = new JsonArray(game.Seats.Select(id => (JsonNode) (id == null ? new JsonObject() : new JsonObject { ["profileId"] = id })).ToArray());
            return new JsonObject { ["entityId"] = game.Id, ["data"] = data, ["updatedAt"] = new DateTimeOffset(game.UpdatedAt).ToUnixTimeMilliseconds() };
        }

        static int Reason(Exception e)
        {
            if (e is Refusal)
                return ((Refusal) e).Code;
            var r = e as RegistryException;
            switch (r == null ? RegistryException.Reason.BadRequest : r.Why)
            {
                case RegistryException.Reason.NotFound: return MissingProfile;
                case RegistryException.Reason.NoSession: return NoSession;
                case RegistryException.Reason.BadLogin: return TokenMismatch;
                default: return Refused;
            }
        }
    }
}
