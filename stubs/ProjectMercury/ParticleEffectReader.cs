// Stand-in for the ProjectMercury particle engine (README, stubs/): reads a particle effect from
// an .xnb file that holds the effect as plain text, for ContentManager.Load<ParticleEffect>.
//
// The file Content/<path>.xnb (path as given to ContentHandler.getParticleEffect, e.g.
// Content/ParticleEffects/flare.xnb) holds, in this order:
//   'X' 'N' 'B' 'd'   4 bytes
//   0x05              format version
//   0x00              flags: not compressed
//   int32             size of the whole file in bytes, little-endian
//   0x01              number of type readers
//   string            "ProjectMercury.ParticleEffectReader, ProjectMercury"
//   int32             0, the reader's version
//   0x00              number of shared resources
//   0x01              the object's type reader: the first in the list
//   string            the effect text described below
// A string is its length in UTF-8 bytes, 7-bit encoded (7 bits a byte, lowest first, the high bit
// set on every byte but the last), then the UTF-8 bytes. In Python:
//   def s(t):
//       b = t.encode(); n = len(b); h = b''
//       while n > 0x7f: h += bytes([n & 0x7f | 0x80]); n >>= 7
//       return h + bytes([n]) + b
//   body = (s('ProjectMercury.ParticleEffectReader, ProjectMercury') + b'\0\0\0\0' + b'\0\1'
//           + s(text))
//   xnb = b'XNBd\5\0' + (10 + 1 + len(body)).to_bytes(4, 'little') + b'\1' + body
//
// The effect text: one setting a line, words apart by spaces, numbers with a dot for decimals;
// blank lines and lines starting with # are skipped. "emitter" starts an emitter, and the lines
// after it, up to the next "emitter", set it up. Angles are in degrees, with 0 pointing right
// and 90 down (screen Y runs down); distances and sizes in pixels; times in seconds; colour and
// opacity from 0 to 1. Each setting has a default, in brackets.
//   emitter point           releases at the trigger position
//   emitter circle R        at a random point within radius R of it
//   emitter line L A        at a random point of a line of length L centred on it, at angle A
//   emitter rect W H        at a random point of a W by H rectangle centred on it
//   budget N                most live particles at a time [100]
//   release N               particles released by each trigger [10]
//   lifetime S              each particle dies S seconds after its release [1]
//   speed MIN MAX           release speed in pixels a second [0 0]
//   direction A SPREAD      release direction and the full width of the cone around it [0 360]
//   colour R G B            release colour [1 1 1]
//   opacity A               release opacity [1]
//   scale MIN MAX           release size in pixels (the texture is drawn this wide) [1 1]
//   rotation MIN MAX        release rotation [0 0]
//   texture NAME            texture asset, needed by every emitter of the game's effects:
//                           ParticleHandler loads Content/ParticleEffects/particles/NAME.xnb;
//                           ParticleEffect.LoadContent loads NAME as given [none]
//   blend MODE              alpha, additive or lightmap (never drawn by the game) [alpha]
//   modifier colour R G B R2 G2 B2   colour from R G B at release to R2 G2 B2 at death
//   modifier opacity A A2            opacity from A to A2
//   modifier scale S S2              size from S to S2
//   modifier rotation A              turns A degrees a second
//   modifier gravity X Y             speeds up by X Y pixels a second, each second
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    internal class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            return Parse(input.ReadString());
        }

        internal static ParticleEffect Parse(string text)
        {
            ParticleEffect effect = new ParticleEffect();
            Emitter emitter = null;
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] words = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    if (words[0] == "emitter")
                    {
                        emitter = NewEmitter(words);
                        effect.Add(emitter);
                    }
                    else
                    {
                        Set(emitter, words);
                    }
                }
                catch (Exception e)
                {
                    // Not a ContentLoadException: ContentManager.Load would swap that for one that
                    // names no line.
                    throw new InvalidDataException("Particle effect line " + (i + 1) + " can't be read: " + lines[i].Trim(), e);
                }
            }
            return effect;
        }

        static Emitter NewEmitter(string[] words)
        {
            switch (words[1])
            {
                case "point":
                    return new Emitter();
                case "circle":
                    return new CircleEmitter() { Radius = Number(words, 2) };
                case "line":
                    return new LineEmitter() { Length = Number(words, 2), Angle = Angle(words, 3) };
                case "rect":
                    return new RectEmitter() { Width = Number(words, 2), Height = Number(words, 3) };
                default:
                    throw new FormatException();
            }
        }

        static void Set(Emitter emitter, string[] words)
        {
            switch (words[0])
            {
                case "budget":
                    emitter.Budget = int.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "release":
                    emitter.ReleaseQuantity = int.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "lifetime":
                    emitter.Lifetime = Number(words, 1);
                    break;
                case "speed":
                    emitter.SpeedMin = Number(words, 1);
                    emitter.SpeedMax = Number(words, 2);
                    break;
                case "direction":
                    emitter.Direction = Angle(words, 1);
                    emitter.Spread = Angle(words, 2);
                    break;
                case "colour":
                    emitter.ReleaseColour = new Vector4(Number(words, 1), Number(words, 2), Number(words, 3), emitter.ReleaseColour.W);
                    break;
                case "opacity":
                    emitter.ReleaseColour.W = Number(words, 1);
                    break;
                case "scale":
                    emitter.ScaleMin = Number(words, 1);
                    emitter.ScaleMax = Number(words, 2);
                    break;
                case "rotation":
                    emitter.RotationMin = Angle(words, 1);
                    emitter.RotationMax = Angle(words, 2);
                    break;
                case "texture":
                    emitter.ParticleTextureAssetName = words[1];
                    break;
                case "blend":
                    emitter.BlendMode = (EmitterBlendMode)Enum.Parse(typeof(EmitterBlendMode), words[1], true);
                    break;
                case "modifier":
                    emitter.Modifiers.Add(NewModifier(words));
                    break;
                default:
                    throw new FormatException();
            }
        }

        static Modifier NewModifier(string[] words)
        {
            switch (words[1])
            {
                case "colour":
                    return new ColourModifier()
                    {
                        Initial = new Vector3(Number(words, 2), Number(words, 3), Number(words, 4)),
                        Final = new Vector3(Number(words, 5), Number(words, 6), Number(words, 7))
                    };
                case "opacity":
                    return new OpacityModifier() { Initial = Number(words, 2), Final = Number(words, 3) };
                case "scale":
                    return new ScaleModifier() { Initial = Number(words, 2), Final = Number(words, 3) };
                case "rotation":
                    return new RotationModifier() { RotationRate = Angle(words, 2) };
                case "gravity":
                    return new GravityModifier() { Gravity = new Vector2(Number(words, 2), Number(words, 3)) };
                default:
                    throw new FormatException();
            }
        }

        static float Number(string[] words, int index)
        {
            return float.Parse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static float Angle(string[] words, int index)
        {
            return MathHelper.ToRadians(Number(words, index));
        }
    }
}
