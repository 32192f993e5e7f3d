using System;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// FlowMan's way to Facebook: starts the SDK, logs in with read permissions and logs out.
/// </summary>
public class FacebookBehaviour : MonoBehaviour
{
    void Awake()
    {
        if (!FB.IsInitialized)
            FB.Init();
    }

    /// <summary>
    /// Calls back (success, error, result); a cancelled log-in is a failure with the error "Cancelled".
    /// </summary>
    public void LogIn(Action<bool, string, ILoginResult> callback, string[] readPermissions)
    {
        FB.LogInWithReadPermissions(readPermissions, result =>
        {
            if (result.Cancelled)
                callback(false, "Cancelled", result);
            else if (!string.IsNullOrEmpty(result.Error))
                callback(false, result.Error, result);
            else
                callback(true, null, result);
        });
    }

    public void SignOut()
    {
        FB.LogOut();
    }
}
