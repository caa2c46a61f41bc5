// Stand-in for the Demina 2D skeletal animation runtime (README, stubs/): content readers that
// load animations and texture dictionaries through MonoGame's ContentManager, from a plain text
// format of this stand-in's own.
//
// A file is Content/<asset>.xnb, holding (little-endian; "string" is a 7-bit encoded byte length,
// as BinaryWriter.Write(string) writes it, then the UTF-8 bytes):
//   bytes  'X' 'N' 'B' 'd'            magic and platform (DesktopGL)
//   byte   5                          XNB version
//   byte   0                          flags: not compressed
//   int32  total file size in bytes, header included
//   7-bit  1                          number of type readers
//   string "Demina.AnimationReader, Demina"  (or "Demina.TextureDictionaryReader, Demina")
//   int32  0                          type reader version
//   7-bit  0                          number of shared resources
//   7-bit  1                          the object is read by type reader 1
//   string payload                    the text below
//
// The payload is lines of words split by spaces or tabs; blank lines and lines starting with '#'
// are skipped; numbers are written with '.' as the decimal point. Names hold no spaces.
//
// Texture dictionary:
//   texture <textureAsset>                       the sheet, an asset name like "SpriteSheets/man"
//   region <name> <x> <y> <width> <height> <originX> <originY>
//                                                a region of the sheet in pixels; the origin is
//                                                the pivot, relative to the region's corner
// Animation:
//   frameRate <framesPerSecond>
//   loop <true|false>                            a looping animation starts again from frame 0
//                                                when it reaches its last keyframe; any other
//                                                stops on it
//   texture <dictionaryAsset> <regionName>       texture index 0, 1, ... in the order given; a
//                                                region name also finds its index (TextureIdDict)
//   keyframe <frameNumber> [trigger <name>] [flipH] [flipV]
//                                                frame numbers rising; the first is 0
//   bone <name> <parentIndex> <textureIndex> <x> <y> <rotation> <scaleX> <scaleY> [hidden] [flipH] [flipV]
//                                                a bone of the keyframe above. Every keyframe lists
//                                                the same bones in the same order; a bone's index
//                                                is its place in that list (from 0). parentIndex
//                                                -1 is a root bone; textureIndex is one of the
//                                                texture lines.
//                                                x, y (pixels, Y down), rotation (radians,
//                                                clockwise) and scale are relative to the parent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Demina
{
    public class TextureDictionaryReader : ContentTypeReader<TextureDictionary>
    {
        protected override TextureDictionary Read(ContentReader input, TextureDictionary existingInstance)
        {
            TextureDictionary textureDictionary = null;
            foreach (string[] words in PayloadLines.Read(input))
            {
                if (words[0] == "texture" && words.Length == 2)
                {
                    textureDictionary = new TextureDictionary(input.ContentManager, words[1]);
                }
                else if (words[0] == "region" && words.Length == 8 && textureDictionary != null)
                {
                    TextureBounds textureBounds = new TextureBounds();
                    textureBounds.Location = new Rectangle(PayloadLines.Int(words[2]), PayloadLines.Int(words[3]), PayloadLines.Int(words[4]), PayloadLines.Int(words[5]));
                    textureBounds.Origin = new Vector2(PayloadLines.Float(words[6]), PayloadLines.Float(words[7]));
                    textureDictionary.TextureCollection[words[1]] = textureBounds;
                }
                else
                {
                    throw PayloadLines.Error(input, words);
                }
            }

            if (textureDictionary == null)
                throw new FormatException(input.AssetName + ": no texture line");
            return textureDictionary;
        }
    }

    public class AnimationReader : ContentTypeReader<Animation>
    {
        protected override Animation Read(ContentReader input, Animation existingInstance)
        {
            Animation animation = new Animation();
            Keyframe keyframe = null;
            foreach (string[] words in PayloadLines.Read(input))
            {
                if (words[0] == "frameRate" && words.Length == 2)
                {
                    animation.FrameRate = PayloadLines.Float(words[1]);
                }
                else if (words[0] == "loop" && words.Length == 2)
                {
                    animation.Loop = bool.Parse(words[1]);
                }
                else if (words[0] == "texture" && words.Length == 3)
                {
                    TextureDictionary textureDictionary = input.ContentManager.Load<TextureDictionary>(words[1]);
                    TextureBounds textureBounds;
                    if (!textureDictionary.TextureCollection.TryGetValue(words[2], out textureBounds))
                        throw new FormatException(input.AssetName + ": " + words[1] + " has no region " + words[2]);
                    animation.TextureIdDict[words[2]] = animation.Textures.Count;
                    animation.Textures.Add(new TextureEntry(textureDictionary, textureBounds));
                }
                else if (words[0] == "keyframe" && words.Length >= 2)
                {
                    keyframe = new Keyframe();
                    keyframe.FrameNumber = PayloadLines.Int(words[1]);
                    for (int i = 2; i < words.Length; i++)
                    {
                        if (words[i] == "trigger" && i + 1 < words.Length)
                            keyframe.Trigger = words[++i];
                        else if (words[i] == "flipH")
                            keyframe.FlipHorizontally = true;
                        else if (words[i] == "flipV")
                            keyframe.FlipVertically = true;
                        else
                            throw PayloadLines.Error(input, words);
                    }
                    if (animation.Keyframes.Count > 0 && keyframe.FrameNumber <= animation.LastFrame)
                        throw new FormatException(input.AssetName + ": keyframe " + keyframe.FrameNumber + " does not come after frame " + animation.LastFrame);
                    animation.Keyframes.Add(keyframe);
                }
                else if (words[0] == "bone" && words.Length >= 9 && keyframe != null)
                {
                    Bone bone = new Bone();
                    bone.Name = words[1];
                    bone.SelfIndex = keyframe.Bones.Count;
                    bone.ParentIndex = PayloadLines.Int(words[2]);
                    bone.TextureIndex = PayloadLines.Int(words[3]);
                    bone.Position = new Vector2(PayloadLines.Float(words[4]), PayloadLines.Float(words[5]));
                    bone.Rotation = PayloadLines.Float(words[6]);
                    bone.Scale = new Vector2(PayloadLines.Float(words[7]), PayloadLines.Float(words[8]));
                    for (int i = 9; i < words.Length; i++)
                    {
                        if (words[i] == "hidden")
                            bone.Hidden = true;
                        else if (words[i] == "flipH")
                            bone.TextureFlipHorizontal = true;
                        else if (words[i] == "flipV")
                            bone.TextureFlipVertical = true;
                        else
                            throw PayloadLines.Error(input, words);
                    }
                    keyframe.Bones.Add(bone);
                }
                else
                {
                    throw PayloadLines.Error(input, words);
                }
            }

            if (animation.Keyframes.Count == 0 || animation.Keyframes[0].FrameNumber != 0)
                throw new FormatException(input.AssetName + ": no keyframe at frame 0");
            foreach (Keyframe each in animation.Keyframes)
            {
                if (each.Bones.Count != animation.Keyframes[0].Bones.Count)
                    throw new FormatException(input.AssetName + ": keyframe " + each.FrameNumber + " does not list the same bones as the first");
                foreach (Bone bone in each.Bones)
                {
                    if (bone.ParentIndex >= each.Bones.Count || bone.TextureIndex < 0 || bone.TextureIndex >= animation.Textures.Count)
                        throw new FormatException(input.AssetName + ": bone " + bone.Name + " names a parent or texture that is not there");
                }
            }
            return animation;
        }
    }

    /// <summary>
    /// Splits the payload string into lines of words. Errors are FormatException, which
    /// ContentManager passes on as it is (it swallows the message of a ContentLoadException).
    /// </summary>
    static class PayloadLines
    {
        static readonly char[] Separators = { ' ', '\t' };

        public static IEnumerable<string[]> Read(ContentReader input)
        {
            StringReader lines = new StringReader(input.ReadString());
            string line;
            while ((line = lines.ReadLine()) != null)
            {
                string[] words = line.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && !words[0].StartsWith("#"))
                    yield return words;
            }
        }

        public static int Int(string word)
        {
            return int.Parse(word, CultureInfo.InvariantCulture);
        }

        public static float Float(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        public static FormatException Error(ContentReader input, string[] words)
        {
            return new FormatException(input.AssetName + ": cannot read the line \"" + string.Join(" ", words) + "\"");
        }
    }
}
