// Stand-in for the ProjectMercury particle engine (README, stubs/): one live particle of an emitter.
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    /// <summary>
    /// A particle in world coordinates. Age runs from 0 at release to 1 at the end of the
    /// emitter's lifetime, when the particle dies.
    /// </summary>
    public struct Particle
    {
        public Vector2 Position;
        internal Vector2 Velocity;

        /// <summary>
        /// Red, green and blue in X, Y and Z, opacity in W, each from 0 to 1.
        /// </summary>
        public Vector4 Colour;

        /// <summary>
        /// Size in pixels.
        /// </summary>
        public float Scale;

        /// <summary>
        /// Radians.
        /// </summary>
        public float Rotation;

        public float Age;
    }
}
