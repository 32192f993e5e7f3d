// Stand-in for the Facebook SDK interfaces that 004_Facebook/src/Facebook/Unity builds on; nothing calls their members.
namespace Facebook.Unity
{
    public interface IFacebook { }

    public interface IFacebookCallbackHandler { }

    public interface IAppInviteResult : IResult { }
}
