// Stand-in for the Lidgren.Network networking library (README, stubs/): what NetClient and
// NetServer share.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Lidgren.Network
{
    /// <summary>
    /// The connections' socket threads queue what arrives; the game loop takes it with ReadMessage.
    /// </summary>
    public abstract class NetPeer
    {
        readonly ConcurrentQueue<NetIncomingMessage> _incoming = new ConcurrentQueue<NetIncomingMessage>();
        protected readonly List<NetConnection> _connections = new List<NetConnection>();
        protected readonly NetPeerConfiguration _configuration;

        protected NetPeer(NetPeerConfiguration configuration)
        {
            _configuration = configuration;
        }

        internal string AppIdentifier
        {
            get { return _configuration.AppIdentifier; }
        }

        public virtual void Start()
        {
        }

        /// <summary>
        /// The next message that arrived, or null. A StatusChanged message sets the status of its
        /// SenderConnection as it is read (leaving the status byte to be read), so the two agree.
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage message;
            if (!_incoming.TryDequeue(out message))
            {
                return null;
            }
            if (message.MessageType == NetIncomingMessageType.StatusChanged)
            {
                message.SenderConnection.Status = (NetConnectionStatus)message.Data[0];
            }
            return message;
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        /// <summary>
        /// Messages are not pooled: a read message is simply left to the garbage collector.
        /// </summary>
        public void Recycle(NetIncomingMessage message)
        {
        }

        public virtual void Shutdown(string bye)
        {
            List<NetConnection> connections;
            lock (_connections)
            {
                connections = new List<NetConnection>(_connections);
            }
            foreach (NetConnection connection in connections)
            {
                connection.Close(bye);
            }
        }

        internal void AddConnection(NetConnection connection)
        {
            lock (_connections)
            {
                _connections.Add(connection);
            }
        }

        internal void RemoveConnection(NetConnection connection)
        {
            lock (_connections)
            {
                _connections.Remove(connection);
            }
        }

        internal void PostData(NetConnection sender, byte[] data)
        {
            _incoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, sender, data));
        }

        /// <summary>
        /// Queues a StatusChanged message holding the status as a byte, then the reason.
        /// </summary>
        internal void PostStatus(NetConnection sender, NetConnectionStatus status, string reason)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte)status);
                    writer.Write(reason);
                }
                _incoming.Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, sender, stream.ToArray()));
            }
        }
    }
}
