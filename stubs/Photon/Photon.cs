// Stand-in for the Photon client's message types (ExitGames.Client.Photon): what the server
// answers to an operation, and the events it sends.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // The client always talks over the peer's one TCP connection, whatever protocol is asked for.
    public enum ConnectionProtocol
    {
        Udp
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters;
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;
    }
}
