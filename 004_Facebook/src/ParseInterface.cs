/*
 * Wraps the Parse SDK for account and online-game operations. Each public method except GetParseID
 * starts an asynchronous Parse call: login, sign-up, logout, password reset or a cloud function.
 * The outcome is reported by invoking a supplied delegate from the task continuation rather than
 * by a return value. Callers such as MyGamesList record these outcomes and act on them later in
 * Update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;

public class ParseInterface : MonoBehaviour
{
    public delegate void SignInSuccess();
    public delegate void SignInFailureAskCreate();
    public delegate void CreateFailure();
    public delegate void SuccessGameCode(string code);
    public delegate void NewGameFailure();
    public delegate void JoinGameFailureNoGame();
    public delegate void JoinGameFailureFull();
    public delegate void GetGamesSuccess(List<OnlineGameInfo> games);
    public delegate void GetGamesFailure();
    public delegate void AcceptInviteSuccess();
    public delegate void AcceptInviteFailure();

    /// <summary>
    /// A faulted task has its Parse error codes logged; other exception types and cancellations log
    /// nothing. Every failure, whatever its code, goes to cb_failureAskCreate.
    /// </summary>
    public void SignIn(string email, string password, SignInSuccess cb_success, SignInFailureAskCreate cb_failureAskCreate)
    {
        ParseUser.LogInAsync(email, password).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled) 
            {
                foreach (var e in t.IsFaulted ? t.Exception.InnerExceptions.OfType<ParseException>() : Enumerable.Empty<ParseException>())
                {
                    Debug.Log("ERROR: " + e.Code);
                }
                cb_failureAskCreate();
            }
            else
            {
                cb_success();
                // Login was successful.
            }
        });
        
    }

    /// <summary>
    /// Unpacks the SDK access token into its user id and token string.
    /// </summary>
    public void SignInWithFacebook(Facebook.Unity.AccessToken accessToken, string name, SignInSuccess cb_success, SignInFailureAskCreate cb_failureAskCreate) 
    {
        SignInWithFacebook(accessToken.UserId, accessToken.TokenString, name, cb_success, cb_failureAskCreate);
    }

    /// <summary>
    /// DateTime.Now is passed as the token expiration. After a successful login, a user without a
    /// displayName gets the supplied name added and saved. In that case cb_success fires once the
    /// save task finishes, whether or not the save succeeded. Users who already have a displayName
    /// keep it.
    /// </summary>
    public void SignInWithFacebook(string facebookId, string accessToken, string name, SignInSuccess cb_success, SignInFailureAskCreate cb_failureAskCreate)
    {
        ParseFacebookUtils.LogInAsync(facebookId, accessToken, DateTime.Now).ContinueWith(task =>
        {
            
            if (task.IsFaulted || task.IsCanceled) 
            {
                Debug.Log("sign in with facebook failed");
                cb_failureAskCreate();
                // the login failed.
            }
            else 
            {
                Debug.Log("sign in with facebook succeeded");
                // login was successful.
                if (!ParseUser.CurrentUser.ContainsKey("displayName"))
                {
                    ParseUser.CurrentUser.Add("displayName", name);
                    ParseUser.CurrentUser.SaveAsync().ContinueWith(task2 =>
                    {
                        cb_success();
                    });
                }
                else
                {
                    cb_success();
                }
                
            }
        });
    }

    // new player creation
    public void CreateAccount(string email, string displayName, string password, SignInSuccess cb_success, CreateFailure cb_createFailureAccountExists, CreateFailure cb_createFailureBadEmail)
    {
        // The email is used as both username and email address, so SignIn takes the email as its
        // login name.
        var user = new ParseUser
        {
            Username = email,
            Password = password,
            Email = email
        };

        user.Add("displayName", displayName);

        user.SignUpAsync().ContinueWith(t => 
        {
            if (t.IsFaulted || t.IsCanceled) 
            {
                // An invalid e-mail goes to the bad-email callback; every other error counts as an
                // existing account. One callback fires per inner exception, of any type.
                foreach (Exception e in t.Exception.InnerExceptions)
                {
                    var code = (e as ParseException)?.Code;
                    Debug.Log("ERROR: " + code);
                    if (code == ParseException.ErrorCode.InvalidEmailAddress)
                    {
                        cb_createFailureBadEmail();
                    }
                    else
                    {
                        cb_createFailureAccountExists();
                    }
                }
            }
            else
            {
                cb_success();
            }
        });
    }

    /// <summary>
    /// Fire-and-forget: the logout task is not awaited or checked.
    /// </summary>
    public void SignOut()
    {
        ParseUser.LogOutAsync();
    }

    /// <summary>
    /// Fire-and-forget: the result of the reset request is never reported.
    /// </summary>
    public void ForgotPassword(string email)
    {
        ParseUser.RequestPasswordResetAsync(email);
    }

    /// <summary>
    /// Calls the CreateOnlineGame cloud function with the config string and player count. The first
    /// element of the returned list is the game's license plate, which is passed to success in
    /// upper case; for example, "ab12cd" becomes "AB12CD".
    /// </summary>
    public void CreateOnlineGame(string config, int players, SuccessGameCode success, NewGameFailure failure)
    {
        var functionParams = new Dictionary<string, object>()
        {
            {"config", config},
            {"players", players}
        };
        ParseCloud.CallFunctionAsync<List<object>>("CreateOnlineGame", functionParams).ContinueWith(t => {
            if (t.IsCanceled || t.IsFaulted)
            {
                failure();
            }
            else
            {
                var licensePlate = t.Result[0] as string;
                Debug.Log("License Plate" + licensePlate.ToUpper());
                success(licensePlate.ToUpper());
            }
        });
    }

    /// <summary>
    /// The plate is uppercased before sending. On failure only the first inner exception is
    /// inspected. A Parse error whose text contains "badCode" goes to failure, and every other
    /// error goes to full.
    /// </summary>
    public void AcceptInvite(string licensePlate, AcceptInviteSuccess success, AcceptInviteFailure failure, AcceptInviteFailure full)
    {
        var functionParams = new Dictionary<string, object>()
        {
            { "licensePlate", licensePlate.ToUpper() }
        };
        ParseCloud.CallFunctionAsync<string>("AcceptInvite", functionParams).ContinueWith(t => {

            if (t.IsCanceled || t.IsFaulted) 
            {
                ParseException e = t.Exception.InnerExceptions[0] as ParseException;
                if (e != null && e.ToString().Contains("badCode"))
                {
                    failure();
                }
                else
                {
                    full();
                }
            }
            else
            {
                success();
            }
        });

    }

    /// <summary>
    /// Returns the current Parse user's object id and logs it.
    /// </summary>
    public string GetParseID()
    {
        string myParseID = ParseUser.CurrentUser.ObjectId.ToString();
        Debug.Log("My Parse ID is " + myParseID);
        return myParseID;
    }


    /// <summary>
    /// Summary of one online game for the list: display name, status text, license plate, whether
    /// the current user is to move, and the last update time used for sorting.
    /// </summary>
    public class OnlineGameInfo
    {
        public string name;
        public string data;
        public string licensePlate;
        public bool myTurn;
        public DateTime lastTime;
    }

    /// <summary>
    /// Calls the GetMyOnlineGames cloud function with no parameters and converts each returned
    /// ParseObject into an OnlineGameInfo. Missing name and status fields fall back to
    /// "&lt;unnamed&gt;" and "&lt;status&gt;".
    /// </summary>
    public void GetMyOnlineGames(GetGamesSuccess success, GetGamesFailure failure)
    {
        var functionParams = new Dictionary<string, object>()
        {
        };
        ParseCloud.CallFunctionAsync<List<object>>("GetMyOnlineGames", functionParams).ContinueWith(t => {

            if (t.IsCanceled || t.IsFaulted) 
            {
                failure();
            }
            else
            {
                List<OnlineGameInfo> infos = new List<OnlineGameInfo>();
                foreach (ParseObject result in t.Result)
                {
                    OnlineGameInfo game = new OnlineGameInfo();

                    game.licensePlate = result.Get<string>("licensePlate");

                    if (result.ContainsKey("name"))
                    {
                        game.name = result.Get<string>("name");
                    }
                    else
                    {
                        game.name = "<unnamed>";
                    }

                    int turnNumber = -1;
                    // A status such as "3~12-4-7-1" splits into turn number 3 and data "12-4-7-1".
                    // Without a '~', the whole status becomes the data and the turn number stays
                    // -1.
                    if (result.ContainsKey("status"))
                    {
                        string status = result.Get<string>("status");
                        string[] parts = status.Split(new char[] { '~' });
                        if (parts.Length > 1)
                        {
                            turnNumber =  int.Parse(parts[0]);
                            game.data = parts[1];
                        }
                        else
                        {
                            game.data = parts[0];
                        }
                    }
                    else
                    {
                        game.data = "<status>";
                    }

                    game.lastTime = result.UpdatedAt.Value;

                    // determine if it's my turn
                    int myPlayerNumber = -1;
                    // Scans the slots player0 to player5 for the current user; if several slots
                    // match, the highest one wins. When the user is in no slot and the status has
                    // no turn number, both values stay -1 and myTurn comes out true.
                    for (int i = 0; i < 6; i++)
                    {
                        if (result.ContainsKey("player" + i) 
                            && result["player"+i] != null 
                            && result.Get<ParseUser>("player"+i).ObjectId == ParseUser.CurrentUser.ObjectId)
                        {
                            myPlayerNumber = i;
                        }
                        
                    }
                    game.myTurn = (myPlayerNumber == turnNumber);
                    infos.Add(game);
                }

                // Puts games where it is the player's turn before the rest. Within each group, the
                // most recently updated game comes first.
                infos.Sort((a,b) => 
                {
                    if (a.myTurn == b.myTurn)
                    {
                        return b.lastTime.CompareTo(a.lastTime);
                    }
                    else
                    {
                        return b.myTurn.CompareTo(a.myTurn);
                    }
                });

                success(infos);
            }
        });
    }

}
