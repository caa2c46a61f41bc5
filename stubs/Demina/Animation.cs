// Stand-in for the Demina 2D skeletal animation runtime (README, stubs/): an animation, its
// keyframes, the bones of each keyframe and the texture regions the bones draw.
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demina
{
    /// <summary>
    /// A set of keyframes over the same bones. Keyframes are sorted by frame number; the animation
    /// plays FrameRate frames a second and ends on its last keyframe, where a looping animation
    /// starts again from frame 0.
    /// </summary>
    public class Animation
    {
        public float FrameRate = 30;
        public bool Loop;
        public List<Keyframe> Keyframes = new List<Keyframe>();
        /// <summary>
        /// Texture regions the bones draw, by Bone.TextureIndex.
        /// </summary>
        public List<TextureEntry> Textures = new List<TextureEntry>();
        /// <summary>
        /// Index in Textures by the name of the texture region.
        /// </summary>
        public Dictionary<string, int> TextureIdDict = new Dictionary<string, int>();

        /// <summary>
        /// Frame number of the last keyframe.
        /// </summary>
        internal int LastFrame
        {
            get { return Keyframes.Count == 0 ? 0 : Keyframes[Keyframes.Count - 1].FrameNumber; }
        }
    }

    /// <summary>
    /// The pose of every bone at one frame. Every keyframe of an animation lists the same bones in
    /// the same order.
    /// </summary>
    public class Keyframe
    {
        public int FrameNumber;
        /// <summary>
        /// Raised through AnimationPlayer.KeyframeTriggerEvent when playback reaches this keyframe;
        /// null for none.
        /// </summary>
        public string Trigger;
        public bool FlipHorizontally;
        public bool FlipVertically;
        public List<Bone> Bones = new List<Bone>();
    }

    /// <summary>
    /// One bone in one keyframe, placed relative to its parent bone (screen axes: X right, Y down,
    /// rotation in radians, clockwise).
    /// </summary>
    public class Bone
    {
        public string Name;
        /// <summary>
        /// Index of this bone in the keyframe's bone list, the same as its index in
        /// AnimationPlayer.BoneTransformations.
        /// </summary>
        public int SelfIndex;
        /// <summary>
        /// Index of the parent bone, -1 for a root bone.
        /// </summary>
        public int ParentIndex = -1;
        /// <summary>
        /// Index in Animation.Textures.
        /// </summary>
        public int TextureIndex;
        public bool Hidden;
        public bool TextureFlipHorizontal;
        public bool TextureFlipVertical;
        public Vector2 Position;
        public float Rotation;
        public Vector2 Scale = Vector2.One;
    }

    /// <summary>
    /// A named region of a texture dictionary, as an animation uses it.
    /// </summary>
    public class TextureEntry
    {
        readonly TextureDictionary _dictionary;

        public TextureEntry(TextureDictionary dictionary, TextureBounds textureBounds)
        {
            _dictionary = dictionary;
            TextureBounds = textureBounds;
        }

        public TextureBounds TextureBounds { get; private set; }

        public Texture2D Texture
        {
            get { return _dictionary.Texture; }
        }
    }
}
