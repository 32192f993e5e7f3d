/*
 * Defines the result contracts handed to Facebook callbacks. Every interface extends IResult,
 * which carries the error text, the parsed dictionary, the raw response and a cancellation flag.
 * Each extension adds the values one kind of call returns, such as an access token on login, a
 * post id on share, or a list and texture on graph calls. IInternalResult is internal and adds a
 * callback id.
 */
namespace Facebook.Unity
{
    using System.Collections.Generic;
    using UnityEngine;

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }
    public interface IAppLinkResult : IResult
    {
        string Url { get; }

        string TargetUrl { get; }

        string Ref { get; }

        IDictionary<string, object> Extras { get; }
    }
    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }

        IEnumerable<string> To { get; }
    }
    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }

        Texture2D Texture { get; }
    }
    public interface IGroupCreateResult : IResult
    {
        string GroupId { get; }
    }
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }
    public interface IShareResult : IResult
    {
        string PostId { get; }
    }
}
