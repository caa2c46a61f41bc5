// Stand-in for the Lidgren.Network networking library (README, stubs/): a message being written.
using System.IO;

namespace Lidgren.Network
{
    /// <summary>
    /// Values are written little-endian, one byte for a bool, strings with their length first and
    /// byte arrays as they are, so that NetIncomingMessage reads them back in the same order.
    /// </summary>
    public class NetOutgoingMessage
    {
        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _writer;

        internal NetOutgoingMessage()
        {
            _writer = new BinaryWriter(_stream);
        }

        internal byte[] Data
        {
            get { return _stream.ToArray(); }
        }

        public void Write(bool value) { _writer.Write(value); }
        public void Write(byte value) { _writer.Write(value); }
        public void Write(int value) { _writer.Write(value); }
        public void Write(float value) { _writer.Write(value); }
        public void Write(string value) { _writer.Write(value); }
        public void Write(byte[] value) { _writer.Write(value); }
    }
}
