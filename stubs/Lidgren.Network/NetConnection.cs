// Stand-in for the Lidgren.Network networking library (README, stubs/): one connection between a
// client and a server, over one TCP stream.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// Each frame on the stream is its length (Int32) and its bytes. The client's first frame holds
    /// the application identifier and the hail message; the server answers with an empty frame if
    /// the identifier is its own. Every frame after that is a message's data.
    /// </summary>
    public class NetConnection
    {
        readonly NetPeer _peer;
        readonly TcpClient _tcpClient;
        readonly object _sendLock = new object();
        NetworkStream _stream;
        int _closed;
        bool _reportsClose;

        internal NetConnection(NetPeer peer, TcpClient tcpClient)
        {
            _peer = peer;
            _tcpClient = tcpClient;
        }

        /// <summary>
        /// Set as the game reads this connection's StatusChanged messages.
        /// </summary>
        public NetConnectionStatus Status { get; internal set; }

        internal void StartClient(string host, int port, byte[] hail)
        {
            // A client hears of its connection closing even when it never opened.
            _reportsClose = true;
            StartThread(() =>
            {
                _tcpClient.Connect(host, port);
                NetworkStream stream = _tcpClient.GetStream();
                using (MemoryStream handshake = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(handshake))
                    {
                        writer.Write(_peer.AppIdentifier);
                        writer.Write(hail);
                    }
                    WriteFrame(stream, handshake.ToArray());
                }
                if (ReadFrame(stream).Length != 0)
                {
                    throw new IOException("Unexpected handshake answer");
                }
                Open(stream, null);
            });
        }

        internal void StartServer()
        {
            StartThread(() =>
            {
                NetworkStream stream = _tcpClient.GetStream();
                byte[] handshake = ReadFrame(stream);
                byte[] hail;
                using (BinaryReader reader = new BinaryReader(new MemoryStream(handshake)))
                {
                    if (reader.ReadString() != _peer.AppIdentifier)
                    {
                        _tcpClient.Close();
                        return;
                    }
                    hail = reader.ReadBytes(handshake.Length);
                }
                Open(stream, hail);
            });
        }

        /// <summary>
        /// Runs the connection's socket work on a background thread; when the stream ends or fails,
        /// the connection closes.
        /// </summary>
        void StartThread(Action handshake)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    handshake();
                    while (_stream != null)
                    {
                        _peer.PostData(this, ReadFrame(_stream));
                    }
                }
                catch (Exception)
                {
                }
                Close("Connection closed");
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// On the server (given the client's hail), first answers the client: by the time the client
        /// hears that it is connected, the server lists the connection. The hail message reaches
        /// the server as the connection's first data.
        /// </summary>
        void Open(NetworkStream stream, byte[] hail)
        {
            lock (_sendLock)
            {
                if (_closed != 0)
                {
                    return;
                }
                if (hail != null)
                {
                    WriteFrame(stream, new byte[0]);
                }
                _stream = stream;
                _reportsClose = true;
                _peer.AddConnection(this);
                _peer.PostStatus(this, NetConnectionStatus.Connected, "Connected");
                if (hail != null && hail.Length > 0)
                {
                    _peer.PostData(this, hail);
                }
            }
        }

        /// <summary>
        /// Sends a message's data; before the connection opens or after it closes, nothing is sent.
        /// </summary>
        internal void Send(byte[] data)
        {
            lock (_sendLock)
            {
                if (_stream == null)
                {
                    return;
                }
                try
                {
                    WriteFrame(_stream, data);
                }
                catch (Exception)
                {
                    Close("Connection closed");
                }
            }
        }

        internal void Close(string reason)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }
            lock (_sendLock)
            {
                _stream = null;
                _tcpClient.Close();
            }
            _peer.RemoveConnection(this);
            if (_reportsClose)
            {
                _peer.PostStatus(this, NetConnectionStatus.Disconnected, reason);
            }
        }

        static void WriteFrame(Stream stream, byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, data.Length);
            data.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
        }

        static byte[] ReadFrame(Stream stream)
        {
            byte[] length = new byte[4];
            stream.ReadExactly(length, 0, 4);
            byte[] data = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            stream.ReadExactly(data, 0, data.Length);
            return data;
        }
    }
}
