// Stand-in for the Photon client's peer (LoadBalancingPeer): the one way the client reaches its
// server. Connect opens a TCP connection to "host:port" (the PHOTON_SERVER setting, default
// 127.0.0.1:5055, unless the game names a master address); SendOperation writes an operation on it
// (PhotonWire.cs); a background reader queues what arrives, and Service() hands it to the client on
// the caller's thread. A refused or closed connection reaches the client as a disconnect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingPeer
    {
        internal static string ServerAddress
        {
            get { return Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055"; }
        }

        readonly LoadBalancingClient client;
        // What a connection brought: true (connected), false (gone), an OperationResponse or EventData.
        readonly ConcurrentQueue<KeyValuePair<TcpClient, object>> incoming = new ConcurrentQueue<KeyValuePair<TcpClient, object>>();
        TcpClient connection;
        BinaryWriter writer;

        internal LoadBalancingPeer(LoadBalancingClient client)
        {
            this.client = client;
        }

        internal bool IsConnected { get; private set; }

        internal bool Connect(string address)
        {
            int colon = address.LastIndexOf(':');
            int port;
            if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port))
                return false;
            string host = address.Substring(0, colon);
            TcpClient tcp = connection = new TcpClient();
            Task.Run(async () =>
            {
                try
                {
                    await tcp.ConnectAsync(host, port);
                    incoming.Enqueue(new KeyValuePair<TcpClient, object>(tcp, true));
                    var reader = new BinaryReader(tcp.GetStream());
                    while (true)
                        incoming.Enqueue(new KeyValuePair<TcpClient, object>(tcp, PhotonWire.Read(reader)));
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    incoming.Enqueue(new KeyValuePair<TcpClient, object>(tcp, false));
                }
            });
            return true;
        }

        internal bool SendOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            if (!IsConnected)
                return false;
            try
            {
                PhotonWire.WriteOperation(writer, operationCode, parameters);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        internal void Service()
        {
            KeyValuePair<TcpClient, object> item;
            while (incoming.TryDequeue(out item))
            {
                if (item.Key != connection)
                    continue;   // from a connection closed since
                if (item.Value is bool)
                {
                    IsConnected = (bool) item.Value;
                    if (IsConnected)
                        writer = new BinaryWriter(connection.GetStream());
                    client.OnStatusChanged(IsConnected);
                }
                else if (item.Value is OperationResponse)
                    client.OnOperationResponse((OperationResponse) item.Value);
                else
                    client.OnEvent((EventData) item.Value);
            }
        }

        internal void Disconnect()
        {
            if (connection != null)
                connection.Close();
            connection = null;
            IsConnected = false;
        }

        // Closing the connection ends the background reader.
        public void StopThread()
        {
            Disconnect();
        }
    }
}
