// Stand-in for the Lidgren.Network networking library (README, stubs/): a message being read.
using System.IO;

namespace Lidgren.Network
{
    /// <summary>
    /// Reads back what a NetOutgoingMessage wrote, in the same order.
    /// </summary>
    public class NetIncomingMessage
    {
        readonly byte[] _data;
        readonly BinaryReader _reader;

        internal NetIncomingMessage(NetIncomingMessageType messageType, NetConnection senderConnection, byte[] data)
        {
            MessageType = messageType;
            SenderConnection = senderConnection;
            _data = data;
            _reader = new BinaryReader(new MemoryStream(data));
        }

        internal byte[] Data
        {
            get { return _data; }
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }

        public int LengthBytes
        {
            get { return _data.Length; }
        }
        public int PositionInBytes
        {
            get { return (int)_reader.BaseStream.Position; }
        }

        public bool ReadBoolean() { return _reader.ReadBoolean(); }
        public byte ReadByte() { return _reader.ReadByte(); }
        /// <summary>
        /// The next byte, left to be read again.
        /// </summary>
        public byte PeekByte() { return _data[PositionInBytes]; }
        public int ReadInt32() { return _reader.ReadInt32(); }
        public float ReadFloat() { return _reader.ReadSingle(); }
        public float ReadSingle() { return _reader.ReadSingle(); }
        public string ReadString() { return _reader.ReadString(); }
        public byte[] ReadBytes(int numberOfBytes) { return _reader.ReadBytes(numberOfBytes); }
    }
}
