/*
 * A pellet that moves through the base projectile update while alive, dies on touching the ground
 * and is drawn as a streak along its velocity, dealing 5 to 8 damage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using Lidgren.Network;
using SpaceGame.Types;

namespace SpaceGame.Entities
{
    class ShotgunPellet : Projectile
    {
        public ShotgunPellet(float x, float y, int width, int height, float rotation, DynamicEntity owner, float speed)
            : base(x, y, width, height, owner) 
        {
            _speed = speed;
            Vector2 direction = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(rotation) - 90);
            Velocity += direction * _speed;
            Name = "Round 9mm";
            ProjectileType = Entities.ProjectileType.ROUND_9MM;
            MinDamage = 5.0F;
            MaxDamage = 8.0F;
        }

        public override void Update(Map map, GameTime gameTime)
        {
            // Once dead, the pellet no longer moves or collides.
            if (!IsDead)
                base.Update(map, gameTime);
        }

        protected override void hitGround()
        {
            _isColliding = true;
            IsDead = true;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (!IsDead)
            {
                // Adds the world-wrap offset so a pellet near the seam is drawn on the correct
                // side.
                float loopOffsetX = _map.DetermineEntityLoopOffsetX(this);
                // The 5x5 sprite is stretched to speed/Width along and 0.35 across, with its
                // origin at the right middle edge, so the streak trails behind the pellet and
                // lengthens with speed.
                spriteBatch.Draw(Graphics._entitySpriteSheet,
                        new Vector2(loopOffsetX + X - screenGameFieldPosition.X, Y - screenGameFieldPosition.Y),
                        new Rectangle?(new Rectangle(0, 166, 5, 5)), Color.White,
                        -(float)Math.Atan2((double)_vel.X, (double)_vel.Y) - 1.5707f,
                        new Vector2((float)Width, (float)Height / 2),
                        new Vector2((float)_speed / (float)Width, 0.35f), 
                        SpriteEffects.None, 
                        0.0f);
            }
        }
    }
}
