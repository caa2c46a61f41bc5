// Stand-in for the Demina 2D skeletal animation runtime (README, stubs/): plays animations by
// name, blends from one to another, poses the bones and draws them.
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demina
{
    public delegate void KeyframeTriggerEventHandler(object sender, KeyframeTriggerEventArgs e);

    public class KeyframeTriggerEventArgs : EventArgs
    {
        public KeyframeTriggerEventArgs(string triggerString)
        {
            TriggerString = triggerString;
        }

        public string TriggerString { get; private set; }
    }

    /// <summary>
    /// Where a bone is drawn: relative to the animation's draw position, with its parents applied.
    /// </summary>
    public struct BoneTransformation
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 Scale;
    }

    public class AnimationPlayer
    {
        public Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        /// <summary>
        /// The pose of each bone of the current animation, by bone index (GetBoneTransformIndex).
        /// </summary>
        public BoneTransformation[] BoneTransformations = new BoneTransformation[0];

        public float PlaySpeedMultiplier = 1;

        /// <summary>
        /// Raised for each keyframe with a trigger that playback reaches, once per pass.
        /// </summary>
        public event KeyframeTriggerEventHandler KeyframeTriggerEvent;

        // Bone poses relative to their parents, before composing.
        BoneTransformation[] _localPose = new BoneTransformation[0];
        // Playhead of the current animation, in frames.
        float _frame;
        // Set when an animation starts: the next update raises the triggers of frame 0.
        bool _atStart;

        BoneTransformation[] _transitionFromPose;
        float _transitionElapsed;
        float _transitionTime;

        public string CurrentAnimation { get; private set; }

        /// <summary>
        /// The animation being blended to while Transitioning; CurrentAnimation stays the one blended
        /// from until the blend ends.
        /// </summary>
        public string transitionAnimation { get; private set; }

        public bool Transitioning { get; private set; }

        /// <summary>
        /// Index in the current animation's Keyframes of the last keyframe the playhead has passed.
        /// </summary>
        public int currentKeyframeIndex { get; private set; }

        /// <summary>
        /// The frame the playhead of the current animation is on.
        /// </summary>
        public int CurrentKeyframe
        {
            get { return (int)_frame; }
        }

        public void AddAnimation(string animationName, Animation animation)
        {
            animations[animationName] = animation;
        }

        /// <summary>
        /// Starts the animation from its first frame, unless it is already playing.
        /// </summary>
        public void StartAnimation(string animationName)
        {
            StartAnimation(animationName, false);
        }

        /// <summary>
        /// Starts the animation from its first frame; with allowRestart false an animation that is
        /// already playing goes on.
        /// </summary>
        public void StartAnimation(string animationName, bool allowRestart)
        {
            if (!allowRestart && animationName == CurrentAnimation && !Transitioning)
                return;

            Animation animation = animations[animationName];
            CurrentAnimation = animationName;
            transitionAnimation = null;
            Transitioning = false;
            _frame = 0;
            _atStart = true;
            Pose(animation);
        }

        /// <summary>
        /// Blends the bones from their present pose to the first frame of the animation over
        /// transitionTime seconds, then plays it.
        /// </summary>
        public void TransitionToAnimation(string animationName, float transitionTime)
        {
            if (CurrentAnimation == null || transitionTime <= 0)
            {
                StartAnimation(animationName, true);
                return;
            }

            if (!animations.ContainsKey(animationName))
                throw new KeyNotFoundException("No animation named " + animationName);

            _transitionFromPose = (BoneTransformation[])_localPose.Clone();
            _transitionElapsed = 0;
            _transitionTime = transitionTime;
            transitionAnimation = animationName;
            Transitioning = true;
        }

        public void Update(GameTime gameTime)
        {
            if (CurrentAnimation == null)
                return;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * PlaySpeedMultiplier;

            if (Transitioning)
            {
                _transitionElapsed += elapsed;
                Animation target = animations[transitionAnimation];
                if (_transitionElapsed < _transitionTime)
                {
                    BlendToFirstFrame(target, _transitionElapsed / _transitionTime);
                    return;
                }
                StartAnimation(transitionAnimation, true);
                elapsed = 0;
            }

            Advance(animations[CurrentAnimation], elapsed);
        }

        /// <summary>
        /// Index of the named bone in BoneTransformations and in each keyframe's Bones; -1 if the
        /// current animation (or, before any starts, the first added) has no such bone.
        /// </summary>
        public int GetBoneTransformIndex(string boneName)
        {
            Animation animation = null;
            if (CurrentAnimation != null)
            {
                animation = animations[CurrentAnimation];
            }
            else
            {
                foreach (Animation added in animations.Values)
                {
                    animation = added;
                    break;
                }
            }

            if (animation == null || animation.Keyframes.Count == 0)
                return -1;

            List<Bone> bones = animation.Keyframes[0].Bones;
            for (int i = 0; i < bones.Count; i++)
            {
                if (bones[i].Name == boneName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Draws the bones in a sprite batch of its own, placed at position, mirrored, turned and
        /// scaled as a whole, then moved by the camera transform.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool flipHorizontal, bool flipVertical, float rotation, Color tintColor, Vector2 scale, Matrix cameraTransform)
        {
            if (CurrentAnimation == null)
                return;

            Keyframe keyframe = animations[CurrentAnimation].Keyframes[currentKeyframeIndex];
            flipHorizontal |= keyframe.FlipHorizontally;
            flipVertical |= keyframe.FlipVertically;

            Matrix transform = Matrix.CreateScale(scale.X * (flipHorizontal ? -1 : 1), scale.Y * (flipVertical ? -1 : 1), 1)
                * Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(position.X, position.Y, 0) * cameraTransform;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, transform);
            Draw(ref spriteBatch, tintColor, Vector2.Zero);
            spriteBatch.End();
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool flipHorizontal, bool flipVertical, float rotation, Color tintColor)
        {
            Draw(spriteBatch, position, flipHorizontal, flipVertical, rotation, tintColor, Vector2.One, Matrix.Identity);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Draw(spriteBatch, position, false, false, 0, Color.White, Vector2.One, Matrix.Identity);
        }

        /// <summary>
        /// Draws each visible bone's texture region at position plus the bone's transformation, in
        /// the order of the keyframe's bones, into a sprite batch that the caller has begun.
        /// </summary>
        public void Draw(ref SpriteBatch spriteBatch, Color tintColor, Vector2 position)
        {
            if (CurrentAnimation == null)
                return;

            Animation animation = animations[CurrentAnimation];
            List<Bone> bones = animation.Keyframes[currentKeyframeIndex].Bones;
            int count = Math.Min(bones.Count, BoneTransformations.Length);
            for (int i = 0; i < count; i++)
            {
                Bone bone = bones[i];
                if (bone.Hidden)
                    continue;

                TextureEntry textureEntry = animation.Textures[bone.TextureIndex];
                BoneTransformation transformation = BoneTransformations[i];
                Vector2 scale = transformation.Scale;
                if (bone.TextureFlipHorizontal)
                    scale.X *= -1;
                if (bone.TextureFlipVertical)
                    scale.Y *= -1;

                spriteBatch.Draw(textureEntry.Texture, position + transformation.Position, textureEntry.TextureBounds.Location, tintColor,
                    transformation.Rotation, textureEntry.TextureBounds.Origin, scale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Moves the playhead by elapsed seconds, wrapping a looping animation and holding any other
        /// on its last keyframe, then poses the bones and raises the triggers passed on the way.
        /// </summary>
        void Advance(Animation animation, float elapsed)
        {
            List<string> triggers = new List<string>();
            int lastFrame = animation.LastFrame;
            float from = _frame;
            bool includeFrom = _atStart;
            float to = from + elapsed * animation.FrameRate;
            _atStart = false;

            if (lastFrame <= 0)
            {
                to = 0;
            }
            else if (animation.Loop)
            {
                while (to >= lastFrame)
                {
                    CollectTriggers(animation, from, lastFrame, includeFrom, triggers);
                    from = 0;
                    includeFrom = true;
                    to -= lastFrame;
                }
            }
            else if (to > lastFrame)
            {
                to = lastFrame;
            }

            CollectTriggers(animation, from, to, includeFrom, triggers);
            _frame = to;
            Pose(animation);

            foreach (string trigger in triggers)
            {
                if (KeyframeTriggerEvent != null)
                    KeyframeTriggerEvent(this, new KeyframeTriggerEventArgs(trigger));
            }
        }

        static void CollectTriggers(Animation animation, float from, float to, bool includeFrom, List<string> triggers)
        {
            foreach (Keyframe keyframe in animation.Keyframes)
            {
                bool reached = keyframe.FrameNumber <= to && (keyframe.FrameNumber > from || (includeFrom && keyframe.FrameNumber == from));
                if (reached && keyframe.Trigger != null)
                    triggers.Add(keyframe.Trigger);
            }
        }

        /// <summary>
        /// Poses the bones at the playhead, between the keyframe passed last and the next one.
        /// </summary>
        void Pose(Animation animation)
        {
            List<Keyframe> keyframes = animation.Keyframes;
            int index = 0;
            while (index + 1 < keyframes.Count && keyframes[index + 1].FrameNumber <= _frame)
                index++;
            currentKeyframeIndex = index;

            Keyframe keyframe = keyframes[index];
            Keyframe next = index + 1 < keyframes.Count ? keyframes[index + 1] : keyframe;
            float amount = next == keyframe ? 0 : (_frame - keyframe.FrameNumber) / (next.FrameNumber - keyframe.FrameNumber);

            List<Bone> bones = keyframe.Bones;
            BoneTransformation[] localPose = new BoneTransformation[bones.Count];
            for (int i = 0; i < bones.Count; i++)
            {
                Bone nextBone = next.Bones[i];
                localPose[i] = Lerp(ToTransformation(bones[i]), ToTransformation(nextBone), amount);
            }
            Compose(bones, localPose);
        }

        /// <summary>
        /// Poses the bones between the pose a transition started from and the target's first frame.
        /// </summary>
        void BlendToFirstFrame(Animation target, float amount)
        {
            List<Bone> bones = target.Keyframes[0].Bones;
            BoneTransformation[] localPose = new BoneTransformation[bones.Count];
            for (int i = 0; i < bones.Count; i++)
            {
                BoneTransformation to = ToTransformation(bones[i]);
                BoneTransformation from = i < _transitionFromPose.Length ? _transitionFromPose[i] : to;
                localPose[i] = Lerp(from, to, amount);
            }
            Compose(bones, localPose);
        }

        /// <summary>
        /// Applies each bone's parent (its turn, scale and place) to the bone's local pose.
        /// </summary>
        void Compose(List<Bone> bones, BoneTransformation[] localPose)
        {
            _localPose = localPose;
            if (BoneTransformations.Length != bones.Count)
                BoneTransformations = new BoneTransformation[bones.Count];

            bool[] placed = new bool[bones.Count];
            for (int i = 0; i < bones.Count; i++)
                Place(i, bones, placed);
        }

        void Place(int index, List<Bone> bones, bool[] placed)
        {
            if (placed[index])
                return;

            BoneTransformation local = _localPose[index];
            int parentIndex = bones[index].ParentIndex;
            if (parentIndex < 0)
            {
                BoneTransformations[index] = local;
            }
            else
            {
                Place(parentIndex, bones, placed);
                BoneTransformation parent = BoneTransformations[parentIndex];
                BoneTransformation global;
                global.Position = parent.Position + Vector2.Transform(local.Position * parent.Scale, Matrix.CreateRotationZ(parent.Rotation));
                global.Rotation = parent.Rotation + local.Rotation;
                global.Scale = parent.Scale * local.Scale;
                BoneTransformations[index] = global;
            }
            placed[index] = true;
        }

        static BoneTransformation ToTransformation(Bone bone)
        {
            BoneTransformation transformation;
            transformation.Position = bone.Position;
            transformation.Rotation = bone.Rotation;
            transformation.Scale = bone.Scale;
            return transformation;
        }

        static BoneTransformation Lerp(BoneTransformation from, BoneTransformation to, float amount)
        {
            BoneTransformation result;
            result.Position = Vector2.Lerp(from.Position, to.Position, amount);
            result.Rotation = MathHelper.Lerp(from.Rotation, to.Rotation, amount);
            result.Scale = Vector2.Lerp(from.Scale, to.Scale, amount);
            return result;
        }
    }
}
