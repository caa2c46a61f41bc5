/*
 * A gravity-affected projectile that lights the map with a flickering glow and plays a positional
 * sound scaled by distance to the player. Each Update repositions the audio emitter, advances the
 * lifetime clock and moves the flare under gravity and friction. It then resolves entity
 * collisions, wraps the flare across the world's horizontal bounds and bounces it off whatever
 * stopped it. Finally it walks the light level toward a random target between 5 and 9, fades it
 * over the last two seconds of its ten-second life, and marks the flare dead once that life is
 * spent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using ProjectMercury;
using SpaceGame.Particles;
using SpaceGame.Audio;
using Microsoft.Xna.Framework.Audio;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    class Flare : Projectile
    {
        static string _textureName = "bullet_flaregun"; //name of the bullet texture.
        static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";

        static float LIGHT_RANGE_LOWER_BOUND = 5f;
        static float LIGHT_RANGE_UPPER_BOUND = 9f;

        static int LIFETIME = 10000;
        static int START_FADE_OUT = 8000;

        private float _lightLevel;
        private float _nextLightLevel;

        private int _curTime;

        private Cue _cue;
        private AudioListener _audioListener;
        private AudioEmitter _audioEmitter;

        /// <summary>
        /// Initializes a new instance of the Flare class.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="speed">The speed.</param>
        /// <param name="owner">The projectile owner.</param>
        public Flare(float x, float y, float rotation, float speed, LivingEntity owner)
            : base(x, y, ContentHandler.GetCompiledRectangle(Flare._textureMapPath, Flare._textureName), owner)
        {
            // Rotation arrives in radians; it is turned into degrees and offset by 90 before
            // becoming a direction vector.
            Vector2 angleVector = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(rotation) - 90);
            Velocity += angleVector * speed;
            _noticesGravity = true;
            this.Name = "ProjectileFlare";
            this._speed = speed;

            // Both the current and target light levels start uniformly in [5, 9).
            _lightLevel = (float)(MathUtils.random.NextDouble() * (Flare.LIGHT_RANGE_UPPER_BOUND - Flare.LIGHT_RANGE_LOWER_BOUND) + Flare.LIGHT_RANGE_LOWER_BOUND);
            _nextLightLevel = (float)(MathUtils.random.NextDouble() * (Flare.LIGHT_RANGE_UPPER_BOUND - Flare.LIGHT_RANGE_LOWER_BOUND) + Flare.LIGHT_RANGE_LOWER_BOUND);

            this.ProjectileType = ProjectileType.FLARE;

            this._cue = AudioHandler.GetCue("FlareActive");
            this._audioEmitter = new AudioEmitter();
            Vector2 vec = SpaceGame._playerEntity.CurGlobalCenter;
            float distance = GeomUtils.distance(vec.X, vec.Y, this.X, this.Y);
            // The emitter is placed on the z axis at the player's distance, so only range, not
            // direction, is encoded in its position.
            this._audioEmitter.Position = new Vector3(0, 0, distance);
            this._audioListener = AudioHandler.PlayPositionalSoundFX(_cue, _audioEmitter);
        }

        /// <summary>
        /// Updates the Flare.
        /// </summary>
        public override void Update(Map map, GameTime gameTime)
        {
            Vector2 vec = SpaceGame._playerEntity.CurGlobalCenter;
            float distance = GeomUtils.distance(vec.X, vec.Y, this.X, this.Y);
            this._audioEmitter.Position = new Vector3(0, 0, distance);
            this._cue.Apply3D(this._audioListener, this._audioEmitter);

            this._curTime += gameTime.ElapsedGameTime.Milliseconds;
            this._mod = Vector2.Zero;
            this.HandleMovement();

            Physics.ApplyGravity(this, 0.5f); //Apply gravity to the Entity accordingly.
            if (this.isOnGround())
            {
                Physics.ApplyFriction(this);
            } //Apply friction to the Entity if it's on the ground.
            this._mod += this._vel;

            // Velocity is saved before collision handling so that a component zeroed by a hit can
            // be reflected below.
            float projVelX = this.VelX;
            float projVelY = this.VelY;
            Chunk curChunk = this._map.GetChunkAtPoint(this.CurGlobalCenter);
            this.CurChunk = curChunk;
            Physics.handleCollisionsWithEntities(this, map, curChunk.NearbyMobs);

            Rectangle worldBounds = map.GetWorldBounds();
            // Wraps X across the world width so the flare leaves one side and comes back on the
            // other.
            if (this.X >= worldBounds.Width)
            {
                this.X -= worldBounds.Width;
            }
            if (this.X < 0)
            {
                this.X += worldBounds.Width;
            }


            // A stopped axis bounces back at 35 percent of its pre-collision speed, e.g. VelX 10
            // becomes -3.5.
            if (this.VelX == 0)
            {
                this.VelX = -projVelX * 0.35f;
            }

            if (this.VelY == 0)
            {
                this.VelY = -projVelY * 0.35f;
            }

            //Handle light changing over time (with flickering)
            if (this._lightLevel < this._nextLightLevel)
            {
                // Light moves toward its target at 32 units per second (about 0.51 per 16 ms
                // frame); overshooting picks a new random target, which produces the flicker.
                this._lightLevel += gameTime.ElapsedGameTime.Milliseconds / 1000f * 32f;

                if (this._lightLevel > this._nextLightLevel)
                {
                    this._nextLightLevel = (float)(MathUtils.random.NextDouble() * (Flare.LIGHT_RANGE_UPPER_BOUND - Flare.LIGHT_RANGE_LOWER_BOUND) + Flare.LIGHT_RANGE_LOWER_BOUND);
                }
            }
            else
            {
                this._lightLevel -= gameTime.ElapsedGameTime.Milliseconds / 1000f * 32f;

                if (this._lightLevel < this._nextLightLevel)
                {
                    this._nextLightLevel = (float)(MathUtils.random.NextDouble() * (Flare.LIGHT_RANGE_UPPER_BOUND - Flare.LIGHT_RANGE_LOWER_BOUND) + Flare.LIGHT_RANGE_LOWER_BOUND);
                }
            }

            //start fading out after START_FADE_OUT
            float lightStrength = this._lightLevel;
            if(_curTime >= START_FADE_OUT)
            {
                // Linear fade from full at 8000 ms to zero at 10000 ms; at 9000 ms timeFade is 0.5
                // and the light is halved.
                float timeFade = (float)(_curTime - START_FADE_OUT) / (float)(LIFETIME-START_FADE_OUT);
                lightStrength = _lightLevel * (1 - timeFade);
            }

            // On the final update past LIFETIME, timeFade exceeds 1 and would give a negative
            // radius, so it is clamped.
            if(lightStrength < 0)
            {
                lightStrength = 0;
            }

            // The light is centered on the sprite, not its top-left corner.
            map.WuLightRadiusDynamic(new Vector2(this.X + this.Width / 2, this.Y + this.Height / 2), lightStrength * 1.0f);

            if(this._curTime > Flare.LIFETIME)
            {
                this.IsDead = true;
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
                particleEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/flare");
                particleEffect.Trigger(new Vector2(X + VelX, Y + VelY));
            }
        }
    }
}
