/*
 * Simulates a thrown energy charge that falls under gravity, rebounds off collisions, glows, and
 * explodes a fixed time after it first lands or hits an entity, or once its total lifetime runs
 * out. Update drives everything each frame: it advances the overlay pulse through UpdateAnimation,
 * moves and collides the body, feeds the map's dynamic light and the particle trail, and then runs
 * the hit and explosion timers. Once _hasExploded is set, Update only fades the explosion light
 * and Draw draws nothing. The entity is marked dead when that light reaches zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities {
    class EnergyChargeProjectile : Projectile {
        /// <summary>
        /// Length in ms of one overlay fade: 150 while pulsing in flight, raised to 3000 on the
        /// first hit so the overlay fades in once over the post-hit fuse.
        /// </summary>
        private float _spriteTransitionTime = 150;
        private Texture2D _itemTexture;

        /// <summary>
        /// Pulse direction: false counts the fade time up, true counts it down.
        /// </summary>
        private bool _bounce;
        /// <summary>
        /// While true the overlay ping-pongs; it is cleared on the first hit so the fade only rises
        /// and then holds at full.
        /// </summary>
        private bool _bouncing = true;

        private float _curSpriteTransitionTime;

        private float _overlayAlpha;

        private float _curTime;
        private float _curTimeAfterHit;

        private bool _hasHit;

        private Rectangle _baseSpriteBounds;
        private Rectangle _overlaySpriteBounds;
        private Rectangle _extraSpriteBounds;

        /// <summary>
        /// Fuse lengths in ms: the explosion comes 3000 ms after the first hit or 20000 ms after
        /// spawn, whichever is reached first.
        /// </summary>
        private static float LIFETIME_AFTER_HIT = 3000;
        private static float LIFETIME = 20000;

        private bool _hasExploded;

        /// <summary>
        /// Starting light radius after the explosion; Update lowers it by 3 per second, so the
        /// flash fades out in about one second.
        /// </summary>
        private float _lightExplosionVal = 3;

        /// <summary>
        /// Radians added to _rotation on each Update; after a hit this drops by pi/4 per second, so
        /// pi/32 reaches zero after 1/8 s.
        /// </summary>
        private float _rotSpeed = (float)MathHelper.Pi/32;
        public EnergyChargeProjectile(float x, float y, int width, int height, float rotation, LivingEntity owner, Vector2 velocity)
            : base(x, y, width, height, (DynamicEntity)owner) {
            // With _speed at zero the rotation-based direction adds nothing, so the launch
            // velocity is exactly the velocity passed in, which EnergyCharge sets to the thrower's
            // velocity.
            _speed = 0;
            Velocity = velocity;
            Vector2 directionVector = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(rotation) - 90);
            Velocity += directionVector * _speed;
            Name = "ProjectileBullet";
            _noticesGravity = true;

            ProjectileType = ProjectileType.BULLET;
            MinDamage = 4; MaxDamage = 4;
            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");

            _baseSpriteBounds = ContentHandler.GetItemTextureBounds("energycharge_1");
            _overlaySpriteBounds = ContentHandler.GetItemTextureBounds("energycharge_4");
            _extraSpriteBounds = ContentHandler.GetItemTextureBounds("energycharge_6");
        }

        public override void Update(Map map, GameTime gameTime) {
            // After the explosion only the light fade runs; movement, collisions and timers no
            // longer run.
            if(_hasExploded) {
                _lightExplosionVal -= (float)gameTime.ElapsedGameTime.TotalMilliseconds/1000 * 3;
                if(_lightExplosionVal <= 0) {
                    _lightExplosionVal = 0;
                }
                map.WuLightRadiusDynamic(new Vector2(X, Y), _lightExplosionVal);
                if(_lightExplosionVal <= 0) {
                    IsDead = true;
                }
                return;
            }
            // Records whether an entity bounce was already flagged before this frame's collisions,
            // so VelY is zeroed only on the frame a contact is new, not on every later frame of
            // the same bounce.
            bool wasHitApriori = _bouncedEntity;

            UpdateAnimation(gameTime);

            _mod = Vector2.Zero;
            HandleMovement();

            Physics.ApplyGravity(this, 0.5f);

            if(isOnGround()) {
                Physics.ApplyFriction(this);
            }

            _mod += _vel;

            // Kept so that a component zeroed by a collision can be turned into a rebound below.
            float oldVelX = VelX;
            float oldVelY = VelY;

            // Compute chunk
            var chunk = _map.GetChunkAtPoint(CurGlobalCenter);
            CurChunk = chunk;

            Physics.handleCollisionsWithEntities(this, map, chunk.NearbyMobs);

            // Wraps X so the world loops horizontally: an X of width+5 becomes 5, and -5 becomes
            // width-5.
            Rectangle worldBounds = map.GetWorldBounds();
            if(this.X >= worldBounds.Width) {
                this.X -= worldBounds.Width;
            }
            if(this.X < 0) {
                this.X += worldBounds.Width;
            }
            // A collision that zeroed a velocity component reverses it at 35% strength, e.g. VelX
            // 10 stopped by a wall becomes -3.5.
            if(VelX == 0) {
                VelX = -oldVelX * 0.35f;
            }
            if(VelY == 0) {
                VelY = -oldVelY * 0.35f;
            }

            // The light radius follows the overlay fade, from 0 to 1 while pulsing and from 0 to 2
            // after a hit, so the glow grows toward the explosion.
            float val = 0;
            val = _curSpriteTransitionTime / _spriteTransitionTime;
            if(_hasHit) {
                val *= 2;
            }
            map.WuLightRadiusDynamic(new Vector2(X, Y), val);

            // Trail particles are emitted only while the charge is still in flight.
            if(!_hasHit) {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/energycharge").Trigger(Pos);
            }

            if(isOnGround()) {
                VelY = 0;
            }

            if(_bouncedEntity || isOnGround()) {
                if(!wasHitApriori) {
                    VelY = 0;
                }
                // Runs only when this branch first finds _hasHit false: it restarts the overlay as
                // a single 3000 ms fade-in to the extra sprite in place of the flight pulse.
                if(!_hasHit) {
                    _curSpriteTransitionTime = 0;
                    _spriteTransitionTime = 3000;
                    _bounce = false;
                    _bouncing = false;
                    _overlaySpriteBounds = _extraSpriteBounds;
                }
                _hasHit = true;
            }

            // Total age counts from spawn; the after-hit timer counts from the first hit, whether
            // that hit was set here or by hitGround.
            _curTime += gameTime.ElapsedGameTime.Milliseconds;
            if(_hasHit) {
                _curTimeAfterHit += gameTime.ElapsedGameTime.Milliseconds;
            }
            if(_curTimeAfterHit > LIFETIME_AFTER_HIT || _curTime > LIFETIME) {
                // Guards the explosion so the effect and the terrain damage happen once; terrain
                // damage runs only while the local server is running.
                if(!_hasExploded) {
                    _hasExploded = true;
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/energycharge_explosion").Trigger(Pos);
                    if(SpaceGame._server._serverRunning) {
                        _map.BetterExplosion(Pos, 4, 2);
                    }
                }
            }

            if(_hasHit && _rotSpeed > 0) {
                _rotSpeed -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * (Math.PI / 4));
                if(_rotSpeed < 0) {
                    _rotSpeed = 0;
                }
            }
            _rotation += _rotSpeed;
            // Keeps _rotation within 0 to 2π.
            if(_rotation > (2 * Math.PI)) _rotation = _rotation - (float)(2 * Math.PI);
            if(_rotation < (0)) _rotation = _rotation + (float)(2 * Math.PI);
        }

        /// <summary>
        /// Advances _curSpriteTransitionTime and derives _overlayAlpha from it. While _bouncing is
        /// true the time ping-pongs between 0 and _spriteTransitionTime; with 150 ms, a point 75 ms
        /// into a half cycle gives alpha 0.5. Once _bouncing is false the time only climbs, and the
        /// alpha holds at 1.
        /// </summary>
        private void UpdateAnimation(GameTime gameTime) {
            if(_hasExploded) { return; }
            if(!_bouncing || !_bounce) {
                _curSpriteTransitionTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if(_curSpriteTransitionTime >= _spriteTransitionTime) {
                    _curSpriteTransitionTime = _spriteTransitionTime;
                    _bounce = true;
                }
            } else {
                _curSpriteTransitionTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if(_curSpriteTransitionTime <= 0) {
                    _curSpriteTransitionTime = 0;
                    _bounce = false;
                }
            }
            _overlayAlpha = _curSpriteTransitionTime / _spriteTransitionTime;
        }

        /// <summary>
        /// Makes landing count as a hit, which starts the after-hit fuse.
        /// </summary>
        protected override void hitGround() {
            _isColliding = true;
            _hasHit = true;
        }

        /// <summary>
        /// Draws the base sprite opaque, then the overlay on top of it with _overlayAlpha. Both are
        /// rotated about their centres.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
            if(_hasExploded) { return; }
            _map.DetermineEntityLoopOffsetX(this);

            //Draw base sprite
            spriteBatch.Draw(_itemTexture,
                Pos - screenGameFieldPosition,
                _baseSpriteBounds,
                Color.White,
                _rotation,
                new Vector2(_baseSpriteBounds.Width / 2, _baseSpriteBounds.Height / 2),
                1.0f,
                SpriteEffects.None,
                0);

            //Draw overlay sprite
            spriteBatch.Draw(_itemTexture,
                Pos - screenGameFieldPosition,
                _overlaySpriteBounds,
                Color.White * _overlayAlpha,
                _rotation,
                new Vector2(_overlaySpriteBounds.Width / 2, _overlaySpriteBounds.Height / 2),
                1.0f,
                SpriteEffects.None,
                0);

        }
    }
}
