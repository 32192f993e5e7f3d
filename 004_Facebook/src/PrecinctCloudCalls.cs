using UnityEngine;
using GaldaTec;
using GaldaTec.OnlineClientInterface;


/// <summary>
/// Every call is empty and never invokes its callback, so friend and invite data never arrive.
/// </summary>
public class PrecinctCloudCalls : CloudCalls
{
    //====
    //CLOUD CALLS
    
    //friends sign in or refresh...
    public void CLOUD_Online(FriendsAndInvites callback)
    {
    }
    
    //friends update status
    public void CLOUD_Update(bool inRoom, FriendsAndInvites callback)
    {
    }
    
    //friends invite
    public void CLOUD_Invite(string inviteePublicName, string roomName, FriendsAndInvites callback)
    {
    }

    //friends request
    public void CLOUD_AddFriend(string friendPublicName, FriendsAndInvites callback)
    {
    }
}
