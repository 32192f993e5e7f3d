/*
 * Receives events from ClientInterface. Most of them only log, while ForcedDisconnect, Online and
 * YourTeamIs forward to delegates assigned by UnityOnlineClient.
 */
using UnityEngine;
using System.Collections.Generic;
using GaldaTec;
using GaldaTec.OnlineClientInterface;

public class PrecinctClientCallbacks : ClientCallbacks
{
    public delegate void CBYourTeamIs(string team);
    public delegate void CBOnline(bool needFullState);
    public delegate void CBDisconnect();
	public CBOnline			    cb_online;		
	public CBYourTeamIs			cb_yourTeamIs;
	public CBDisconnect			cb_forcedDisconnect;
    /// <summary>
    /// Set by ConnectToPhoton and handed to cb_online when the connection comes up.
    /// </summary>
    public bool needFullState;
    
    public void EnteredRoom()
    {
        Debug.Log(@"EnteredRoom");
    }

    public void ForcedDisconnect()
    {
        cb_forcedDisconnect();
    }

    public void LoginError()
    {
        Debug.Log(@"LoginError");
    }
    
    public void Online()
    {
        Debug.Log(@"Online");
        // The delegates are called without null checks, so each must be assigned before
        // ClientInterface raises its event; cb_yourTeamIs is only set in JoinOnlineGame.
        cb_online(needFullState);
    }
    
    public void OpponentQuit()
    {
        Debug.Log(@"OpponentQuit");
    }
    
    public void UpdateFriendsAndInvites( List<FriendData> friends, List<InviteData> invites)
    {
        Debug.Log(@"UpdateFriendsAndInvites");
    }
    
    public void UpdateRoom(List<RoomData> roomData )
    {
        Debug.Log(@"UpdateRoom");
    }
    
    public void YourTeamIs(string team)
    {
        Debug.Log(@"YourTeamIs" + team);
        cb_yourTeamIs(team);
    }

}
