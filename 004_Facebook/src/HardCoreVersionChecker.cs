using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Asks the back end for the lowest online version it serves: a GET of VERSION_SERVER_URL + "version"
/// (default http://127.0.0.1:1337/) that answers a number. No answer, or no number, is a failure.
/// </summary>
public class HardCoreVersionChecker : MonoBehaviour
{
    public enum CheckStatus { None, InProgress, Success, Failed }

    static readonly HttpClient http = new HttpClient();

    Task<string> request;

    static string ServerUrl
    {
        get { return (Environment.GetEnvironmentVariable("VERSION_SERVER_URL") ?? "http://127.0.0.1:1337/").TrimEnd('/') + "/"; }
    }

    public void FindVersion()
    {
        request = http.GetStringAsync(ServerUrl + "version");
    }

    public CheckStatus Status
    {
        get
        {
            if (request == null)
                return CheckStatus.None;
            if (!request.IsCompleted)
                return CheckStatus.InProgress;
            return Version.HasValue ? CheckStatus.Success : CheckStatus.Failed;
        }
    }

    public int? Version
    {
        get
        {
            int version;
            if (request == null || !request.IsCompleted || request.IsFaulted || request.IsCanceled || !int.TryParse(request.Result.Trim(), out version))
                return null;
            return version;
        }
    }
}
