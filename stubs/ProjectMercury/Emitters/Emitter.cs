// Stand-in for the ProjectMercury particle engine (README, stubs/): an emitter releases particles
// at a trigger position, ages, moves and modifies them, and holds the live ones for a renderer.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases its particles at the trigger position itself; the other kinds (EmitterKinds.cs)
    /// spread the release positions over a shape around it. The settings come from the effect
    /// file (ParticleEffectReader); Initialise makes room for Budget live particles.
    /// </summary>
    public class Emitter
    {
        internal int Budget = 100;
        internal int ReleaseQuantity = 10;

        /// <summary>
        /// Seconds that each particle lives.
        /// </summary>
        internal float Lifetime = 1f;
        internal float SpeedMin;
        internal float SpeedMax;

        /// <summary>
        /// Release direction and the full width of the cone around it, in radians.
        /// </summary>
        internal float Direction;
        internal float Spread = MathHelper.TwoPi;
        internal Vector4 ReleaseColour = Vector4.One;
        internal float ScaleMin = 1f;
        internal float ScaleMax = 1f;
        internal float RotationMin;
        internal float RotationMax;
        internal List<Modifier> Modifiers = new List<Modifier>();

        public Texture2D ParticleTexture { get; set; }

        public string ParticleTextureAssetName { get; set; }

        public EmitterBlendMode BlendMode { get; set; }

        /// <summary>
        /// The live particles are Particles[0] to Particles[ActiveParticlesCount - 1].
        /// </summary>
        public Particle[] Particles { get; private set; }

        public int ActiveParticlesCount { get; private set; }

        internal void Initialise()
        {
            Particles = new Particle[Budget];
            ActiveParticlesCount = 0;
        }

        /// <summary>
        /// Settings and texture are copied, particles are not: the copy needs Initialise.
        /// </summary>
        internal Emitter DeepCopy()
        {
            Emitter copy = (Emitter)MemberwiseClone();
            copy.Modifiers = new List<Modifier>(Modifiers);
            copy.Particles = null;
            copy.ActiveParticlesCount = 0;
            return copy;
        }

        /// <summary>
        /// Releases ReleaseQuantity particles, or as many as the budget still holds.
        /// </summary>
        internal void Trigger(Vector2 position)
        {
            for (int i = 0; i < ReleaseQuantity && ActiveParticlesCount < Particles.Length; i++)
            {
                float angle = Direction + (Random.Shared.NextSingle() - 0.5f) * Spread;
                float speed = SpeedMin + Random.Shared.NextSingle() * (SpeedMax - SpeedMin);

                Particle particle = new Particle();
                particle.Position = position + ReleaseOffset();
                particle.Velocity = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * speed;
                particle.Colour = ReleaseColour;
                particle.Scale = ScaleMin + Random.Shared.NextSingle() * (ScaleMax - ScaleMin);
                particle.Rotation = RotationMin + Random.Shared.NextSingle() * (RotationMax - RotationMin);
                Particles[ActiveParticlesCount++] = particle;
            }
        }

        /// <summary>
        /// Where a particle starts, relative to the trigger position.
        /// </summary>
        protected virtual Vector2 ReleaseOffset()
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// Ages every live particle by the elapsed seconds; one that reaches the end of its
        /// lifetime dies and the last live particle takes its place. The others move by velocity
        /// times the elapsed time, then the modifiers change them.
        /// </summary>
        internal void Update(float elapsedSeconds)
        {
            int i = 0;
            while (i < ActiveParticlesCount)
            {
                ref Particle particle = ref Particles[i];
                particle.Age += elapsedSeconds / Lifetime;
                if (particle.Age >= 1f)
                {
                    particle = Particles[--ActiveParticlesCount];
                    continue;
                }

                particle.Position += particle.Velocity * elapsedSeconds;
                foreach (Modifier modifier in Modifiers)
                {
                    modifier.Process(elapsedSeconds, ref particle);
                }
                i++;
            }
        }
    }
}
