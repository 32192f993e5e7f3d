/*
 * Declares the contract for a cloud database client: user sign-in states, the reasons a sign-in
 * can fail, callback delegates for sign-in outcomes, and an interface for account management,
 * authentication and online games. Interface methods return void and report outcomes through
 * paired success and failure callbacks.
 */
using Parse;

namespace GaldaTec.CloudDB {
    public enum UserStatus {
        LoggedIn,
        LoggedOut
    }

    public enum SignInFailureReason {
        Unknown,
        MissingProfile,
        AccountDeleted
    }
    public delegate void SignInSuccessDelegate();
    /// <summary>
    /// The failure callback receives a reason so callers can tell a missing profile or deleted
    /// account apart from other failures.
    /// </summary>
    public delegate void SignInFailureDelegate(SignInFailureReason reason);

    public interface IClient {
        IAppInfo AppInfo { get; }
        IUser User { get; }

        void Update();
        void CreateAccount(string email, string displayName, string password, CreateSuccessDelegate success, CreateFailureDelegate failure);
        void SignIn(string email, string password, SignInSuccessDelegate success, SignInFailureDelegate failure);
        void SignInWithFacebook(string facebookId, string accessToken, string name, SignInSuccessDelegate success, SignInFailureDelegate failure);
        void SignOut();
        void ForgotPassword(string email);

        void CreateOnlineGame(string config, int players, CreateGameSuccessDelegate success, CreateGameFailureDelegate failure);
        void AcceptInvite(GameCode code, AcceptInviteSuccessDelegate success, AcceptInviteFailureDelegate failure);
        void GetMyOnlineGames(GetGamesSuccessDelegate success, GetGamesFailureDelegate failure);
    }
}
