namespace GaldaTec.OnlineClientInterface
{
	public static class Protocol
	{
		public enum OC : byte { ReadyToPlay, NotReadyToPlay, SendFullState, SendRequest };   // Event codes, client to server

		public enum Key : byte { NeedFullState, LastProcessedEventIndex, Request };          // Keys of their arguments
	}
}
