/*
 * Moves a sprite along a circle around a point that the caller supplies, and draws it with
 * brightness that depends on the light level. The object keeps a fixed start position and an angle
 * that grows over time. Update and SkipTimeForward advance the angle, then rebuild the current
 * position by rotating the start position around the origin. UpdatePosition rebuilds it without
 * advancing. Draw dims ordinary objects as the light level rises and draws light sources at full
 * strength with additive blending. Ordinary objects also get a second sprite region blended
 * additively over the first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame.Background
{
    class CelestialObject
    {
        private Texture2D _celestialObjectTexture;

        private Rectangle _spriteBounds1;
        /// <summary>
        /// Set only by the five-argument constructor; the other constructor leaves it at its
        /// default value, yet the non-light-source branch of Draw still draws this region.
        /// </summary>
        private Rectangle _spriteBounds2;

        private Vector2 _position;

        private Color _color;
        private float _lightValue;

        /// <summary>
        /// Unrotated reference point: every position update rotates this point by _rotationDeg, so
        /// a value written to Position is replaced on the next Update, UpdatePosition or
        /// SkipTimeForward.
        /// </summary>
        private Vector2 _startPosition;

        private float _rotationDeg = 0f;
        /// <summary>
        /// Degrees per second of orbit; Update applies it at twice this rate, while SkipTimeForward
        /// applies it as written.
        /// </summary>
        private float _rotationDegPerSecond = 0.5f;

        /// <summary>
        /// Multiplies the sprite size in Draw and also the half-size offset that centres it on
        /// Position.
        /// </summary>
        private float _scale = 1f;

        /// <summary>
        /// Switches Draw to full brightness with additive blending and ignores the light level and
        /// the second sprite region.
        /// </summary>
        private bool _isLightSource = false;

        public CelestialObject(Texture2D celestialObjectTexture, Rectangle spriteBounds1, Vector2 position, Color color)
        {
            _celestialObjectTexture = celestialObjectTexture;
            _spriteBounds1 = spriteBounds1;

            _position = position;
            _startPosition = position;

            _color = color;
        }

        public CelestialObject(Texture2D celestialObjectTexture, Rectangle spriteBounds1, Rectangle spriteBounds2, Vector2 position, Color color)
        {
            _celestialObjectTexture = celestialObjectTexture;
            _spriteBounds1 = spriteBounds1;
            _spriteBounds2 = spriteBounds2;

            _position = position;
            _startPosition = position;

            _color = color;
        }


        #region Getters & Setters

        public Vector2 Position
        {
            get
            {
                return _position;
            }

            set
            {
                _position = value;
            }
        }

        public float X
        {
            get
            {
                return _position.X;
            }

            set
            {
                _position.X = value;
            }
        }

        public float Y
        {
            get
            {
                return _position.Y;
            }

            set
            {
                _position.Y = value;
            }
        }

        public Vector2 StartPosition
        {
            get
            {
                return _startPosition;
            }

            set
            {
                _startPosition = value;
            }
        }

        public float StartX
        {
            get
            {
                return _startPosition.X;
            }

            set
            {
                _startPosition.X = value;
            }
        }

        public float StartY
        {
            get
            {
                return _startPosition.Y;
            }

            set
            {
                _startPosition.Y = value;
            }
        }

        public float LightValue
        {
            get
            {
                return _lightValue;
            }

            set
            {
                _lightValue = value;
            }
        }
        #endregion

        public float RotationDeg
        {
            get
            {
                return _rotationDeg;
            }

            set
            {
                _rotationDeg = value;
            }
        }

        public float RotationDegPerSecond
        {
            get
            {
                return _rotationDegPerSecond;
            }

            set
            {
                _rotationDegPerSecond = value;
            }
        }

        public float Scale
        {
            get
            {
                return _scale;
            }

            set
            {
                _scale = value;
            }
        }

        public bool IsLightSource
        {
            get
            {
                return _isLightSource;
            }

            set
            {
                _isLightSource = value;
            }
        }

        /// <summary>
        /// Advances the angle by timeMS milliseconds in one step: 2000 ms at 0.5 degrees per second
        /// adds 1 degree. It does not wrap the angle into 0 to 360 and does not use the map.
        /// </summary>
        public void SkipTimeForward(float timeMS, Vector2 starOrigin, Map _map)
        {
            _rotationDeg += (timeMS / 1000) * _rotationDegPerSecond;

            _position = GeomUtils.rotatePoint(_startPosition, starOrigin, (float)(GeomUtils.DegreeToRadian(_rotationDeg)));
        }

        /// <summary>
        /// Sets the current position as fractions of the screen size, so 0.5, 0.5 is the screen
        /// centre; _startPosition is unchanged, so the next rotation update moves the object away
        /// from this point.
        /// </summary>
        public void SetRelativePosition(float percentX, float percentY)
        {
            Position = new Vector2(SpaceGame.SCREEN_WIDTH * percentX, SpaceGame.SCREEN_HEIGHT * percentY);
        }

        /// <summary>
        /// Rebuilds the position from the current angle without advancing it, for example after the
        /// orbit origin has moved.
        /// </summary>
        public void UpdatePosition(Vector2 starOrigin)
        {
            _position = GeomUtils.rotatePoint(_startPosition, starOrigin, (float)GeomUtils.DegreeToRadian(_rotationDeg));
        }

        public void Update(GameTime gameTime, Vector2 starOrigin, Map map)
        {
            // ElapsedGameTime.Milliseconds is only the millisecond part of the elapsed time, cast
            // to float before the division; a 16 ms frame at 0.5 degrees per second adds 16 / 1000
            // * 0.5 * 2 = 0.016 degrees.
            _rotationDeg += ((float)gameTime.ElapsedGameTime.Milliseconds / 1000) * _rotationDegPerSecond * 2;
            // The position is computed before wrapping; subtracting or adding 360 degrees leaves
            // the rotated point unchanged, so the order does not affect placement.
            _position = GeomUtils.rotatePoint(_startPosition, starOrigin, (float)GeomUtils.DegreeToRadian(_rotationDeg));

            // Only one full turn is removed per frame, which keeps the angle near the 0 to 360
            // range as long as a frame adds less than 360 degrees.
            if (_rotationDeg > 360f)
            {
                _rotationDeg -= 360f;
            }

            if (_rotationDeg < 0f)
            {
                _rotationDeg += 360f;
            }
        }

        public void Draw(SpriteBatch spriteBatch, float lightPercent)
        {
            // Brightness is the inverse of the light level with a floor of 0.2: lightPercent 0.3
            // gives 0.7, and 0.9 gives 0.1, raised to 0.2, so ordinary objects never vanish
            // entirely.
            float value = 1 - lightPercent;
            if (value < 0.2f)
            {
                value = 0.2f;
            }

            float add = value * 2;
            if (add > 1f)
            {
                add = 1f;
            }

            // Light sources always draw at full colour regardless of the light level.
            if (_isLightSource)
            {
                value = 1f;
            }

            if (_isLightSource)
            {
                // Additive blending adds the sprite colour onto what is already drawn, so each of
                // the repeated identical draws below brightens the same pixels further.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                // Subtracting half the scaled size with a zero origin puts the sprite centre at
                // Position: a 64-pixel-wide region at scale 2 is shifted 64 pixels left.
                spriteBatch.Draw(_celestialObjectTexture, new Vector2(Position.X - ((float)(_spriteBounds1.Width * _scale) * 0.5f), Position.Y - ((float)(_spriteBounds1.Height * _scale) * 0.5f)), _spriteBounds1, _color * value, 0, Vector2.Zero, _scale, SpriteEffects.None, 0);
                spriteBatch.Draw(_celestialObjectTexture, new Vector2(Position.X - ((float)(_spriteBounds1.Width * _scale) * 0.5f), Position.Y - ((float)(_spriteBounds1.Height * _scale) * 0.5f)), _spriteBounds1, _color * value, 0, Vector2.Zero, _scale, SpriteEffects.None, 0);
                spriteBatch.Draw(_celestialObjectTexture, new Vector2(Position.X - ((float)(_spriteBounds1.Width * _scale) * 0.5f), Position.Y - ((float)(_spriteBounds1.Height * _scale) * 0.5f)), _spriteBounds1, _color * value, 0, Vector2.Zero, _scale, SpriteEffects.None, 0);
                spriteBatch.End();
            }
            else
            {
                // The base region is drawn with default alpha blending in its own batch, because
                // the blend state can only change between Begin and End.
                spriteBatch.Begin();
                spriteBatch.Draw(_celestialObjectTexture, new Vector2(Position.X - ((float)(_spriteBounds1.Width * _scale) * 0.5f), Position.Y - ((float)(_spriteBounds1.Height * _scale) * 0.5f)), _spriteBounds1, _color * value, 0, Vector2.Zero, _scale, SpriteEffects.None, 0);
                spriteBatch.End();

                // The second region is added on top at 65 percent of the dimmed colour and is
                // centred using its own size, so the two regions can differ in size.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                spriteBatch.Draw(_celestialObjectTexture, new Vector2(Position.X - ((float)(_spriteBounds2.Width * _scale) * 0.5f), Position.Y - ((float)(_spriteBounds2.Height * _scale) * 0.5f)), _spriteBounds2, _color * value * 0.65f, 0, Vector2.Zero, _scale, SpriteEffects.None, 0);
                spriteBatch.End();
            }
        }

    }
}
