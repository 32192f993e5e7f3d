namespace GaldaTec.CloudDB
{
    //==============================================================
    //This class handles Brain Cloud profile info.
    public interface IBrainCloudClientHandler
    {
        string AnonymousId { get; set; }
        string ProfileId { get; set; }
    }
}
