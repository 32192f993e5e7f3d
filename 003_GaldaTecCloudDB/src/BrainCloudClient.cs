/*
 * Implements the cloud client interface on top of the brainCloud SDK. The constructor initializes
 * the shared SDK singleton, makes sure an anonymous id exists and hands the stored profile and
 * anonymous ids to the authentication service. Account creation and sign-in call the
 * authentication service and copy the resulting profile id into the handler, which is where the
 * ids are kept; sign-out clears that copy. Game operations go through RunScript, which runs a
 * named cloud script and tags each success with whether the signed-in user changed during the
 * call. Responses are parsed with SimpleJSON, and reason codes from failures are mapped onto each
 * operation's failure enum.
 */
using System;
using System.Collections.Generic;
using GaldaTec.Core;
using Debug = HardCore.Debug;
using SimpleJSON;

namespace GaldaTec.CloudDB
{
	/// <summary>
	/// The caller's success and failure delegates are invoked from inside the SDK callbacks rather
	/// than by the methods themselves.
	/// </summary>
	public class BrainCloudClient : IClient
	{
        //==============================================================
        readonly BrainCloudAppInfo appInfo;
        /// <summary>
        /// Holds AnonymousId and ProfileId: Initialize reads both, and ProfileId is written after
        /// each successful authentication and cleared on sign-out or when a sign-in retry discards
        /// it.
        /// </summary>
        readonly IBrainCloudClientHandler handler;
        /// <summary>
        /// The SDK's shared Instance, so every BrainCloudClient wrapper drives the same underlying
        /// client and authentication state.
        /// </summary>
        readonly BrainCloud.BrainCloudClient client;
        /// <summary>
        /// The authentication, player-state and script services are taken from the client once in
        /// the constructor, after Initialize has been called on it.
        /// </summary>
        readonly BrainCloud.BrainCloudAuthentication authentification;
        readonly BrainCloud.BrainCloudPlayerState playerService;
        readonly BrainCloud.BrainCloudScript scriptService;

        //==============================================================
        public BrainCloudClient(BrainCloudAppInfo appInfo, IBrainCloudClientHandler handler)
        {
            this.appInfo = appInfo;
            this.handler = handler;

            // Create instance
            client = BrainCloud.BrainCloudClient.Instance;
            // Runs first so that the services read below come from an initialized client.
            client.Initialize(appInfo.SecretKey, appInfo.GameId, appInfo.GameVersion);

            authentification = client.AuthenticationService;
            playerService = client.PlayerStateService;
            scriptService = client.ScriptService;

            // Create anonymous Id
            if(string.IsNullOrEmpty (this.handler.AnonymousId))
            {
                // Generated only when the handler has none and written back through the handler,
                // so the kept value is reused instead of a new one being generated each time.
                this.handler.AnonymousId = authentification.GenerateAnonymousId();
            }

            // Initialize
            Initialize();
        }

        #region IClient implementation

        //==============================================================
        public IAppInfo AppInfo 
        { 
            get { return appInfo; }
        }

        //==============================================================
        public IUser User
        {
            // Builds a new BrainCloudUser on each read and is null until the client is
            // authenticated with a non-empty profile id; RunScript and CreateGameDetails rely on
            // this null when nobody is signed in.
            get { return client.Authenticated && !string.IsNullOrEmpty (authentification.ProfileId) 
                    ? new BrainCloudUser (authentification.ProfileId) : null; }
        }

        //==============================================================
        public void Update()
        {
            // Calls Update on the SDK singleton, which is the same object held in the client
            // field.
            BrainCloud.BrainCloudClient.Instance.Update ();
        }

        //==============================================================
        public void CreateAccount(string email, string displayName, string password, 
            CreateSuccessDelegate success, CreateFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - CreateAccount -> {1}.", GetType().Name, email));
            // The third argument, true here and false in SignIn, is the only difference between
            // the two e-mail and password calls.
            authentification.AuthenticateEmailPassword (email, password, true, 
                (json, cbObject)=>
                {
                    Debug.Log(Channel.Login, string.Format("{0} - CreateAccount success: <{1}>.", 
                        GetType().Name, json));
                    // Copied into the handler so the next Initialize passes this profile id to the
                    // authentication service.
                    handler.ProfileId = authentification.ProfileId;

                    // Write display name
                    playerService.UpdatePlayerName(displayName);

                    // Success is reported right after the name update is sent, without waiting for
                    // its result, so a failed name write never reaches the caller.
                    success();
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    LogCloudError("CreateAccount", status, reasonCode, jsonError);
                    // Reason code 40307 is the only one mapped to AccountExists; every other code
                    // becomes Unknown, so this client never reports BadEmail.
                    failure(reasonCode == 40307 ? CreateFailureReason.AccountExists : CreateFailureReason.Unknown);
                });
        }

        //==============================================================
        public void SignIn(string email, string password, SignInSuccessDelegate success, SignInFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - SignIn -> {1}.", GetType().Name, email));
            authentification.AuthenticateEmailPassword (email, password, false, 
                (json, cbObject)=>
                {
                    Debug.Log(Channel.Login, string.Format("{0} - SignIn success: <{1}>.", 
                        GetType().Name, json));
                    handler.ProfileId = authentification.ProfileId;
                    success();
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    switch(reasonCode)
                    {
                        // For 40206 and 40207 the saved profile id is dropped, authentication is
                        // re-initialized with only the anonymous id, and the same sign-in is
                        // issued again with the original callbacks, so the caller sees only the
                        // outcome of the retry.
                        case 40206:
                        case 40207:
                            Debug.Log (Channel.Login, string.Format ("{0} - SignIn Profile Error {1} - Clearing Profile Id '{2}' and trying again.", 
                                GetType ().Name, reasonCode, authentification.ProfileId));
                            handler.ProfileId = null;
                            Initialize ();
                            SignIn (email, password, success, failure);
                            break;
                        // 40208 is reported as MissingProfile without being logged as a cloud
                        // error.
                        case  40208:
                            failure (SignInFailureReason.MissingProfile);
                            break;
                        default:
                            // Any other code is logged and reported as Unknown.
                            LogCloudError("SignIn", status, reasonCode, jsonError);
                            failure(SignInFailureReason.Unknown);
                            break;
                    }
                });
        }

        //==============================================================
        public void SignInWithFacebook(string facebookId, string accessToken, string displayName,
            SignInSuccessDelegate success, SignInFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - SignInWithFacebook -> {1}.",
                GetType().Name, facebookId));
            // Called with true, as CreateAccount does; the response's newUser field below shows
            // whether a profile was created.
            authentification.AuthenticateFacebook(facebookId, accessToken, true, 
                (json, cbObject)=>
                {
                    Debug.Log(Channel.Login, string.Format("{0} - SignInWithFacebook success: <{1}>.", 
                        GetType().Name, json));
                    handler.ProfileId = authentification.ProfileId;

                    var jsonObject = SimpleJSON.JSON.Parse (json);
                    // newUser is read as a string and compared with "true", so any other value
                    // takes the plain success path.
                    var newUser = (string)jsonObject ["data"] ["newUser"];
                    var displayNameHack = newUser == "true";
                    if (displayNameHack) 
                    {
                        // The display name is written only for a new profile, and the caller's
                        // success runs once that update completes, whether it succeeded or failed.
                        playerService.UpdatePlayerName (displayName, 
                            (pnJson, pnCbObject) => success (), 
                            (pnStatus, pnReasonCode, pnJsonError, pnCbObject) => success ());
                    } 
                    else 
                    {
                        success ();
                    }
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    switch(reasonCode)
                    {
                    // Same recovery as SignIn: clear the profile id, re-initialize, and retry the
                    // Facebook sign-in with the same arguments and callbacks.
                    case 40206:
                    case 40207:
                        Debug.Log (Channel.Login, string.Format ("{0} - SignIn Profile Error {1} - Clearing Profile Id '{2}' and trying again.", 
                            GetType ().Name, reasonCode, authentification.ProfileId));
                        handler.ProfileId = null;
                        Initialize ();
                        SignInWithFacebook (facebookId, accessToken, displayName, success, failure);
                        break;
                    default:
                        LogCloudError("SignInWithFacebook", status, reasonCode, jsonError);
                        failure(reasonCode == 40206 ? SignInFailureReason.MissingProfile : SignInFailureReason.Unknown);
                        break;
                    }
                });
        }

        //==============================================================
        public void SignOut()
        {
            Debug.Log(Channel.Login, string.Format("{0} - SignOut '{1}'.", GetType().Name, authentification.ProfileId));
            // Communication is reset, the SDK's saved profile id is cleared and the handler's copy
            // is set to null; the handler's AnonymousId is kept.
            client.ResetCommunication();
            authentification.ClearSavedProfileID ();
            handler.ProfileId = null;
        }

        //==============================================================
        public void ForgotPassword(string email)
        {
            Debug.Log(Channel.Login, string.Format("{0} - ForgotPassword '{1}'.", GetType().Name, email));
            // No callbacks are passed, so the caller learns nothing about the result.
            authentification.ResetEmailPassword (email);
        }

        //==============================================================
        public void CreateOnlineGame(string config, int players, 
            CreateGameSuccessDelegate success, CreateGameFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - CreateOnlineGame '{1}'.", GetType().Name, config));
            // The script input is a JSON object whose values SimpleJSON stores as strings, so
            // players = 4 is sent as {"config": "...", "numPlayers": "4"}.
            var data = new JSONClass ();
            data ["config"] = config;
            data ["numPlayers"] = players.ToString ();

            RunScript ("CreateOnlineGame", data.ToString (), 
                (userStatus, json, cbObject) =>
                {
                    Debug.Log(Channel.Login, string.Format("{0} - CreateOnlineGame success: <{1}>.", 
                        GetType().Name, json));
                    GameCode code = null;
                    try
                    {
                        // Any exception raised while parsing is caught below, logged with the raw
                        // JSON and reported as Unknown.
                        var root = SimpleJSON.JSONNode.Parse(json);
                        var response = root ["data"]["response"];

                        // The new game's code is read from data.response.gameCode.
                        code = new GameCode(response["gameCode"]);
                        success(userStatus, code);
                    }
                    catch(Exception e)
                    {
                        Debug.Error(string.Format("Failed to parse games array from json:\n{0}\n{1}", json, e));
                        failure(CreateGameFailureReason.Unknown);
                    }
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    LogCloudError("CreateOnlineGame", status, reasonCode, jsonError);
                    switch(reasonCode)
                    {
                        // Reason codes 40303, 40306 and 40356 map to SessionExpired here and in
                        // AcceptInvite and GetMyOnlineGames; every other code is Unknown.
                        case 40303:
                        case 40306:
                        case 40356:
                            failure(CreateGameFailureReason.SessionExpired);
                            break;
                        default:
                            failure(CreateGameFailureReason.Unknown);
                            break;
                    }
                });
        }

        //==============================================================
        public void AcceptInvite(GameCode code, AcceptInviteSuccessDelegate success, AcceptInviteFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - AcceptInvite '{1}'.", GetType().Name, code));
            var data = new JSONClass ();
            // The game code is sent in its string form under the key gameCode.
            data ["gameCode"] = code.ToString();

            RunScript ("AcceptInvite", data.ToString (), 
                (userStatus, json, cbObject) =>
            {
                Debug.Log(Channel.Login, string.Format("{0} - AcceptInvite success: <{1}>.", 
                    GetType().Name, json));
                try
                {
                    var root = SimpleJSON.JSONNode.Parse(json);
                    // The script reports refusals as text inside a successful response, so the
                    // outcome is decided by these substring checks in order; text that matches
                    // none of them counts as success.
                    var text = root["data"]["response"].Value;
                    if(text.Contains("Game not found"))
                    {
                        Debug.Log(Channel.Login, string.Format("{0} - Game not found!", GetType().Name));
                        // A missing game has no reason of its own and is reported as Unknown.
                        failure(AcceptInviteFailureReason.Unknown);
                    }
                    else if(text.Contains("Already accepted invite"))
                    {
                        Debug.Log(Channel.Login, string.Format("{0} - Already accepted invite!", GetType().Name));
                        failure(AcceptInviteFailureReason.AlreadyAccepted);
                    }
                    else if(text.Contains("Game is full"))
                    {
                        Debug.Log(Channel.Login, string.Format("{0} - Game is full!", GetType().Name));
                        failure(AcceptInviteFailureReason.Full);
                    }
                    else
                    {
                        success(userStatus);
                    }
                }
                catch(Exception e)
                {
                    Debug.Error(string.Format("Failed to parse response code from json:\n{0}\n{1}", json, e));
                    failure(AcceptInviteFailureReason.Unknown);
                }
            },
                (status, reasonCode, jsonError, cbObject) => 
                {
                    LogCloudError("AcceptInvite", status, reasonCode, jsonError);
                    switch(reasonCode)
                    {
                        case 40303:
                        case 40306:
                        case 40356:
                            failure(AcceptInviteFailureReason.SessionExpired);
                            break;
                        default:
                            failure(AcceptInviteFailureReason.Unknown);
                            break;
                    }
                });
        }

        //==============================================================
        public void GetMyOnlineGames(GetGamesSuccessDelegate success, GetGamesFailureDelegate failure)
        {
            Debug.Log(Channel.Login, string.Format("{0} - GetMyOnlineGames.", GetType().Name));

            // The script takes no input, so an empty string is passed as its data.
            RunScript ("GetMyOnlineGames", "", 
                (userStatus, json, cbObject) =>
                {
                    Debug.Log(Channel.Login, string.Format("{0} - GetMyOnlineGames success: <{1}>.", 
                        GetType().Name, json));
                    var games = new List<ClientGameDetails> ();
                    try
                    {
                        var root = SimpleJSON.JSONNode.Parse(json);
                        var response = root ["data"]["response"];
                        // An empty response yields an empty array, so the caller still gets
                        // success with an empty list; otherwise the games are read from
                        // response.data.entityList.
                        var jsonGames = response.Count > 0 ? response["data"]["entityList"] as JSONArray : new JSONArray();
                        foreach(JSONNode g in jsonGames)
                        {
                            // Entries that CreateGameDetails cannot parse come back as null and
                            // are skipped, so one bad entry does not fail the whole list.
                            var game = CreateGameDetails(g);
                            if(game != null)
                            {
                                games.Add (game);
                            }
                        }

                        // Unlike ParseClient, this passes the list on in server order without
                        // calling ClientGameDetails.Sort.
                        success(userStatus, games);
                    }
                    catch(Exception e)
                    {
                        Debug.Error(string.Format("Failed to parse games array from json:\n{0}\n{1}", json, e));
                        failure(GetGamesFailureReason.Unknown);
                    }
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    LogCloudError("GetMyOnlineGames", status, reasonCode, jsonError);
                    switch(reasonCode)
                    {
                        case 40303:
                        case 40306:
                        case 40356:
                            failure(GetGamesFailureReason.SessionExpired);
                            break;
                        default:
                            failure(GetGamesFailureReason.Unknown);
                            break;
                    }
                });
        }

        #endregion

        #region Private methods

        //==============================================================
        void Initialize()
        {
            // Hands the handler's stored ids to the authentication service; after the sign-in
            // retries clear ProfileId, this starts again from the anonymous id alone.
            authentification.Initialize (handler.ProfileId, handler.AnonymousId);
        }

        //==============================================================
        ClientGameDetails CreateGameDetails(JSONNode gameNode)
        {
            // Builds one ClientGameDetails from a script entity node and returns null on any
            // exception, so GetMyOnlineGames can skip that entry.
            try
            {
                var data = gameNode ["data"];
                var name = (string)data ["name"];
                var code = new GameCode ((string)data ["gameCode"]);
                // updatedAt sits on the entity itself, not under data, and
                // BrainCloudTime.GetDateTime converts its number to a DateTime.
                var lastTime = BrainCloudTime.GetDateTime (gameNode["updatedAt"].AsLong);

                var statusData = "";
                int? playerIndex = null, myIndex = null;
                var status = data ["status"];
                if (status != null) 
                {
                    // Status text has the form index~data: "2~waiting" gives playerIndex 2 and
                    // statusData "waiting", plain "waiting" gives no index, and "1~a~b" keeps only
                    // "a". A non-numeric index makes int.Parse throw, so the entry is dropped.
                    var parts = status.Value.Split ('~');
                    if (parts.Length > 1) 
                    {
                        playerIndex = int.Parse (parts [0]);
                        statusData = parts [1];
                    }
                    else 
                    {
                        statusData = parts [0];
                    }
                }
                else 
                {
                    // A missing status is shown as the literal text "<status>".
                    statusData = "<status>";
                }

                // myIndex is the position of the signed-in user's profileId in data.players; it
                // stays null when nobody is signed in or the user is not listed.
                if (User != null) 
                {
                    var players = data ["players"].AsArray;
                    var i = 0;
                    foreach (JSONNode p in players) 
                    {
                        var pId = p ["profileId"];
                        if ((string)pId == User.Id) 
                        {
                            myIndex = i;
                            break;
                        }
                        i++;
                    }
                }

                // MyTurn is true when the user's position equals the index from the status; two
                // nulls also compare equal, so an entry with no index and no matching user counts
                // as the user's turn.
                return new ClientGameDetails(name, code, statusData, lastTime, myIndex == playerIndex);
            }
            catch(Exception e)
            {
                Debug.Error(string.Format("Failed to parse Game Details from node:\n{0}\n{1}", gameNode, e));
            }
            return null;
        }

        //==============================================================
        void RunScript(string scriptName, string jsonScriptData, RunScriptSuccessDelegate success, 
            RunScriptFailureDelegate failure)
        {
            // Captured before the call so a change of user while the script runs is reported as
            // LoggedOut.
            var preUser = User as User;
            // Script failures are passed on unchanged; only successes get the added UserStatus.
            scriptService.RunScript (scriptName, jsonScriptData, 
                (json, cbObject)=>
                {
                    // Compared with User's ==, which matches the same Id.
                    success(preUser == User as User ? UserStatus.LoggedIn : UserStatus.LoggedOut, json, cbObject);
                },
                (status, reasonCode, jsonError, cbObject) =>
                {
                    failure(status, reasonCode, jsonError, cbObject);
                }); 
        }

        //==============================================================
        #region Error logging

        //==============================================================
        void LogCloudError(string label, int status, int reasonCode, string jsonError)
        {
            // Logged as a warning carrying the class name, the operation label, the status, the
            // reason code and the error JSON.
            Debug.Warning (string.Format ("{0}.{1} Error: Status {2}, ReasonCode {3}, JsonError '{4}'!",
                GetType().Name, label, status, reasonCode, jsonError));
        }

        #endregion

        #endregion

        #region Delegates

        //==============================================================
        delegate void RunScriptFailureDelegate(int status, int reasonCode, string jsonError, object cbObject);
        /// <summary>
        /// The success form used by RunScript callers, in which the user-change check is already
        /// done before the caller sees the JSON.
        /// </summary>
        delegate void RunScriptSuccessDelegate(UserStatus userStatus, string jsonResponse, object cbObject);

        #endregion
	}
}
