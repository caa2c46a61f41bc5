/*
 * Thermite projectile that flies under gravity, sticks to the first tile or entity it hits, burns
 * any living entity it is attached to, and glows with a flickering green or plain light until it
 * expires. Update advances the lifetime clock and applies damage. It moves and collides only while
 * unstuck. It then steers the light level toward randomly picked targets and fades it over the
 * last part of the lifetime. Draw emits a trail particle and the rotated sprite while flying, and
 * only a patch particle once stuck.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using SpaceGame.Utils;
using ProjectMercury;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class ThermiteGlob : Projectile
    {
        private static string _textureName = "thermite_glob";

        private static string _texturePath = "SpriteSheets/InventorySpriteSheet";

        private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";

        private Texture2D _itemTexture;

        /// <summary>
        /// Random light levels fall in [2, 4): NextDouble's [0, 1) value times 2, plus 2.
        /// </summary>
        private static float LIGHT_RANGE_UPPER_BOUND = 4;
        private static float LIGHT_RANGE_LOWER_BOUND = 2;
        private float _lightLevel;
        private float _nextLightLevel;

        private int _curTime;
        /// <summary>
        /// Milliseconds. The light fades linearly from 8000 to 10000, and the glob dies once the
        /// clock passes 10000.
        /// </summary>
        private static int LIFETIME = 10000;
        private static int START_FADE_OUT = 8000;

        private bool _stuck = false;
        private float _damageAmountPerSecond = 3;

        public ThermiteGlob(float x, float y, float rotation, float speed, LivingEntity owner)
            : base(x, y, ContentHandler.GetCompiledRectangle(_textureMapPath, _textureName), owner)
        {
            _itemTexture = ContentHandler.GetTexture(_texturePath);
            
            // The rotation is shifted by 90 degrees before it becomes a direction, and the launch
            // speed adds to any velocity already set.
            var l_dir = GeomUtils.angleDegToVector(((GeomUtils.RadianToDegree(rotation)-90)));
            this.Velocity += l_dir * speed;
            _frictionScale = 3;
            _noticesGravity = true;
            _speed = speed;


            
            // Starts at a random level with a separate random target, so the light begins moving
            // toward a new value at once.
            this._lightLevel = (float)(MathUtils.random.NextDouble() * (LIGHT_RANGE_UPPER_BOUND - LIGHT_RANGE_LOWER_BOUND) + LIGHT_RANGE_LOWER_BOUND);
            this._nextLightLevel = (float)(MathUtils.random.NextDouble() * (LIGHT_RANGE_UPPER_BOUND - LIGHT_RANGE_LOWER_BOUND) + LIGHT_RANGE_LOWER_BOUND);
        }

        public override void Update(Map map, GameTime gameTime)
        {
            // Milliseconds is only the part of the elapsed time below one second, not the total.
            this._curTime += gameTime.ElapsedGameTime.Milliseconds;

            if (_attachedToDynamicEntity != null)
            {
                //check to see if it is a living entity
                if (_attachedToDynamicEntity is LivingEntity)
                {
                    var l_liveEntity = (LivingEntity)_attachedToDynamicEntity;
                    // Damage scales with elapsed seconds: a 16 ms frame deals 3 * 0.016 = 0.048.
                    float l_damage = _damageAmountPerSecond * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000);
                    l_liveEntity.DealDamage(l_damage, this);
                }
            }
            if (!_stuck)
            {
                // Movement is rebuilt each frame: cleared, then gravity, ground friction and
                // velocity feed _mod before tile collision.
                _mod = Vector2.Zero;

                HandleMovement();
                Physics.ApplyGravity(this, 0.5f);

                if (isOnGround())
                {
                    Physics.ApplyFriction(this);
                }


                _mod += _vel;

                var l_curChunk = _map.GetChunkAtPoint(CurGlobalCenter);
                CurChunk = l_curChunk;

                Physics.HandleTileCollisions(this);
                // Any tile collision side sticks the glob, so it stops moving from the next frame
                // on.
                if (_lastCollidedSide != null)
                {
                    _stuck = true;
                }

                if (_attachedToDynamicEntity == null)
                {
                    CheckEntityCollisions();
                    if (_attachedToDynamicEntity != null)
                    {
                        _stuck = true;
                    }
                    Rectangle mapBounds = map.GetWorldBounds();

                    // Wraps horizontally around the world: with width 1000, X 1005 becomes 5 and X
                    // -3 becomes 997.
                    if (X >= mapBounds.Width)
                    {
                        float currentX = X - mapBounds.Width;
                        X = currentX;
                    }
                    if (X < 0)
                    {
                        X += mapBounds.Width;
                    }
                }
                // This check sits inside the unstuck branch, so the impact effect fires only on
                // the frame the glob first sticks.
                if (_stuck)
                {
                    //trigger the stuck thermite particle effect!
                    ParticleEffect l_effect =
                        ParticleHandler.
                            GetNextCachedParticleEffectInstance("ParticleEffects/thermite_glob_impact");
                    l_effect.Trigger(new Vector2(X, Y));
                }
            }
            GetGlobalCenter();

            // The light moves toward the target at 32 units per second, about 0.5 per 16 ms frame;
            // once it passes the target, a new random target is picked.
            if (_lightLevel < _nextLightLevel)
            {
                _lightLevel += (gameTime.ElapsedGameTime.Milliseconds / 1000f) * 32f; 
                if (_lightLevel > _nextLightLevel) {
                    _nextLightLevel = (float)(MathUtils.random.NextDouble() * (LIGHT_RANGE_UPPER_BOUND - LIGHT_RANGE_LOWER_BOUND) + LIGHT_RANGE_LOWER_BOUND);
                }
            }
            else
            {
                _lightLevel -= (gameTime.ElapsedGameTime.Milliseconds / 1000f) * 32f;
                if (_lightLevel < _nextLightLevel)
                {
                    _nextLightLevel = (float)(MathUtils.random.NextDouble() * (LIGHT_RANGE_UPPER_BOUND - LIGHT_RANGE_LOWER_BOUND) + LIGHT_RANGE_LOWER_BOUND);
                }
            }
            float l_lightLevel = _lightLevel;
            if (_curTime >= START_FADE_OUT)
            {
                // At 9000 ms the progress is 1000 / 2000 = 0.5, halving the light; past 10000 the
                // progress exceeds 1, and the clamp below holds the light at 0.
                var l_progress = (_curTime - START_FADE_OUT) / (float)(LIFETIME - START_FADE_OUT);
                l_lightLevel = _lightLevel * (1.0f - l_progress);
            }
            if (l_lightLevel < 0) l_lightLevel = 0;
            if (Map._coloredLighting)
            {
                map.WuColoredLightRadiusDynamic(new Vector2(X + Width / 2, Y + Height / 2), l_lightLevel * 1, Color.Green);
            }
            else
            {
                map.WuLightRadiusDynamic(new Vector2(X + Width / 2, Y + Height / 2), l_lightLevel * 1);
            }

            // The glob is marked dead once the clock passes LIFETIME.
            if (_curTime > LIFETIME)
            {
                IsDead = true;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (!IsDead)
            {
                // A particle effect instance is triggered at the glob's position on every draw
                // call.
                if (!_stuck)
                {
                    ParticleEffect l_effect =
                        ParticleHandler.
                            GetNextCachedParticleEffectInstance("ParticleEffects/thermite_glob");
                    l_effect.Trigger(new Vector2(X, Y));
                    // The sprite faces along its velocity, turned a quarter turn, and rotates
                    // about the centre of its bounds.
                    var l_rot = GeomUtils.DirectionToRotRad(Velocity) + MathHelper.PiOver2;
                    spriteBatch.Draw(_itemTexture, Pos - screenGameFieldPosition,
                        _spriteBounds, Color.White, l_rot, new Vector2(_spriteBounds.Width * .5f, _spriteBounds.Height * .5f), 1, SpriteEffects.None, 0);
                }
                else
                {
                    // A stuck glob draws no sprite, only the patch effect.
                    ParticleEffect l_effect =
                        ParticleHandler.
                            GetNextCachedParticleEffectInstance("ParticleEffects/thermite_patch");
                    l_effect.Trigger(new Vector2(X, Y));
                }
            }
        }
    }
}
