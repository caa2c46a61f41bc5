// Stand-in for the ProjectMercury particle engine (README, stubs/): the emitter kinds that an
// effect file can name besides "point" (ParticleEffectReader.cs).
using System;
using Microsoft.Xna.Framework;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases at a random point within a radius of the trigger position.
    /// </summary>
    internal class CircleEmitter : Emitter
    {
        internal float Radius;

        protected override Vector2 ReleaseOffset()
        {
            float angle = Random.Shared.NextSingle() * MathHelper.TwoPi;
            float distance = Radius * MathF.Sqrt(Random.Shared.NextSingle());
            return new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
        }
    }

    /// <summary>
    /// Releases at a random point of a line centred on the trigger position.
    /// </summary>
    internal class LineEmitter : Emitter
    {
        internal float Length;

        /// <summary>
        /// Radians; 0 is a horizontal line.
        /// </summary>
        internal float Angle;

        protected override Vector2 ReleaseOffset()
        {
            float along = (Random.Shared.NextSingle() - 0.5f) * Length;
            return new Vector2(MathF.Cos(Angle), MathF.Sin(Angle)) * along;
        }
    }

    /// <summary>
    /// Releases at a random point of a rectangle centred on the trigger position.
    /// </summary>
    internal class RectEmitter : Emitter
    {
        internal float Width;
        internal float Height;

        protected override Vector2 ReleaseOffset()
        {
            return new Vector2((Random.Shared.NextSingle() - 0.5f) * Width,
                (Random.Shared.NextSingle() - 0.5f) * Height);
        }
    }
}
