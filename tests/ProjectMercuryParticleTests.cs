/*
 * Builds .xnb files around particle-effect text and loads them through a ContentManager. Each test
 * then works on DeepCopy copies of the loaded effect. A copy must be Initialise'd before it is
 * triggered. Trigger releases particles at a point, and Update advances them by a time in seconds,
 * either directly or through a ParticleEffectManager.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// Particle effects of the ProjectMercury stand-in, loaded from .xnb files through a real
    /// ContentManager as ContentHandler.getParticleEffect does, then used as ParticleHandler does.
    /// </summary>
    public class ProjectMercuryParticleTests
    {
        /// <summary>
        /// Writes the effect text into an .xnb file laid out as ParticleEffectReader.cs describes
        /// and loads it.
        /// </summary>
        static ParticleEffect Load(string text)
        {
            // Each load gets its own temporary directory, which is deleted even when loading
            // throws.
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dir, "effect.xnb"))))
                {
                    writer.Write(Encoding.ASCII.GetBytes("XNBd"));
                    writer.Write((byte)5);
                    writer.Write((byte)0);
                    writer.Write(0);
                    writer.Write((byte)1);
                    writer.Write("ProjectMercury.ParticleEffectReader, ProjectMercury");
                    writer.Write(0);
                    writer.Write((byte)0);
                    writer.Write((byte)1);
                    writer.Write(text);
                    // Once everything is written, the int at offset 6 (after four magic bytes and
                    // two single bytes) is overwritten with the stream's total length, so the size
                    // field matches the file.
                    writer.Seek(6, SeekOrigin.Begin);
                    writer.Write((int)writer.BaseStream.Length);
                }
                // A new ContentManager rooted at the temporary directory loads "effect" without
                // any game running.
                return new ContentManager(new GameServiceContainer(), dir).Load<ParticleEffect>("effect");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TriggeredEffectReleasesMovesAndExpiresItsParticles()
        {
            ParticleEffect template = Load("# falling sparks\nemitter point\nrelease 8\nlifetime 1\n" +
                "speed 100 100\ndirection 90 0\nmodifier opacity 1 0\n");
            // Both copies come from one template, so triggering one leaves the other with no
            // particles.
            ParticleEffect effect = template.DeepCopy();
            ParticleEffect other = template.DeepCopy();
            effect.Initialise();
            other.Initialise();
            ParticleEffectManager manager = new ParticleEffectManager(null);
            manager.Add(effect);
            manager.Add(other);

            effect.Trigger(new Vector2(10, 20));
            Assert.Equal(8, effect[0].ActiveParticlesCount);
            Assert.Equal(0, other[0].ActiveParticlesCount);

            // Worked through for 0.25 s: a speed of 100 moves each particle 25 down, from Y 20 to
            // 45, with X unchanged at 10. The opacity modifier running 1 to 0 over a lifetime of 1
            // gives 0.75.
            manager.Update(0.25f, true);
            for (int i = 0; i < 8; i++)
            {
                Particle particle = effect[0].Particles[i];
                Assert.Equal(10f, particle.Position.X, 3);
                Assert.Equal(45f, particle.Position.Y, 3);
                Assert.Equal(0.75f, particle.Colour.W, 3);
            }

            // 0.25 + 0.75 = 1, the full lifetime, so every particle has expired.
            manager.Update(0.75f, true);
            Assert.Equal(0, effect[0].ActiveParticlesCount);
        }

        [Fact]
        public void BudgetCapsReleaseAndYoungerParticlesOutliveOlderOnes()
        {
            ParticleEffect effect = Load("emitter point\nbudget 10\nrelease 8\nlifetime 1\n").DeepCopy();
            effect.Initialise();

            effect.Trigger(new Vector2(0, 0));
            effect.Update(0.5f);
            effect.Trigger(new Vector2(100, 0));
            // The first trigger releases 8. The budget of 10 leaves room for only 2 more, so the
            // total is 10.
            Assert.Equal(10, effect[0].ActiveParticlesCount);

            effect.Update(0.6f);
            // After another 0.6 s the first 8 are 1.1 s old, past their lifetime of 1. The 2
            // released at X 100 are only 0.6 s old and remain.
            Assert.Equal(2, effect[0].ActiveParticlesCount);
            Assert.Equal(100f, effect[0].Particles[0].Position.X);
            Assert.Equal(100f, effect[0].Particles[1].Position.X);
        }

        [Fact]
        public void LineEmitterReleasesAlongItsLine()
        {
            ParticleEffect effect = Load("emitter line 32 0\nrelease 20\n").DeepCopy();
            effect.Initialise();

            effect.Trigger(new Vector2(10, 20));
            for (int i = 0; i < 20; i++)
            {
                Vector2 position = effect[0].Particles[i].Position;
                Assert.InRange(position.X, -6f, 26f);
                Assert.Equal(20f, position.Y, 3);
            }
        }

        [Fact]
        public void UnreadableLineFailsTheLoadNamingTheLine()
        {
            InvalidDataException e = Assert.Throws<InvalidDataException>(() => Load("emitter point\nrelease many\n"));
            Assert.Contains("line 2", e.Message);
        }
    }
}
