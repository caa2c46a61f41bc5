/*
 * A flare variant that keeps Flare's flight, light and audio behavior but bursts after a
 * one-second fuse. Update lets the base move the projectile first, then adds elapsed time and,
 * once past maxTime, marks itself dead and runs pop. Pop triggers an explosion effect, adds an
 * animated decal to the map and spawns 150 randomly colored smoke particles. Draw swaps the flare
 * trail for its own particle effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.UI;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Utils;
using SpaceGame.Particles;
using ProjectMercury;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class EatItFlare : Flare
    {
        private static int MAX_LOST_TARGET_TIME = 2000;

        private int time;
        private int _curLostTargetTime;
        /// <summary>
        /// Fuse length in milliseconds; being far below Flare's ten-second lifetime, the burst
        /// happens before the base class would end the flare.
        /// </summary>
        int maxTime = 1000;

        Vector2 _spitStartScale = new Vector2(.05f);
        Vector2 _spitEndScale = new Vector2(.03f);
        double _magnitudeScale = 3;

        /// <summary>
        /// Initializes a new instance of the Flare class.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="speed">The speed.</param>
        /// <param name="owner">The projectile owner.</param>
        public EatItFlare(float x, float y, float rotation, float speed, Vector2 initialVelocity, LivingEntity owner)
            : base(x, y, rotation, speed, owner)
        {
            this.Name = "ProjectileEatItFlare";
            this.ProjectileType = ProjectileType.EAT_IT_FLARE;
        }

        /// <summary>
        /// Updates the Flare.
        /// </summary>
        public override void Update(Map map, GameTime gameTime)
        {
            base.Update(map, gameTime);

            // Checking IsDead here lets pop run only once, and not at all if the base update has
            // already ended the projectile.
            if(!this.IsDead)
            {

                time += gameTime.ElapsedGameTime.Milliseconds;
                if(time > maxTime)
                {
                    this.IsDead = true;
                    pop(map);
                }
            }
        }

        /// <summary>
        /// Draws the Flare.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            ParticleEffect particleEffect;
            if (!this.IsDead)
            {
                particleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/eat_it_flare");
                particleEffect.Trigger(new Vector2(X + VelX, Y + VelY));
            }
        }

        private void pop(Map map)
        {
            ParticleEffect pe = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/eat_it_explosion");
            pe.Trigger(new Vector2(X + VelX, Y + VelY));

            AnimatedDecal a = new AnimatedDecal(X + VelX, Y + VelY, "Decals/eatitSpriteSheet", 3, 0.05f, 3.0f);
            map.AddAnimatedDecal(a);

            Random rand = new Random();
            int num = 150;
            Vector2 position = GetGlobalCenter();
            
            for (int i = 0; i < num; i++)
            {
                double rotation = rand.NextDouble() * 360;
                Vector2 dirVector = GeomUtils.angleDegToVector(rotation);
                // Speed is drawn from 2 to 7 and multiplied by 3, so particles fly out at 6 to 21
                // in uniformly random directions.
                double magnitude = ((rand.NextDouble() * 5) + 2) * _magnitudeScale;
                Vector2 velocity = dirVector * (float)(magnitude);

                ManualParticle tParticle = new ManualParticle(position, velocity, "smoke_test", 5000);
                tParticle.DoLerpScale = true;
                // Start scale falls between 0 and 0.1, so some puffs grow and some shrink toward
                // the fixed end scale of 0.03.
                tParticle.StartScale = _spitStartScale * (float)rand.NextDouble() * 2;
                tParticle.EndScale = _spitEndScale;
                tParticle.DoLerpColor = true;
                // Next(255) returns 0 to 254, so each channel tops out just under 1.0.
                tParticle.StartColor = new Color((float)rand.Next(255) / 255f, (float)rand.Next(255) / 255f, (float)rand.Next(255) / 255f);
                tParticle.EndColor = new Color((float)rand.Next(255) / 255f, (float)rand.Next(255) / 255f, (float)rand.Next(255) / 255f);
                tParticle.ColorLerpMultiplier = 5;
                tParticle.DoLerpAlpha = true;
                tParticle.StartAlpha = 1;
                tParticle.EndAlpha = 0;

                GetMap().ManualParticles.Add(tParticle);
            }
        }

    }
}
