// Stand-in for the Lidgren.Network networking library (README, stubs/): the peer that connects to
// a server.
using System.Net.Sockets;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        NetConnection _serverConnection;

        public NetClient(NetPeerConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Connects in the background; a StatusChanged message tells when the connection opened
        /// (Connected) or failed (Disconnected). The server reads the hail message as the
        /// connection's first data.
        /// </summary>
        public void Connect(string host, int port, NetOutgoingMessage hailMessage)
        {
            _serverConnection = new NetConnection(this, new TcpClient());
            _serverConnection.StartClient(host, port, hailMessage.Data);
        }

        public void Disconnect(string byeMessage)
        {
            if (_serverConnection != null)
            {
                _serverConnection.Close(byeMessage);
            }
        }

        public void SendMessage(NetOutgoingMessage message, NetDeliveryMethod method, int sequenceChannel = 0)
        {
            if (_serverConnection != null)
            {
                _serverConnection.Send(message.Data);
            }
        }

        public override void Shutdown(string bye)
        {
            Disconnect(bye);
        }
    }
}
