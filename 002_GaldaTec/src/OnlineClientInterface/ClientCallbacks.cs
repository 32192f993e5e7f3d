/*
 * Events the online client reports to the game's UI: room entry, forced disconnect, login failure,
 * coming online, the opponent quitting, friend and room lists, and the team assigned.
 */
using System.Collections.Generic;

namespace GaldaTec.OnlineClientInterface
{
	public interface ClientCallbacks        // What the Client tells the game's UI
	{
		void EnteredRoom();
		void ForcedDisconnect();
		void LoginError();
		void Online();
		void OpponentQuit();
		void UpdateFriendsAndInvites(List<FriendData> friends, List<InviteData> invites);
		void UpdateRoom(List<RoomData> roomData);
		void YourTeamIs(string team);
	}
}
