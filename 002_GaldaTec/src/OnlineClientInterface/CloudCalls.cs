namespace GaldaTec.OnlineClientInterface
{
	public delegate void FriendsAndInvites(object data);   // data: { "friends": list of { name, inRoom, lastSeen }, "invites": ... }

	public interface CloudCalls             // The cloud database's friends calls; each answers through its callback
	{
		void CLOUD_Online(FriendsAndInvites callback);
		void CLOUD_Update(bool inRoom, FriendsAndInvites callback);
		void CLOUD_AddFriend(string friendPublicName, FriendsAndInvites callback);
	}
}
