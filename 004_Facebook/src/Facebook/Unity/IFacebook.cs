/*
 * Declares Facebook callback delegates, whose result type must implement IResult, plus HTTP-method
 * and Open Graph action enums.
 */
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN,
    }
}
