/*
 * A pellet projectile that falls under gravity, slows by friction on the ground, collides with
 * nearby mobs, wraps horizontally around the world and dies 5000 ms after creation. Update runs
 * these movement steps in a fixed order each frame, and Draw turns the sprite to face the
 * velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class PopperPellet : Projectile
    {
        private Texture2D _texture;
        private int _curTime;

        private static string _textureName = "popper_pellet";
        private static string _texturePath = "SpriteSheets/InventorySpriteSheet";
        private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        private static int LIFETIME = 5000;

        public PopperPellet(float x, float y, float rotation, float speed, LivingEntity owner)
            : base(x, y, ContentHandler.GetCompiledRectangle(_textureMapPath, _textureName), owner)
        {
            Vector2 direction = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(rotation) - 90);
            // Adds the launch velocity to whatever velocity the base constructor set.
            Velocity += direction * speed;
            _noticesGravity = true;
            Name = "PopperPellet";
            _texture = ContentHandler.GetTexture(_texturePath);
            _spriteBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, _textureName);
            _speed = speed;
            ProjectileType = Entities.ProjectileType.POPPER_PELLET;
        }

        public override void Update(Map map, GameTime gameTime)
        {
            // Age in milliseconds; once it passes LIFETIME the pellet is marked dead.
            _curTime += gameTime.ElapsedGameTime.Milliseconds;
            _mod = Vector2.Zero;
            HandleMovement();
            Physics.ApplyGravity(this, 0.5f);
            if (isOnGround())
                Physics.ApplyFriction(this);
            _mod += _vel;

            // Velocity after gravity and friction, kept so that a component zeroed by the entity
            // collisions below can be reversed.
            float modX = VelX;
            float modY = VelY;

            Chunk curChunk = _map.GetChunkAtPoint(CurGlobalCenter);
            CurChunk = curChunk;
            Physics.handleCollisionsWithEntities(this, map, curChunk.NearbyMobs);

            Rectangle worldBounds = map.GetWorldBounds();
            // Wraps X into 0..width; e.g. in a 4000-wide world X 4010 becomes 10 and -5 becomes
            // 3995.
            if (X >= worldBounds.Width)
                X -= worldBounds.Width;
            if (X < 0)
                X += worldBounds.Width;

            // Attempt to unstick stuck projectiles.
            if (VelX == 0f)
            {
                // A component stopped by a collision bounces back at 35 percent, e.g. 10 becomes
                // -3.5; a component that was already zero stays zero.
                VelX = -modX * 0.35f;
            }
            if (VelY == 0f)
            {
                VelY = -modY * 0.35f;
            }

            GetGlobalCenter();
            if (_curTime > LIFETIME)
                IsDead = true;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Drawn about its center and rotated from the velocity so the sprite points along its
            // path.
            if (!IsDead)
                spriteBatch.Draw(_texture,
                new Vector2(X - screenGameFieldPosition.X + Width / 2, Y - screenGameFieldPosition.Y + Height / 2), 
                new Rectangle?(_spriteBounds), 
                Color.White, -(float)System.Math.Atan2(_vel.X, _vel.Y) - 1.5707f,
                new Vector2((float)Width / 2, (float)Height / 2),
                new Vector2(1f, 1.0f), 
                SpriteEffects.None, 0.0f);
        }
    }
}
