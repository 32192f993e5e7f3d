using System.Net;
using System.Net.Sockets;

namespace Precinct.Tests.Online {
	public static class TestServer {
		/// <summary>A loopback port that nothing listens on now.</summary>
		public static int FreePort() {
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
