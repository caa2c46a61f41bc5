/*
 * Places a campfire that draws its item sprite and starts animating once Light sets _lit. Each lit
 * Update plays the small fire sprite effect and moves a glow overlay's alpha toward a random
 * target. It also adds one static light to the map and fetches one cached particle effect on first
 * need, then triggers the particles at the fire's position. The in-world Draw clips to the
 * prefab's scissor rectangle and restores the earlier one afterward. The other Draw overload
 * renders only the unlit sprite at given screen coordinates.
 */
using System.Xml.Linq;
using SpaceGame.Utils;
using SpaceGame.Prefabs;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items;
using SpaceGame.Effects.AnimatedSpriteFX;
using ProjectMercury;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    class SP_Campfire : StaticPrefab
    {
        static int[,] _tileData = new int[1, 2];
        private Rectangle _currentBounds;
        private Texture2D _itemTexture;
        private SpriteFX_SmallFire _fireFX = new SpriteFX_SmallFire();
        private Rectangle _glowBounds;
        public bool _lit = false;
        private StaticLightSource _lightSource;
        private ParticleEffect _particleEffect;
        private float _glowAlpha = 0;
        private float _nextGlow;
        /// <summary>
        /// The glow alpha changes by this many units per second; at 3, a 16 ms frame moves it by
        /// 0.048.
        /// </summary>
        private float _glowSpeed = 3;

        public SP_Campfire()
            :
            base("Campfire", _tileData)
        {
            _cutOutBounds = true;
            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");
            _currentBounds = ContentHandler.GetItemTextureBounds("campfire");
            _glowBounds = ContentHandler.GetItemTextureBounds("campfire_overlay");
            _overrideHeight = _currentBounds.Height;

            _nextGlow = GetNextGlow();
        }

        /// <summary>
        /// Picks the next glow target in the range 0.5 up to but not including 1.0. NextDouble
        /// gives a value in [0, 1), which is halved and then shifted up by 0.5.
        /// </summary>
        private float GetNextGlow()
        {
            return ((float)MathUtils.random.NextDouble() * .5f) + .5f;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_lit)
            {
                _fireFX.Update(gameTime);

                // The alpha steps toward _nextGlow, clamps when it arrives and draws a new target,
                // so after first rising from 0 it wanders between 0.5 and 1. For example, alpha
                // 0.6 with target 0.9 and 20 ms frames (0.06 per frame) reaches and clamps to 0.9
                // after about five frames.
                if (_glowAlpha < _nextGlow)
                {
                    _glowAlpha += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000) * _glowSpeed;

                    if (_glowAlpha >= _nextGlow)
                    {
                        _glowAlpha = _nextGlow;
                        _nextGlow = GetNextGlow();
                    }
                }
                else if (_glowAlpha > _nextGlow)
                {
                    _glowAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000) * _glowSpeed;

                    if (_glowAlpha <= _nextGlow)
                    {
                        _glowAlpha = _nextGlow;
                        _nextGlow = GetNextGlow();
                    }
                }

                // The light and the particles share one point, centred horizontally on the prefab
                // and 20 units below its Y.
                Vector2 particlePos = new Vector2(X + Width / 2, Y + 20f);

                // The light is created and added to the map only on the first lit frame, so it
                // keeps the position it had then.
                if (_lightSource == null)
                {
                    _lightSource = new StaticLightSource(particlePos.X, particlePos.Y, 1, 1, 20, Color.White);
                    this.Map.AddStaticLight(_lightSource);
                }

                if (_particleEffect == null)
                {
                    // The effect comes from the particle handler's cache on the first lit frame
                    // and is triggered at the same point on every lit frame after that.
                    _particleEffect = Particles.ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/campfire");
                }
                _particleEffect.Trigger(particlePos);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, StaticPrefab._scissorRasterizerState, null, transformMatrix);

            // The current scissor rectangle is saved before HandleScissorRect changes it, so it
            // can be put back after End.
            Rectangle restoreScissorRect = spriteBatch.GraphicsDevice.ScissorRectangle;
            if (_cutOutBounds)
            {
                HandleScissorRect(spriteBatch, screenGameFieldPosition);
            }

            // Adding 32 minus the sprite height puts its bottom edge 32 units below Position.Y;
            // for example, a height of 48 draws the sprite 16 units above Position.Y.
            spriteBatch.Draw(_itemTexture, new Vector2(Position.X, Position.Y + 32f - _currentBounds.Height) - screenGameFieldPosition,
                new Rectangle?(_currentBounds), Color.White);

            if (_lit)
            {
                if (_glowAlpha > 0)
                {
                    // The overlay uses the same anchor and is tinted by white scaled by
                    // _glowAlpha, so an alpha of 0.5 draws it at half intensity.
                    spriteBatch.Draw(_itemTexture, new Vector2(Position.X, Position.Y + 32f - _currentBounds.Height) - screenGameFieldPosition,
                   new Rectangle?(_glowBounds), Color.White * _glowAlpha);
                }
                _fireFX.Draw(spriteBatch, new Vector2(X + Width / 2, Y + 22f), screenGameFieldPosition, 1.5f);
            }

            spriteBatch.End();

            if (_cutOutBounds)
            {
                spriteBatch.GraphicsDevice.ScissorRectangle = restoreScissorRect;
            }
        }

        /// <summary>
        /// Draws only the base sprite at screen coordinates, with no scissor clipping, glow or
        /// fire, whatever the value of _lit.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            spriteBatch.Draw(_itemTexture, new Vector2(screenX, screenY + 32f - _currentBounds.Height),
                new Rectangle?(_currentBounds), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Explosions leave the campfire unchanged.
        /// </summary>
        public override void DamagedByExplosion()
        {
            return;
        }

        public override void RightClicked(float globalMouseX, float globalMouseY)
        {
        }

        /// <summary>
        /// Only sets the flag; the light, particles and glow begin on the next Update.
        /// </summary>
        public void Light()
        {
            _lit = true;
        }
    }
}
