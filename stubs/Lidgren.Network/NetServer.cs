// Stand-in for the Lidgren.Network networking library (README, stubs/): the peer that clients
// connect to.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        TcpListener _listener;

        public NetServer(NetPeerConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// The open connections. Each one that opens or closes also gives a StatusChanged message.
        /// </summary>
        public List<NetConnection> Connections
        {
            get
            {
                lock (_connections)
                {
                    return new List<NetConnection>(_connections);
                }
            }
        }

        /// <summary>
        /// Listens on the configuration's port; with port 0, the port taken is written back to it.
        /// </summary>
        public override void Start()
        {
            TcpListener listener = TcpListener.Create(_configuration.Port);
            listener.Start();
            _configuration.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _listener = listener;
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        new NetConnection(this, listener.AcceptTcpClient()).StartServer();
                    }
                }
                catch (SocketException)
                {
                    // The listener stopped.
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void SendMessage(NetOutgoingMessage message, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel = 0)
        {
            recipient.Send(message.Data);
        }

        public void SendMessage(NetOutgoingMessage message, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel = 0)
        {
            byte[] data = message.Data;
            foreach (NetConnection recipient in recipients)
            {
                recipient.Send(data);
            }
        }

        public override void Shutdown(string bye)
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
            base.Shutdown(bye);
        }
    }
}
