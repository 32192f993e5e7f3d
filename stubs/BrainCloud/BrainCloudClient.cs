// Stand-in for the brainCloud client SDK's BrainCloudClient: the one shared client (Instance) with
// the app's ids, the signed-in session and the services. Each service call is queued; Update() sends
// the next one as a JSON POST to BRAINCLOUD_SERVER_URL + operation (default
// http://127.0.0.1:1337/braincloud/) and, once its answer is in, calls back on Update's thread:
// success(answer JSON {"status": 200, "data": …}) or failure(status, reason_code, answer JSON).
// When nothing answers there, the failure has status 900 and reason code 90001.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace BrainCloud
{
    public delegate void SuccessCallback(string jsonResponse, object cbObject);
    public delegate void FailureCallback(int status, int reasonCode, string jsonError, object cbObject);

    public class BrainCloudClient
    {
        class Request
        {
            public string Operation;
            public JsonObject Data;
            public SuccessCallback Success;
            public FailureCallback Failure;
            public Action<JsonNode> Answered;
            public Task<string> Answer;
        }

        const int NoNetworkStatus = 900, NoNetworkReason = 90001;

        static readonly HttpClient http = new HttpClient();

        public static BrainCloudClient Instance { get; } = new BrainCloudClient();

        readonly Queue<Request> queue = new Queue<Request>();
        Request sent;
        string appId, appVersion;
        internal string SessionId;

        BrainCloudClient()
        {
            AuthenticationService = new BrainCloudAuthentication(this);
            PlayerStateService = new BrainCloudPlayerState(this);
            ScriptService = new BrainCloudScript(this);
        }

        public BrainCloudAuthentication AuthenticationService { get; private set; }
        public BrainCloudPlayerState PlayerStateService { get; private set; }
        public BrainCloudScript ScriptService { get; private set; }

        static string ServerUrl
        {
            get { return (Environment.GetEnvironmentVariable("BRAINCLOUD_SERVER_URL") ?? "http://127.0.0.1:1337/braincloud/").TrimEnd('/') + "/"; }
        }

        // The app this client talks for (the secret signs nothing here); a fresh start with no session.
        public void Initialize(string secretKey, string appId, string appVersion)
        {
            this.appId = appId;
            this.appVersion = appVersion;
            ResetCommunication();
        }

        public bool Authenticated
        {
            get { return SessionId != null; }
        }

        // Drops the session and every request not yet answered.
        public void ResetCommunication()
        {
            queue.Clear();
            sent = null;
            SessionId = null;
        }

        public void Update()
        {
            if (sent != null && sent.Answer.IsCompleted)
            {
                Request done = sent;
                sent = null;
                Finish(done);
            }
            if (sent == null && queue.Count > 0)
            {
                sent = queue.Dequeue();
                sent.Answer = Send(sent);
            }
        }

        internal void Queue(string operation, JsonObject data, SuccessCallback success, FailureCallback failure, Action<JsonNode> answered = null)
        {
            queue.Enqueue(new Request { Operation = operation, Data = data, Success = success, Failure = failure, Answered = answered });
        }

        async Task<string> Send(Request r)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, ServerUrl + r.Operation)
            {
                Content = new StringContent(r.Data.ToJsonString(), Encoding.UTF8, "application/json")
            };
            message.Headers.Add("App-Id", appId ?? "");
            message.Headers.Add("App-Version", appVersion ?? "");
            if (SessionId != null)
                message.Headers.Add("Session-Id", SessionId);
            try
            {
                return await (await http.SendAsync(message)).Content.ReadAsStringAsync();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                return new JsonObject { ["status"] = NoNetworkStatus, ["reason_code"] = NoNetworkReason, ["status_message"] = e.Message }.ToJsonString();
            }
        }

        void Finish(Request r)
        {
            string json = r.Answer.Result;
            JsonNode answer = JsonNode.Parse(json);
            int status = (int) answer["status"];
            if (status == 200)
            {
                if (r.Answered != null)
                    r.Answered(answer["data"]);
                if (r.Success != null)
                    r.Success(json, null);
            }
            else if (r.Failure != null)
            {
                r.Failure(status, (int) answer["reason_code"], json, null);
            }
        }
    }
}
