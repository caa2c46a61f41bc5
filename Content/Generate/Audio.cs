using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGenerate
{
    // "soundfx": XACT audio, songs and sound effects.
    //
    // Audio/Cues.txt names the cues that the game plays. Each becomes a simple cue of the sound bank
    // whose sound, in the "Default" category, plays the one silent PCM wave of the wave bank. The
    // three files follow the layouts that MonoGame's AudioEngine, WaveBank and SoundBank read.
    // Each Music/*.ogg is copied as it is, beside a Song .xnb that names it.
    static class Audio
    {
        private const string WaveBankName = "Wave Bank";
        private const int SampleRate = 22050;
        private const int SilentSamples = 220;

        // 0 dB in XACT's one-byte volume scale.
        private const byte UnityVolume = 0xB4;

        public static void Write(string sourceDir, string outputDir)
        {
            string[] cueNames = File.ReadAllLines(Path.Combine(sourceDir, "Audio", "Cues.txt"))
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .ToArray();

            string audioDir = Path.Combine(outputDir, "Audio");
            Directory.CreateDirectory(audioDir);
            File.WriteAllBytes(Path.Combine(audioDir, "SOL_SoundFX.xgs"), GlobalSettings());
            File.WriteAllBytes(Path.Combine(audioDir, WaveBankName + ".xwb"), WaveBank());
            File.WriteAllBytes(Path.Combine(audioDir, "Sound Bank.xsb"), SoundBank(cueNames));

            foreach (string song in Directory.GetFiles(Path.Combine(sourceDir, "Music"), "*.ogg"))
            {
                WriteSong(song, Path.Combine(outputDir, "Music"));
            }
        }

        // Settings (.xgs, format 42): the "Default" category, unlimited instances at 0 dB, and the
        // two cue variables that Cue.Apply3D sets.
        private static byte[] GlobalSettings()
        {
            string[] categories = { "Default" };
            string[] variables = { "Distance", "OrientationAngle" };
            float[] variableMax = { float.MaxValue, 180.0f };

            const int headerSize = 77;
            byte[] categoryNames = NullTerminated(categories);
            int categoryNamesOffset = headerSize;
            int categoriesOffset = categoryNamesOffset + categoryNames.Length;
            byte[] variableNames = NullTerminated(variables);
            int variableNamesOffset = categoriesOffset + categories.Length * 10;
            int variablesOffset = variableNamesOffset + variableNames.Length;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("XGSF"));
            writer.Write((ushort)46);                   // tool version
            writer.Write((ushort)42);                   // format version
            writer.Write((ushort)0);                    // crc
            writer.Write(0L);                           // last modified
            writer.Write((byte)1);                      // platform
            writer.Write((ushort)categories.Length);
            writer.Write((ushort)variables.Length);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)0);                    // RPC curves
            writer.Write((ushort)0);                    // DSP presets
            writer.Write((ushort)0);                    // DSP parameters
            writer.Write(categoriesOffset);
            writer.Write(variablesOffset);
            writer.Write(0);
            writer.Write(0);                            // category name index
            writer.Write(0);
            writer.Write(0);                            // variable name index
            writer.Write(categoryNamesOffset);
            writer.Write(variableNamesOffset);
            writer.Write(0);                            // RPC curves
            writer.Write(0);                            // DSP presets
            writer.Write(0);                            // DSP parameters

            writer.Write(categoryNames);
            foreach (string category in categories)
            {
                writer.Write((byte)0xFF);               // no instance limit
                writer.Write((ushort)0);                // fade in, ms
                writer.Write((ushort)0);                // fade out, ms
                writer.Write((byte)0);                  // instance behaviour
                writer.Write((ushort)0);
                writer.Write(UnityVolume);
                writer.Write((byte)0x02);               // public
            }

            writer.Write(variableNames);
            for (int i = 0; i < variables.Length; i++)
            {
                writer.Write((byte)(0x01 | 0x04));      // public, per cue instance
                writer.Write(0.0f);                     // initial
                writer.Write(0.0f);                     // minimum
                writer.Write(variableMax[i]);
            }
            return stream.ToArray();
        }

        // Wave bank (.xwb, version 46): one in-memory entry of silent 16-bit mono PCM.
        private static byte[] WaveBank()
        {
            const int headerSize = 52, bankDataSize = 84, entrySize = 24;
            const int bankDataOffset = headerSize, entriesOffset = bankDataOffset + bankDataSize;
            const int waveDataOffset = entriesOffset + entrySize;
            const int blockAlign = 2;
            const int waveLength = SilentSamples * blockAlign;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("WBND"));
            writer.Write(46);                           // version
            writer.Write(44);                           // header version
            int[,] segments = { { bankDataOffset, bankDataSize }, { entriesOffset, entrySize }, { 0, 0 }, { 0, 0 }, { waveDataOffset, waveLength } };
            for (int i = 0; i < 5; i++)
            {
                writer.Write(segments[i, 0]);
                writer.Write(segments[i, 1]);
            }

            writer.Write(0);                            // flags: in memory, not compact
            writer.Write(1);                            // entries
            writer.Write(Fixed(WaveBankName, 64));
            writer.Write(entrySize);
            writer.Write(0);                            // entry name size
            writer.Write(blockAlign);                   // alignment

            // Format: PCM (0), 1 channel, rate, block align, 16 bits per sample.
            int format = 0 | (1 << 2) | (SampleRate << 5) | (blockAlign << 23) | (1 << 31);
            writer.Write(SilentSamples << 4);           // flags and duration
            writer.Write(format);
            writer.Write(0);                            // offset in the wave data
            writer.Write(waveLength);
            writer.Write(0);                            // loop start
            writer.Write(0);                            // loop length

            writer.Write(new byte[waveLength]);
            return stream.ToArray();
        }

        // Sound bank (.xsb, format 43): a simple cue for each name, all playing one sound that plays
        // wave 0 of the wave bank in category 0 ("Default").
        private static byte[] SoundBank(string[] cueNames)
        {
            const int headerSize = 74;
            byte[] names = NullTerminated(cueNames);
            int waveBankNamesOffset = headerSize;
            int cueNamesOffset = waveBankNamesOffset + 64;
            int simpleCuesOffset = cueNamesOffset + names.Length;
            int soundOffset = simpleCuesOffset + cueNames.Length * 5;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("SDBK"));
            writer.Write((ushort)46);                   // tool version
            writer.Write((ushort)43);                   // format version
            writer.Write((ushort)0);                    // crc
            writer.Write(0L);                           // last modified
            writer.Write((byte)1);                      // platform
            writer.Write((ushort)cueNames.Length);      // simple cues
            writer.Write((ushort)0);                    // complex cues
            writer.Write((ushort)0);
            writer.Write((ushort)cueNames.Length);      // all cues
            writer.Write((byte)1);                      // wave banks
            writer.Write((ushort)1);                    // sounds
            writer.Write((ushort)names.Length);
            writer.Write((ushort)0);
            writer.Write(simpleCuesOffset);
            writer.Write(0);                            // complex cues
            writer.Write(cueNamesOffset);
            writer.Write(0);
            writer.Write(0);                            // variation tables
            writer.Write(0);
            writer.Write(waveBankNamesOffset);
            writer.Write(0);                            // cue name hash table
            writer.Write(0);                            // cue name hash values
            writer.Write(soundOffset);

            writer.Write(Fixed(WaveBankName, 64));
            writer.Write(names);
            foreach (string cueName in cueNames)
            {
                writer.Write((byte)0);                  // flags
                writer.Write(soundOffset);
            }

            writer.Write((byte)0);                      // flags: simple, no RPC, no DSP
            writer.Write((ushort)0);                    // category
            writer.Write(UnityVolume);
            writer.Write((short)0);                     // pitch
            writer.Write((byte)0);                      // priority
            writer.Write((ushort)0);                    // filter
            writer.Write((ushort)0);                    // wave
            writer.Write((byte)0);                      // wave bank
            return stream.ToArray();
        }

        // A Song .xnb names the .ogg beside it (relative to the .xnb) and its length in ms.
        private static void WriteSong(string oggPath, string outputDir)
        {
            Directory.CreateDirectory(outputDir);
            string fileName = Path.GetFileName(oggPath);
            File.Copy(oggPath, Path.Combine(outputDir, fileName), true);

            Xnb.Write(Path.Combine(outputDir, Path.GetFileNameWithoutExtension(oggPath) + ".xnb"),
                new[] { "Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader" },
                writer =>
                {
                    writer.Write(fileName);
                    writer.Write7BitEncodedInt(2);
                    writer.Write(OggDurationMs(File.ReadAllBytes(oggPath)));
                });
        }

        // The sample rate is in the Vorbis identification header, the packet of the first page
        // (after its 27-byte header and segment table); the last page's granule position is the
        // number of samples.
        private static int OggDurationMs(byte[] ogg)
        {
            int packet = 27 + ogg[26];
            int rate = System.BitConverter.ToInt32(ogg, packet + 1 + 6 + 4 + 1);
            int lastPage = 0;
            for (int i = 0; i + 4 <= ogg.Length; i++)
            {
                if (ogg[i] == 'O' && ogg[i + 1] == 'g' && ogg[i + 2] == 'g' && ogg[i + 3] == 'S')
                    lastPage = i;
            }
            long samples = System.BitConverter.ToInt64(ogg, lastPage + 6);
            return (int)(samples * 1000 / rate);
        }

        private static byte[] NullTerminated(IEnumerable<string> strings)
        {
            return Encoding.ASCII.GetBytes(string.Concat(strings.Select(s => s + "\0")));
        }

        private static byte[] Fixed(string s, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(s).CopyTo(bytes, 0);
            return bytes;
        }
    }
}
