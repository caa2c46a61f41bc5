/*
 * Checks how AnimationPlayer samples hand-built animations and how animation text loads through
 * ContentManager. Test animations are built from MakeBone and MakeKeyframe. Play registers and
 * starts them, and Step advances them by passing Update a GameTime whose elapsed time is the step
 * length. Results are read from BoneTransformations by bone index. For loading, WriteXnb wraps
 * text in .xnb files under a temporary root, and LoadAnimation loads the animation with a fresh
 * ContentManager and then deletes that root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Demina;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The Demina stand-in: an AnimationPlayer driven as RiggedEntity and HeldItem drive it, and
    /// animations loaded from .xnb files through a real ContentManager as ContentHandler does.
    /// </summary>
    public class DeminaAnimationTests
    {
        /// <summary>
        /// Scale is uniform, so x and y scale are always equal here. A parent index of -1, as the
        /// root and arm bones use, gives a bone that follows no other bone.
        /// </summary>
        static Bone MakeBone(string name, int selfIndex, int parentIndex, float x, float y, float rotation, float scale)
        {
            Bone bone = new Bone();
            bone.Name = name;
            bone.SelfIndex = selfIndex;
            bone.ParentIndex = parentIndex;
            bone.Position = new Vector2(x, y);
            bone.Rotation = rotation;
            bone.Scale = new Vector2(scale, scale);
            return bone;
        }

        /// <summary>
        /// Bones go into the keyframe in the order given. The tests list root first and arm second,
        /// then read the arm directly at index 1 of BoneTransformations.
        /// </summary>
        static Keyframe MakeKeyframe(int frameNumber, string trigger, params Bone[] bones)
        {
            Keyframe keyframe = new Keyframe();
            keyframe.FrameNumber = frameNumber;
            keyframe.Trigger = trigger;
            keyframe.Bones.AddRange(bones);
            return keyframe;
        }

        /// <summary>
        /// 10 frames a second; "arm" moves from (0, 0) to (10, 20), turns from 0 to 1 and grows from
        /// 1 to 2 between frames 0 and 10.
        /// </summary>
        static Animation ArmAnimation(bool loop)
        {
            Animation animation = new Animation();
            animation.FrameRate = 10;
            animation.Loop = loop;
            animation.Keyframes.Add(MakeKeyframe(0, null, MakeBone("root", 0, -1, 0, 0, 0, 1), MakeBone("arm", 1, -1, 0, 0, 0, 1)));
            // The second keyframe sits at frame 10, so at 10 frames a second it is reached after
            // exactly one second of Step time.
            animation.Keyframes.Add(MakeKeyframe(10, null, MakeBone("root", 0, -1, 0, 0, 0, 1), MakeBone("arm", 1, -1, 10, 20, 1, 2)));
            return animation;
        }

        /// <summary>
        /// Registers the animation under the given name and starts it at once, so a test's first
        /// Step already plays it.
        /// </summary>
        static AnimationPlayer Play(string name, Animation animation)
        {
            AnimationPlayer player = new AnimationPlayer();
            player.AddAnimation(name, animation);
            player.StartAnimation(name);
            return player;
        }

        static void Step(AnimationPlayer player, double seconds)
        {
            // Total game time is left at zero; each step in these tests is set by the elapsed time
            // alone.
            player.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        static void AssertNear(Vector2 expected, Vector2 actual)
        {
            // Compares by distance with a 0.001 tolerance, so float rounding in interpolation does
            // not fail the check.
            Assert.True(Vector2.Distance(expected, actual) < 0.001f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void HalfTimeBetweenTwoKeyframesGivesTheHalfwayTransform()
        {
            AnimationPlayer player = Play("swing", ArmAnimation(false));

            // 0.5 s at 10 frames a second is frame 5 of the 0-to-10 span, which is halfway.
            // Position (0, 0) to (10, 20) gives (5, 10), rotation 0 to 1 gives 0.5, and scale 1 to
            // 2 gives 1.5.
            Step(player, 0.5);

            BoneTransformation arm = player.BoneTransformations[player.GetBoneTransformIndex("arm")];
            AssertNear(new Vector2(5, 10), arm.Position);
            Assert.Equal(0.5f, arm.Rotation, 4);
            AssertNear(new Vector2(1.5f, 1.5f), arm.Scale);
            // Frame 5 is still before the keyframe at frame 10, so the current keyframe index
            // stays on the first keyframe.
            Assert.Equal(0, player.currentKeyframeIndex);
        }

        [Fact]
        public void ChildBoneFollowsItsParentsRotation()
        {
            // The shoulder turns a quarter turn clockwise; the hand sits 10 px along it.
            Animation animation = new Animation();
            animation.FrameRate = 10;
            animation.Keyframes.Add(MakeKeyframe(0, null, MakeBone("shoulder", 0, -1, 100, 50, 0, 1), MakeBone("hand", 1, 0, 10, 0, 0, 1)));
            animation.Keyframes.Add(MakeKeyframe(10, null, MakeBone("shoulder", 0, -1, 100, 50, MathHelper.PiOver2, 1), MakeBone("hand", 1, 0, 10, 0, 0, 1)));
            AnimationPlayer player = Play("reach", animation);

            // One second is frame 10, where the shoulder has its full quarter turn.
            Step(player, 1);

            BoneTransformation hand = player.BoneTransformations[player.GetBoneTransformIndex("hand")];
            // The hand's local offset (10, 0), turned by π/2, becomes (0, 10). Added to the
            // shoulder's (100, 50), that gives (100, 60). The hand's rotation is the parent's π/2
            // plus its own 0.
            AssertNear(new Vector2(100, 60), hand.Position);
            Assert.Equal(MathHelper.PiOver2, hand.Rotation, 4);
        }

        [Fact]
        public void TriggerKeyframeRaisesItsEventOncePerPass()
        {
            Animation animation = ArmAnimation(true);
            // Inserted at index 1 so the keyframes stay in frame order 0, 5, 10. The middle
            // keyframe carries the halfway pose, so the arm's path is unchanged and only the
            // trigger is new.
            animation.Keyframes.Insert(1, MakeKeyframe(5, "step", MakeBone("root", 0, -1, 0, 0, 0, 1), MakeBone("arm", 1, -1, 5, 10, 0.5f, 1.5f)));
            AnimationPlayer player = Play("walk", animation);
            List<string> triggers = new List<string>();
            player.KeyframeTriggerEvent += (sender, e) => triggers.Add(e.TriggerString);

            // Two passes of one second, in steps that land on the keyframe and between.
            for (int i = 0; i < 8; i++)
                Step(player, 0.25);

            // Quarter-second steps reach frames 2.5, 5, 7.5 and 10 in each pass, so frame 5 is hit
            // exactly. Two entries in all mean the trigger fires once per pass and not again on
            // the steps after it.
            Assert.Equal(new[] { "step", "step" }, triggers);
        }

        [Fact]
        public void LoopingAnimationWrapsAndOtherStopsOnItsLastFrame()
        {
            AnimationPlayer looping = Play("walk", ArmAnimation(true));
            AnimationPlayer once = Play("die", ArmAnimation(false));

            // 1.2 s is frame 12. The looping animation is 10 frames long, so it wraps to frame 2,
            // a fifth of the way to the second keyframe, which puts the arm at (2, 4).
            Step(looping, 1.2);
            Step(once, 1.2);
            // A second step takes the non-looping player to 2.4 s, well past its end, to show it
            // stays on its last frame instead of wrapping.
            Step(once, 1.2);

            AssertNear(new Vector2(2, 4), looping.BoneTransformations[1].Position);
            AssertNear(new Vector2(10, 20), once.BoneTransformations[1].Position);
            // Both the keyframe index (1, the last of two) and CurrentKeyframe, the frame number
            // 10 of that keyframe, stay put.
            Assert.Equal(1, once.currentKeyframeIndex);
            Assert.Equal(10, once.CurrentKeyframe);
        }

        [Fact]
        public void TransitionBlendsIntoTheNextAnimationThenPlaysIt()
        {
            Animation stand = ArmAnimation(false);
            Animation run = new Animation();
            run.FrameRate = 10;
            // run has a single keyframe, so once it plays its arm stays at (40, 0).
            run.Keyframes.Add(MakeKeyframe(0, null, MakeBone("root", 0, -1, 0, 0, 0, 1), MakeBone("arm", 1, -1, 40, 0, 0, 1)));
            AnimationPlayer player = Play("stand", stand);
            player.AddAnimation("run", run);

            player.TransitionToAnimation("run", 0.2f);
            // 0.1 s into a 0.2 s transition is halfway, so the arm is expected at (20, 0), between
            // stand's starting pose (0, 0) and run's (40, 0).
            Step(player, 0.1);

            Assert.True(player.Transitioning);
            // During the blend the current animation is still stand, and the target waits in
            // transitionAnimation.
            Assert.Equal("stand", player.CurrentAnimation);
            Assert.Equal("run", player.transitionAnimation);
            AssertNear(new Vector2(20, 0), player.BoneTransformations[1].Position);

            // 0.25 s in total passes the 0.2 s transition, after which run becomes the current
            // animation.
            Step(player, 0.15);

            Assert.False(player.Transitioning);
            Assert.Equal("run", player.CurrentAnimation);
            AssertNear(new Vector2(40, 0), player.BoneTransformations[1].Position);
        }

        /// <summary>
        /// Writes an .xnb file laid out as ContentReaders.cs describes.
        /// </summary>
        static void WriteXnb(string path, string readerName, string text)
        {
            // Creates the Animations/Man folders under the temporary root, since File.Create needs
            // them to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("XNBd"));
                writer.Write((byte)5);
                writer.Write((byte)0);
                // Placeholder for the file size, filled in at the end once the length is known.
                writer.Write(0);
                writer.Write((byte)1);
                // BinaryWriter.Write(string) prefixes the text with its 7-bit encoded length; the
                // reader name and the animation text are both stored this way.
                writer.Write(readerName);
                writer.Write(0);
                writer.Write((byte)0);
                // The object's reader index: 1 selects the first and only reader listed above.
                writer.Write((byte)1);
                writer.Write(text);
                // Offset 6 is just past the four magic bytes and the two single-byte fields. The
                // placeholder there is overwritten with the whole stream length.
                writer.Seek(6, SeekOrigin.Begin);
                writer.Write((int)writer.BaseStream.Length);
            }
        }

        /// <summary>
        /// Judging by what the load test asserts for hand, a region line gives x, y, width, height
        /// and then the origin: 16 0 6 6 3 1 becomes bounds (16, 0, 6, 6) with origin (3, 1).
        /// </summary>
        const string ManDict = "texture SpriteSheets/man\nregion head 0 0 16 20 8 18\nregion hand 16 0 6 6 3 1\n";

        static Animation LoadAnimation(string text)
        {
            // A new temporary subdirectory per call keeps each load's files apart.
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The dictionary is written alongside the animation because the animation text
                // refers to Animations/Man/_manDict by asset name.
                WriteXnb(Path.Combine(dir, "Animations", "Man", "_manDict.xnb"), "Demina.TextureDictionaryReader, Demina", ManDict);
                WriteXnb(Path.Combine(dir, "Animations", "Man", "_manWave.xnb"), "Demina.AnimationReader, Demina", text);
                // The asset name has no extension and uses forward slashes. Everything must be
                // read inside Load, because the finally block deletes the folder as soon as it
                // returns.
                return new ContentManager(new GameServiceContainer(), dir).Load<Animation>("Animations/Man/_manWave");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnimationFileLoadsThroughContentManager()
        {
            Animation animation = LoadAnimation("# waving\nframeRate 24\nloop true\n" +
                "texture Animations/Man/_manDict head\ntexture Animations/Man/_manDict hand\n" +
                "keyframe 0\nbone head -1 0 0 -30 0 1 1\nbone hand 0 1 12.5 4 0.25 1 1 hidden flipH\n" +
                "keyframe 12 trigger wave flipV\nbone head -1 0 0 -30 0.1 1 1\nbone hand 0 1 12.5 4 -0.25 1 1\n");

            Assert.Equal(24, animation.FrameRate);
            Assert.True(animation.Loop);
            Assert.Equal(2, animation.Keyframes.Count);
            Keyframe last = animation.Keyframes[1];
            Assert.Equal(12, last.FrameNumber);
            Assert.Equal("wave", last.Trigger);
            // flipV after the trigger name is expected to set the keyframe's vertical flip.
            Assert.True(last.FlipVertically);
            Bone hand = animation.Keyframes[0].Bones[1];
            // Compared as one array so a mismatch shows every field at once. The bone line's
            // hidden and flipH flags set Hidden and TextureFlipHorizontal, while
            // TextureFlipVertical stays false.
            Assert.Equal(new object[] { "hand", 1, 0, 1, true, true, false }, new object[] { hand.Name, hand.SelfIndex, hand.ParentIndex, hand.TextureIndex, hand.Hidden, hand.TextureFlipHorizontal, hand.TextureFlipVertical });
            AssertNear(new Vector2(12.5f, 4), hand.Position);
            Assert.Equal(0.25f, hand.Rotation);
            // hand is on the second texture line, so its id is 1.
            Assert.Equal(1, animation.TextureIdDict["hand"]);
            Assert.Equal(new Rectangle(16, 0, 6, 6), animation.Textures[1].TextureBounds.Location);
            Assert.Equal(new Vector2(3, 1), animation.Textures[1].TextureBounds.Origin);
        }

        [Fact]
        public void AnimationFileWhoseKeyframesListOtherBonesIsRefused()
        {
            // Keyframe 0 lists head and hand, but keyframe 10 lists only head. The loader is
            // expected to refuse this mismatch with a FormatException.
            FormatException error = Assert.Throws<FormatException>(() => LoadAnimation("frameRate 24\nloop false\n" +
                "texture Animations/Man/_manDict head\n" +
                "keyframe 0\nbone head -1 0 0 0 0 1 1\nbone hand 0 0 0 0 0 1 1\n" +
                "keyframe 10\nbone head -1 0 0 0 0 1 1\n"));

            // The message must name the offending keyframe so a bad file can be traced.
            Assert.Contains("keyframe 10", error.Message);
        }
    }
}
