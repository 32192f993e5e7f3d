namespace GaldaTec.OnlineClientInterface
{
	public static class Connection
	{
		public enum Type { Cloud, Local };      // Cloud: through the name server's regions; Local: straight to a master server

		public enum CloudPhase { None, ConnectingToNameServer, GettingRegions, ConnectingToRegionMaster, ConnectedToRegionMaster, FailedToFindRegions };
	}
}
