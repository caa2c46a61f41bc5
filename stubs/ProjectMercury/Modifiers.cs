// Stand-in for the ProjectMercury particle engine (README, stubs/): the modifiers that change live
// particles on each update, as an effect file names them (ParticleEffectReader.cs).
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    /// <summary>
    /// Holds settings only, so that copies of an effect can share it.
    /// </summary>
    internal abstract class Modifier
    {
        internal abstract void Process(float elapsedSeconds, ref Particle particle);
    }

    /// <summary>
    /// Colour from Initial at release to Final at death.
    /// </summary>
    internal class ColourModifier : Modifier
    {
        internal Vector3 Initial;
        internal Vector3 Final;

        internal override void Process(float elapsedSeconds, ref Particle particle)
        {
            Vector3 colour = Vector3.Lerp(Initial, Final, particle.Age);
            particle.Colour = new Vector4(colour, particle.Colour.W);
        }
    }

    internal class OpacityModifier : Modifier
    {
        internal float Initial;
        internal float Final;

        internal override void Process(float elapsedSeconds, ref Particle particle)
        {
            particle.Colour.W = MathHelper.Lerp(Initial, Final, particle.Age);
        }
    }

    /// <summary>
    /// Size in pixels.
    /// </summary>
    internal class ScaleModifier : Modifier
    {
        internal float Initial;
        internal float Final;

        internal override void Process(float elapsedSeconds, ref Particle particle)
        {
            particle.Scale = MathHelper.Lerp(Initial, Final, particle.Age);
        }
    }

    /// <summary>
    /// Turns at a rate in radians per second.
    /// </summary>
    internal class RotationModifier : Modifier
    {
        internal float RotationRate;

        internal override void Process(float elapsedSeconds, ref Particle particle)
        {
            particle.Rotation += RotationRate * elapsedSeconds;
        }
    }

    /// <summary>
    /// Pulls at a rate in pixels per second per second.
    /// </summary>
    internal class GravityModifier : Modifier
    {
        internal Vector2 Gravity;

        internal override void Process(float elapsedSeconds, ref Particle particle)
        {
            particle.Velocity += Gravity * elapsedSeconds;
        }
    }
}
