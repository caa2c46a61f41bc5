using System;
using System.IO;
using System.Text;

namespace ContentGenerate
{
    // "soundfx": compiled effects (FX/...).
    //
    // mgcb's effect compiler needs Wine, so each effect is written straight in the MGFX form
    // (version 10, OpenGL profile) that MonoGame's Effect reads: one technique of one pass with a
    // GLSL pixel shader only, so that SpriteBatch's own vertex shader stays in place. The shader's
    // main() is <asset>.glsl under the content folder; the lines before it are written here: the
    // varyings of SpriteBatch's vertex shader (vFrontColor, the sprite's colour; vTexCoord0), the
    // sampler ps_s0 on texture 0, and one uniform vec4 (or vec4 array) per parameter. Each
    // parameter has a constant buffer of its own name, one vec4 row per scalar or vector.
    static class Effects
    {
        private const byte Scalar = 0, Vector = 1, Object = 3;
        private const byte Single = 3, Texture2D = 7;

        private class Parameter
        {
            public string Name;
            public byte Class;
            public byte Columns;
            public int Elements;

            public Parameter(string name, byte class_, byte columns, int elements)
            {
                Name = name;
                Class = class_;
                Columns = columns;
                Elements = elements;
            }
        }

        private class EffectSource
        {
            public string Asset;
            public Parameter[] Parameters;

            public EffectSource(string asset, params Parameter[] parameters)
            {
                Asset = asset;
                Parameters = parameters;
            }
        }

        // The parameters that the game sets: GrabLaser (FX/Color), GameState (the background
        // tiles through Graphics' FX/BrightnessAndContrast; the shadow blur through GaussianBlur,
        // whose tap count GameState reads from SampleWeights).
        private static readonly EffectSource[] _effects =
        {
            new EffectSource("FX/Color", new Parameter("FromColor", Vector, 4, 0), new Parameter("ToColor", Vector, 4, 0)),
            new EffectSource("FX/BrightnessAndContrast", new Parameter("Brightness", Scalar, 1, 0), new Parameter("Contrast", Scalar, 1, 0)),
            new EffectSource("GaussianBlur", new Parameter("SampleWeights", Scalar, 1, 15), new Parameter("SampleOffsets", Vector, 2, 15)),
        };

        public static void Write(string sourceDir, string outputDir)
        {
            foreach (EffectSource effect in _effects)
            {
                string main = File.ReadAllText(Path.Combine(sourceDir, effect.Asset + ".glsl"));
                byte[] mgfx = Mgfx(Path.GetFileName(effect.Asset), effect.Parameters, Glsl(effect.Parameters, main));
                Xnb.Write(Path.Combine(outputDir, effect.Asset + ".xnb"),
                    new[] { "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics" },
                    writer =>
                    {
                        writer.Write(mgfx.Length);
                        writer.Write(mgfx);
                    });
            }
        }

        private static string Glsl(Parameter[] parameters, string main)
        {
            StringBuilder glsl = new StringBuilder();
            glsl.Append("#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n");
            glsl.Append("uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n");
            foreach (Parameter parameter in parameters)
            {
                glsl.Append("uniform vec4 " + parameter.Name + (parameter.Elements > 0 ? "[" + parameter.Elements + "]" : "") + ";\n");
            }
            glsl.Append(main.Replace("\r\n", "\n"));
            return glsl.ToString();
        }

        private static byte[] Mgfx(string name, Parameter[] parameters, string glsl)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // Constant buffers: one per parameter, holding only it.
            writer.Write(parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
            {
                writer.Write(parameters[i].Name);
                writer.Write((short)(16 * Math.Max(1, parameters[i].Elements)));
                writer.Write(1);
                writer.Write(i);
                writer.Write((ushort)0);
            }

            // Shaders: the pixel shader alone, its sampler bound to the Texture parameter (the
            // last one); SpriteBatch sets texture 0 itself.
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            writer.Write(1);
            writer.Write(false);
            writer.Write(code.Length);
            writer.Write(code);
            writer.Write((byte)1);
            writer.Write((byte)0);                      // 2D
            writer.Write((byte)0);                      // texture slot
            writer.Write((byte)0);                      // sampler slot
            writer.Write(false);                        // no sampler state of its own
            writer.Write("ps_s0");
            writer.Write((byte)parameters.Length);
            writer.Write((byte)parameters.Length);
            for (int i = 0; i < parameters.Length; i++)
            {
                writer.Write((byte)i);
            }
            writer.Write((byte)0);                      // no vertex attributes

            writer.Write(parameters.Length + 1);
            foreach (Parameter parameter in parameters)
            {
                WriteParameter(writer, parameter.Class, Single, parameter.Name, parameter.Columns, parameter.Elements);
            }
            WriteParameter(writer, Object, Texture2D, "Texture", 0, 0);

            writer.Write(1);
            writer.Write(name);
            writer.Write(0);                            // annotations
            writer.Write(1);
            writer.Write("P0");
            writer.Write(0);                            // annotations
            writer.Write(-1);                           // vertex shader: SpriteBatch's
            writer.Write(0);                            // pixel shader
            writer.Write(false);                        // blend, depth and rasterizer states:
            writer.Write(false);                        // those that SpriteBatch.Begin sets
            writer.Write(false);
            writer.Write(0x5846474D);                   // "MGFX" at the end

            byte[] body = stream.ToArray();
            MemoryStream effect = new MemoryStream();
            BinaryWriter header = new BinaryWriter(effect);
            header.Write(0x5846474D);                   // "MGFX"
            header.Write((byte)10);                     // version
            header.Write((byte)0);                      // profile: OpenGL
            header.Write(Key(body));
            header.Write(body);
            return effect.ToArray();
        }

        private static void WriteParameter(BinaryWriter writer, byte class_, byte type, string name, byte columns, int elements)
        {
            writer.Write(class_);
            writer.Write(type);
            writer.Write(name);
            writer.Write("");                           // semantic
            writer.Write(0);                            // annotations
            writer.Write((byte)(columns > 0 ? 1 : 0));  // rows
            writer.Write(columns);
            writer.Write(elements);
            for (int i = 0; i < elements; i++)
            {
                WriteParameter(writer, class_, type, "", columns, 0);
            }
            writer.Write(0);                            // struct members
            if (elements == 0 && type == Single)
            {
                for (int i = 0; i < columns; i++)
                {
                    writer.Write(0.0f);
                }
            }
        }

        // The device caches effects by this key, so each effect's differs: FNV-1a of its body.
        private static int Key(byte[] body)
        {
            uint hash = 2166136261;
            foreach (byte b in body)
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }
}
