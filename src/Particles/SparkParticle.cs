/*
 * Defines a short-lived spark particle. It is drawn additively, ignores gravity, fades from alpha
 * 1 to 0 and grows from 0.2 to 0.6 scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame.Particles
{
    class SparkParticle : ManualParticle
    {
        public SparkParticle(Vector2 position, Vector2 velocity, float rotation, int lifeTime)
            : base(position, velocity, "spark_streak", lifeTime)
        {
            // Subtracts 90 degrees, converted to radians, from the given rotation before storing
            // it.
            _rotation = rotation - (float)GeomUtils.DegreeToRadian(90.0);

            _doLerpAlpha = true;
            _startAlpha = 1f;
            _endAlpha = 0.0f;

            _doLerpScale = true;
            _startScale = new Vector2(0.2f, 0.2f);
            _endScale = new Vector2(0.6f, 0.6f);

            Additive = true;
            AffectedByGravity = false;
        }
    }
}
