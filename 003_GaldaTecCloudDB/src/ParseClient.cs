/*
 * Implements the cloud client interface on the Parse SDK: accounts and sign-in go through
 * ParseUser, and game operations call named cloud functions. Each call returns a task whose
 * continuation checks IsFaulted or IsCanceled and turns the outcome into the caller's success or
 * failure delegate. No ids are stored here, because the current user comes from
 * ParseUser.CurrentUser, and each successful game operation reports UserStatus.LoggedIn.
 * maxPlayers bounds the player slots examined when working out whose turn each game is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaTec.Core;
using Debug = HardCore.Debug;

namespace GaldaTec.CloudDB
{
	public class ParseClient : IClient
	{
        //==============================================================
        readonly ParseAppInfo appInfo;
        /// <summary>
        /// The number of player slot keys GetMyOnlineGames checks for each game.
        /// </summary>
        readonly int maxPlayers;

        //==============================================================
        public ParseClient(ParseAppInfo appInfo, int maxPlayers)
        {
            this.appInfo = appInfo;
            this.maxPlayers = maxPlayers;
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
            // Wraps the current user's ObjectId in a new ParseUser each time, or gives null when
            // nobody is signed in.
            get { return Parse.ParseUser.CurrentUser != null ? new ParseUser (Parse.ParseUser.CurrentUser.ObjectId) : null; }
        }

        //==============================================================
        public void Update()
        {
            //Nothing to do
        }

        //==============================================================
        public void CreateAccount(string email, string displayName, string password, 
            CreateSuccessDelegate success, CreateFailureDelegate failure)
        {
            // The e-mail serves as both username and address, so a taken username means the e-mail
            // is already registered.
            var user = new Parse.ParseUser () 
            { 
                Username = email,
                Password = password,
                Email = email
            };

            // The display name is stored as a custom field on the user object.
            user ["displayName"] = displayName;
            user.SignUpAsync().ContinueWith((t) => 
                {
                    if (t.IsFaulted || t.IsCanceled) 
                    {
                        var reason = CreateFailureReason.Unknown;
                        // A cancelled task holds no exception, and exceptions of other types carry
                        // no Parse code.
                        foreach (var e in t.IsFaulted ? t.Exception.InnerExceptions.OfType<Parse.ParseException>() : Enumerable.Empty<Parse.ParseException>()) 
                        {
                            Debug.Log(Channel.Login, string.Format("{0}.CreateAccount Error: Code {1}, Exception '{2}'!", 
                                GetType().Name, e.Code, e.Message));
                            // When several Parse exceptions are present, the last one with a
                            // recognized code decides the reason.
                            if (e.Code == Parse.ParseException.ErrorCode.UsernameTaken) 
                            {
                                reason = CreateFailureReason.AccountExists;
                            }
                            else if (e.Code == Parse.ParseException.ErrorCode.InvalidEmailAddress) 
                            {
                                reason = CreateFailureReason.BadEmail;
                            }
                        }
                        // A taken username is reported as AccountExists, a malformed e-mail as
                        // BadEmail, and any other failure as Unknown.
                        failure (reason);
                    } 
                    else 
                    {
                        success();
                    }
                });
        }

        //==============================================================
        public void SignIn(string email, string password, SignInSuccessDelegate success, SignInFailureDelegate failure)
        {
            // The first argument is the username, which CreateAccount set to the e-mail.
            Parse.ParseUser.LogInAsync (email, password).ContinueWith ((t) => 
                {
                    if (t.IsFaulted || t.IsCanceled) 
                    {
                        var invalidLogin = false;
                        foreach (var e in t.IsFaulted ? t.Exception.InnerExceptions.OfType<Parse.ParseException>() : Enumerable.Empty<Parse.ParseException>()) 
                        {
                            Debug.Log(Channel.Login, "ERROR: " + e.Code);
                            // ObjectNotFound among the exceptions becomes MissingProfile; any
                            // other fault, and any cancellation, becomes Unknown.
                            if(e.Code == Parse.ParseException.ErrorCode.ObjectNotFound)
                            {
                                invalidLogin = true;
                            }
                        }
                        failure (invalidLogin ? SignInFailureReason.MissingProfile : SignInFailureReason.Unknown);
                    } 
                    else
                    {
                        success ();
                    }
                });
        }

        //==============================================================
        public void SignInWithFacebook(string facebookId, string accessToken, string displayName,
            SignInSuccessDelegate success, SignInFailureDelegate failure)
        {
            Parse.ParseFacebookUtils.LogInAsync (facebookId, accessToken, 
                    DateTime.Now).ContinueWith (task =>
                    {
                        if (task.IsFaulted || task.IsCanceled) 
                        {
                            Debug.Log(Channel.Login, "Sign in with facebook failed!");
                            // Any Facebook sign-in failure is reported as MissingProfile, without
                            // looking at the exception.
                            failure (SignInFailureReason.MissingProfile);
                        } 
                        else 
                        {
                            Debug.Log(Channel.Login, "Sign in with facebook succeeded.");
                            // The display name is written only when the user has none, so an
                            // existing name is kept, and success runs after the save whatever its
                            // outcome.
                            if (!Parse.ParseUser.CurrentUser.ContainsKey ("displayName")) 
                            {
                                Parse.ParseUser.CurrentUser ["displayName"] = displayName;
                                Parse.ParseUser.CurrentUser.SaveAsync ().ContinueWith (task2 => 
                                    {
                                        success ();
                                    });
                            }
                            else 
                            {
                                success ();
                            }
                        }
                    });
        }

        //==============================================================
        public void SignOut()
        {
            // The logout task is not awaited, and the caller gets no result.
            Parse.ParseUser.LogOutAsync ();
        }

        //==============================================================
        public void ForgotPassword(string email)
        {
            // The reset request is not awaited, and the caller gets no result.
            Parse.ParseUser.RequestPasswordResetAsync (email);
        }

        //==============================================================
        public void CreateOnlineGame(string config, int players, 
            CreateGameSuccessDelegate success, CreateGameFailureDelegate failure)
        {
            IDictionary<string, object> data = new Dictionary<string, object>();
            data.Add ("config", config);
            // The player count is sent as a number under "players", not as the string "numPlayers"
            // used by BrainCloudClient.
            data.Add ("players", players);

            Parse.ParseCloud.CallFunctionAsync<List<object>> ("CreateOnlineGame", data).ContinueWith ((t) =>
            {
                if (t.IsCanceled || t.IsFaulted) 
                {
                    failure(CreateGameFailureReason.Unknown);
                }
                else 
                {
                    // The first element of the returned list is taken as the new game's code.
                    object rawCode = t.Result[0];
                    GameCode code = new GameCode(rawCode as string);
                    Debug.Log(Channel.Login, "GameCode: " + (string)code); 
                    success(UserStatus.LoggedIn, code);
                }
            });        
        }

        //==============================================================
        public void AcceptInvite(GameCode code, AcceptInviteSuccessDelegate success, AcceptInviteFailureDelegate failure)
        {
            IDictionary<string, object> data = new Dictionary<string, object>();
            // The game code is sent in its string form under the key "licensePlate".
            data.Add("licensePlate", (string)code);

            Parse.ParseCloud.CallFunctionAsync<string>("AcceptInvite", data).ContinueWith (t =>
            {
                if(t.IsCanceled || t.IsFaulted)
                {
                    // Only the first inner exception is checked: text containing "badCode" maps to
                    // Unknown, and anything else maps to Full.
                    Parse.ParseException pE = t.Exception.InnerExceptions[0] as Parse.ParseException;
                    if(pE != null && pE.ToString().Contains("badCode"))
                    {
                        failure(AcceptInviteFailureReason.Unknown);
                    }
                    else
                    {
                        failure(AcceptInviteFailureReason.Full);
                    }
                }
                else
                {
                    success(UserStatus.LoggedIn);
                }
            });
        }

        //==============================================================
        public void GetMyOnlineGames(GetGamesSuccessDelegate success, GetGamesFailureDelegate failure)
        {
            // The cloud function takes no parameters, so an empty dictionary is sent.
            IDictionary<string, object> data = new Dictionary<string, object>();

            Parse.ParseCloud.CallFunctionAsync<List<object>> ("GetMyOnlineGames", data).ContinueWith ((t) => 
            {
                if (t.IsCanceled || t.IsFaulted) 
                {
                    failure(GetGamesFailureReason.Unknown);
                }
                else 
                {
                    var games = new List<ClientGameDetails> ();
                    // Each result element is cast to a ParseObject holding one game.
                    foreach (Parse.ParseObject p in t.Result) 
                    {
                        // A game without a name is shown as "<unnamed>".
                        var name = p.ContainsKey ("name") ? p.Get<string>("name") : "<unnamed>";
                        var code = new GameCode(p.Get<string>("licensePlate"));
                        var serverUpdated = p.UpdatedAt.Value;

                        var statusData = "";
                        int? playerIndex = null, myIndex = null;
                        // Same index~data status parsing as BrainCloudClient: "2~waiting" gives
                        // index 2 and data "waiting", and a missing status gives "<status>".
                        if (p.ContainsKey ("status")) 
                        {
                            var status = p.Get<string> ("status");
                            var parts = status.Split ('~');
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
                            statusData = "<status>";
                        }

                        // Checks player slots 0 to maxPlayers-1 by their keys; the loop does not
                        // stop at a match, so the last slot holding the current user sets myIndex.
                        for (var i = 0; i < maxPlayers; i++)
                        {
                            var key = ParseAppDetails.GetPlayerKey(i);
                            if (p.ContainsKey(key) && p[key] != null) 
                            {
                                if (p.Get<Parse.ParseUser>(key).ObjectId == Parse.ParseUser.CurrentUser.ObjectId)
                                    myIndex = i;
                            }
                        }

                        var gameDetails = 
                            new ClientGameDetails(name, code, statusData, serverUpdated, myIndex == playerIndex);
                        games.Add (gameDetails);
                    }

                    // Sorted so the user's turns come first and the newest come first within each
                    // group before the list is handed to the caller.
                    ClientGameDetails.Sort (games);
                    success (UserStatus.LoggedIn, games);
                }
            });
        }


        #endregion
	}
}
