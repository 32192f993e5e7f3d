// Stand-in for the Parse SDK's way to its server. Every network call of the other Parse stand-in
// files goes through Call: it posts args as JSON to PARSE_SERVER_URL + path (default
// http://127.0.0.1:1337/) and hands back the answer's "result", decoded; an answer with "error"
// and "code" (an ErrorCode name) becomes a ParseException. When nothing answers there, the call
// fails as the SDK does with no network: a ParseException with ErrorCode.ConnectionFailed.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    internal static class ParseTransport
    {
        static readonly HttpClient http = new HttpClient();

        internal static string ServerUrl
        {
            get { return (Environment.GetEnvironmentVariable("PARSE_SERVER_URL") ?? "http://127.0.0.1:1337/").TrimEnd('/') + "/"; }
        }

        internal static async Task<object> Call(string path, IDictionary<string, object> args)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl + path)
            {
                Content = new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json")
            };
            // The signed-in user's session goes with every call (read before the first await).
            if (ParseUser.CurrentUser != null && ParseUser.CurrentUser.SessionToken != null)
                request.Headers.Add("Session-Token", ParseUser.CurrentUser.SessionToken);
            string body;
            try
            {
                body = await (await http.SendAsync(request)).Content.ReadAsStringAsync();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, e.Message, e);
            }
            JsonElement answer = JsonDocument.Parse(body).RootElement;
            if (answer.TryGetProperty("error", out JsonElement error))
            {
                ParseException.ErrorCode code;
                if (!Enum.TryParse(answer.GetProperty("code").GetString(), out code))
                    code = ParseException.ErrorCode.OtherCause;
                throw new ParseException(code, error.GetString(), null);
            }
            return Decode(answer.GetProperty("result"));
        }

        // JSON to the values the callers read: an object with "className" is a ParseObject (a
        // ParseUser for "_User"), other objects dictionaries, arrays List<object>.
        static object Decode(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Object:
                    if (!value.TryGetProperty("className", out JsonElement className))
                    {
                        var dictionary = new Dictionary<string, object>();
                        foreach (JsonProperty p in value.EnumerateObject())
                            dictionary[p.Name] = Decode(p.Value);
                        return dictionary;
                    }
                    ParseObject o = className.GetString() == "_User" ? new ParseUser() : new ParseObject(className.GetString());
                    foreach (JsonProperty p in value.EnumerateObject())
                    {
                        if (p.Name == "objectId") o.ObjectId = p.Value.GetString();
                        else if (p.Name == "updatedAt") o.UpdatedAt = p.Value.GetDateTime();
                        else if (p.Name == "sessionToken") ((ParseUser) o).SessionToken = p.Value.GetString();
                        else if (p.Name != "className") o[p.Name] = Decode(p.Value);
                    }
                    return o;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement e in value.EnumerateArray())
                        list.Add(Decode(e));
                    return list;
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    long l;
                    return value.TryGetInt64(out l) ? (object) l : value.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
