using System;
using System.IO;

namespace ContentGenerate
{
    // The .xnb wrapper that MonoGame's ContentManager reads: "XNB", platform 'd' (DesktopGL),
    // version 5, no compression, the file size, the type readers by name and version, no shared
    // resources, then the asset itself, which starts with the 7-bit index (1-based) of its reader.
    static class Xnb
    {
        public static void Write(string path, string[] readers, Action<BinaryWriter> writeAsset)
        {
            using (MemoryStream body = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(body, System.Text.Encoding.UTF8, true))
                {
                    writer.Write7BitEncodedInt(readers.Length);
                    foreach (string reader in readers)
                    {
                        writer.Write(reader);
                        writer.Write(0);
                    }
                    writer.Write7BitEncodedInt(0);
                    writer.Write7BitEncodedInt(1);
                    writeAsset(writer);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (BinaryWriter file = new BinaryWriter(File.Create(path)))
                {
                    file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                    file.Write((int)(10 + body.Length));
                    file.Write(body.ToArray());
                }
            }
        }
    }
}
