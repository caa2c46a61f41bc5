using System.IO;
using System.IO.Compression;

namespace SpaceGame.Utils
{
    /// <summary>
    /// GZip packing for chunk and network payloads. Decompress reverses Compress exactly.
    /// </summary>
    class Zip
    {
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // The GZip stream must be closed before the buffer is read, because closing
                // writes its last block and trailer.
                using (GZipStream zipStream = new GZipStream(output, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] compressedData)
        {
            using (MemoryStream input = new MemoryStream(compressedData))
            using (GZipStream zipStream = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zipStream.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
