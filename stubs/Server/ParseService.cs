// Stand-in for the Parse back end: answers the Parse client stand-in (stubs/Parse/ParseTransport.cs)
// over HTTP on 127.0.0.1. Each call is a POST of JSON arguments to a path; the answer is
// {"result": …} or {"code": "<ParseException.ErrorCode name>", "error": "…"}; but "version" answers the
// bare online version number, as HardCoreVersionChecker reads it. The signed-in user
// comes from the Session-Token header. Objects carry "className" (users "_User"), "objectId" and
// "updatedAt"; a game's seats player0..5 are _User pointers.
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
    /// <summary>
    /// Each call is routed by its trimmed URL path to the registry, and any registry or JSON error
    /// becomes a 400 reply whose error text is the lower-camel reason name plus the message.
    /// </summary>
    public class ParseService : JsonService
    {
        readonly Registry registry;
        readonly int onlineVersion;

        public ParseService(Registry registry, Settings settings)
        {
            this.registry = registry;
            onlineVersion = settings.OnlineVersion;
            Listen("http://127.0.0.1:" + settings.Port + "/");
        }

        protected override void Answer(HttpListenerContext context)
        {
            JsonNode answer;
            try
            {
                string body = Body(context);
                JsonElement args = JsonDocument.Parse(body.Length == 0 ? "{}" : body).RootElement;
                string path = context.Request.Url.AbsolutePath.Trim('/');
                // The session token is read from a header named Session-Token, where the public
                // Parse REST API uses X-Parse-Session-Token.
                JsonNode result = Call(path, args, context.Request.Headers["Session-Token"]);
                answer = path == "version" ? result : new JsonObject { ["result"] = result };
            }
            catch (Exception e) when (e is RegistryException || e is JsonException)
            {
                var why = e is RegistryException ? ((RegistryException) e).Why : RegistryException.Reason.BadRequest;
                string name = why.ToString();
                answer = new JsonObject { ["code"] = Code(why), ["error"] = char.ToLowerInvariant(name[0]) + name.Substring(1) + ": " + e.Message };
                context.Response.StatusCode = 400;
            }
            Reply(context, answer);
        }

        JsonNode Call(string path, JsonElement args, string token)
        {
            User user;
            switch (path)
            {
                case "signup":
                    user = registry.SignUp(Str(args, "username"), Str(args, "password"), Str(args, "email"), Str(args, "displayName"));
                    return UserJson(user, registry.NewSession(user));
                case "login":
                    user = registry.LogIn(Str(args, "username"), Str(args, "password"));
                    return UserJson(user, registry.NewSession(user));
                case "facebookLogin":
                    bool created;
                    user = registry.FacebookLogIn(Str(args, "facebookId"), out created);
                    return UserJson(user, registry.NewSession(user));
                case "logout":
                    registry.EndSession(token);
                    return new JsonObject();
                case "requestPasswordReset":
                    registry.RequestPasswordReset(Str(args, "email"));
                    return new JsonObject();
                case "classes/_User":
                    user = registry.UserOfSession(token);
                    if (Str(args, "objectId") != user.Id)
                        throw new RegistryException(RegistryException.Reason.NoSession, "The session's user is not " + Str(args, "objectId"));
                    // Answers with the whole updated user, less the session token, where Parse
                    // answers an object update with only its updatedAt field.
                    return UserJson(registry.UpdateUser(user, Str(args, "username"), Str(args, "email"), Str(args, "displayName"), Str(args, "password")), null);
                case "functions/CreateOnlineGame":
                    Game game = registry.CreateGame(registry.UserOfSession(token), Str(args, "config"), Int(args, "players"));
                    return new JsonArray(game.Code);
                case "functions/AcceptInvite":
                    return registry.AcceptInvite(registry.UserOfSession(token), Str(args, "licensePlate")).Code;
                case "functions/GetMyOnlineGames":
                    return new JsonArray(registry.GamesOf(registry.UserOfSession(token)).Select(GameJson).ToArray());
                case "version":
                    return onlineVersion;
                default:
                    throw new RegistryException(RegistryException.Reason.BadRequest, "Nothing is served at " + path);
            }
        }

        static string Code(RegistryException.Reason why)
        {
            switch (why)
            {
                case RegistryException.Reason.InvalidEmail: return "InvalidEmailAddress";
                case RegistryException.Reason.UsernameTaken: return "UsernameTaken";
                case RegistryException.Reason.BadLogin:
                case RegistryException.Reason.NotFound:
                case RegistryException.Reason.BadCode: return "ObjectNotFound";
                default: return "OtherCause";
            }
        }

        static JsonObject UserJson(User user, string sessionToken)
        {
            JsonObject o = Pointer(user.Id);
            o["updatedAt"] = user.UpdatedAt;
            if (user.Username != null) o["username"] = user.Username;
            if (user.Email != null) o["email"] = user.Email;
            if (user.DisplayName != null) o["displayName"] = user.DisplayName;
            if (sessionToken != null) o["sessionToken"] = sessionToken;
            return o;
        }

        static JsonObject Pointer(string userId)
        {
            return new JsonObject { ["className"] = "_User", ["objectId"] = userId };
        }

        static JsonNode GameJson(Game game)
        {
            var o = new JsonObject
            {
                ["className"] = "OnlineGame", ["objectId"] = game.Id, ["licensePlate"] = game.Code, ["updatedAt"] = game.UpdatedAt
            };
            if (game.Name != null) o["name"] = game.Name;
            if (game.Status != null) o["status"] = game.Status;
            for (int i = 0; i < game.Seats.Length; i++)
                if (game.Seats[i] != null)
                    o["player" + i] = Pointer(game.Seats[i]);
            return o;
        }

        static string Str(JsonElement args, string name)
        {
            JsonElement value;
            return args.ValueKind == JsonValueKind.Object && args.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        static int Int(JsonElement args, string name)
        {
            JsonElement value;
            int i;
            return args.ValueKind == JsonValueKind.Object && args.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out i) ? i : 0;
        }
    }
}
