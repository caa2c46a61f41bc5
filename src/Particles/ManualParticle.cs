/*
 * Base particle drawn from one shared particle sprite sheet. Construction loads the sheet, looks
 * up the named sprite rectangle, and centres the pivot on it. Each Update adds the frame's
 * milliseconds, marks the particle dead once its lifetime is reached, applies gravity, lerps
 * scale, color and alpha, applies optional fades, and then moves by velocity unless frozen. Draw
 * converts world position to screen position and tints by color times alpha. The owner must call
 * Update each frame and discard particles whose IsDead is set, since nothing here removes them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Utils;

namespace SpaceGame.Particles
{
    class ManualParticle
    {
        protected const string _particlesSpriteSheetPath = "SpriteSheets/particles";
        protected const string _particlesSpriteSheetMapPath = "SpriteSheets/particlesMap";

        /// <summary>
        /// Only stored and exposed through Additive; Draw here does not read it.
        /// </summary>
        private bool _additive;

        protected Vector2 _position;
        protected Vector2 _velocity;

        /// <summary>
        /// Scales default to 1, so a particle draws at sprite size unless scale lerping is on or
        /// Scale is set.
        /// </summary>
        protected Vector2 _startScale = new Vector2(1f, 1f);
        protected Vector2 _endScale = new Vector2(1f, 1f);
        protected Vector2 _curScale = new Vector2(1f, 1f);

        protected float _rotation;

        protected Texture2D _texture;
        protected Rectangle _spriteBounds;

        /// <summary>
        /// Both are milliseconds, because Update adds ElapsedGameTime.Milliseconds to _curTime.
        /// </summary>
        protected int _lifeTime;
        protected int _curTime;

        protected bool _doLerpScale;

        protected bool _doLerpColor;
        protected Color _startColor;
        protected Color _endColor;
        /// <summary>
        /// Defaults of white and alpha 1 mean an untouched particle draws its sprite colors at full
        /// opacity.
        /// </summary>
        protected Color _curColor = Color.White;
        /// <summary>
        /// Multiplies the lerp factor for color only; e.g. 2 brings the factor to 1 at half the
        /// lifetime, while scale and alpha still use the plain fraction.
        /// </summary>
        protected float _colorLerpMultiplier = 1f;

        protected bool _doLerpAlpha;
        protected float _startAlpha;
        protected float _endAlpha;
        protected float _curAlpha = 1f;

        protected Vector2 _originPos;

        /// <summary>
        /// Gravity is on by default and adds _gravity to Y velocity once per Update, so the fall
        /// speed grows per frame rather than per second.
        /// </summary>
        protected bool _affectedByGravity = true;
        protected bool _isDead;

        protected bool _frozenPosition;

        /// <summary>
        /// Fade settings are public fields compared against _curTime, so their times count
        /// milliseconds from spawn.
        /// </summary>
        public bool _fadeIn;
        public float _fadeInAlpha = 1f;
        public float _fadeInTime;

        public bool _fadeOut;
        public float _fadeOutAlpha;
        public float _fadeOutTime;

        #region constructor
        /// <summary>
        /// Both constructors set the origin to the centre of the sprite rectangle, so rotation and
        /// scaling pivot on the sprite's middle; the other overload leaves rotation at 0.
        /// </summary>
        public ManualParticle(Vector2 position, Vector2 velocity, float rotation, string particleName, int lifeTime)
        {
            _position = position;
            _velocity = velocity;
            _rotation = rotation;
            _lifeTime = lifeTime;

            _texture = ContentHandler.GetTexture(_particlesSpriteSheetPath);
            _spriteBounds = ContentHandler.GetCompiledRectangle(_particlesSpriteSheetMapPath, particleName);
            _originPos = new Vector2(_spriteBounds.Width * 0.5f, _spriteBounds.Height * 0.5f);
        }

        public ManualParticle(Vector2 position, Vector2 velocity, string particleName, int lifeTime)
        {
            _position = position;
            _velocity = velocity;
            _lifeTime = lifeTime;

            _texture = ContentHandler.GetTexture(_particlesSpriteSheetPath);
            _spriteBounds = ContentHandler.GetCompiledRectangle(_particlesSpriteSheetMapPath, particleName);
            _originPos = new Vector2(_spriteBounds.Width * 0.5f, _spriteBounds.Height * 0.5f);
        }
        #endregion

        #region methods
        public virtual void Update(GameTime gameTime, Map map)
        {
            _curTime += gameTime.ElapsedGameTime.Milliseconds;
            // Fraction of lifetime used; e.g. 300 of 1200 ms gives 0.25.
            float curTimePercent = (float)_curTime / (float)_lifeTime;

            // Returns straight after marking death, so a dead particle is neither moved nor lerped
            // again.
            if (curTimePercent >= 1)
            {
                IsDead = true;
                return;
            }

            if (AffectedByGravity)
            {
                _velocity.Y += _gravity;
            }

            if (DoLerpScale)
            {
                _curScale = Vector2.Lerp(_startScale, _endScale, curTimePercent);
            }
            if (DoLerpColor)
            {
                _curColor = Color.Lerp(_startColor, _endColor, curTimePercent * _colorLerpMultiplier);
            }
            if (DoLerpAlpha)
            {
                _curAlpha = MathHelper.Lerp(_startAlpha, _endAlpha, curTimePercent);
            }

            // While alpha is below _fadeInAlpha, this overrides any alpha lerp with time /
            // _fadeInTime, capped at _fadeInAlpha; e.g. _fadeInTime 200 gives 0.25 at 50 ms.
            // Because _curAlpha and _fadeInAlpha both start at 1, nothing happens until alpha is
            // set lower.
            if (_fadeIn && _curAlpha < _fadeInAlpha)
            {
                _curAlpha = (float)_curTime / _fadeInTime;
                if (_curAlpha > _fadeInAlpha)
                {
                    _curAlpha = _fadeInAlpha;
                }
            }
            // Applied last, so it overrides both the lerp and the fade-in. Alpha falls linearly
            // from 1 at _fadeOutTime to 0 at the lifetime; e.g. lifetime 1000 and _fadeOutTime 600
            // give 0.5 at 800 ms.
            if (_fadeOut && _curTime > _fadeOutTime)
            {
                _curAlpha = (float)(_lifeTime - _curTime) / (_lifeTime - _fadeOutTime);
                if (_curAlpha < 0f)
                {
                    _curAlpha = 0f;
                }

            }

            // Freezing skips only the position step; the timer, the gravity added to velocity and
            // the visual lerps keep advancing.
            if (_frozenPosition)
                return;

            Position += Velocity;
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Subtracting the screen offset turns the world position into a screen position.
            // Multiplying the color by alpha scales all four channels, which fades the sprite
            // under premultiplied alpha blending.
            spriteBatch.Draw(_texture, _position - screenGameFieldPosition, _spriteBounds, _curColor * _curAlpha, _rotation, _originPos, _curScale, SpriteEffects.None, 0);
        }
        #endregion

        #region properties
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public float X
        {
            get { return _position.X; }
            set { _position.X = value; }
        }

        public float Y
        {
            get { return _position.Y; }
            set { _position.Y = value; }
        }

        public Vector2 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public bool DoLerpScale
        {
            get { return _doLerpScale; }
            set { _doLerpScale = value; }
        }

        public Vector2 Scale
        {
            get { return _curScale; }
            set { _curScale = value; }
        }

        public Vector2 StartScale
        {
            get { return _startScale; }
            set { _startScale = value; }
        }

        public Vector2 EndScale
        {
            get { return _endScale; }
            set { _endScale = value; }
        }

        public Color Color
        {
            get { return _curColor; }
            set { _curColor = value; }
        }

        public bool DoLerpColor
        {
            get { return _doLerpColor; }
            set { _doLerpColor = value; }
        }

        public Color StartColor
        {
            get { return _startColor; }
            set { _startColor = value; }
        }

        public Color EndColor
        {
            get { return _endColor; }
            set { _endColor = value; }
        }

        public float ColorLerpMultiplier
        {
            get { return _colorLerpMultiplier; }
            set { _colorLerpMultiplier = value; }
        }

        public float Alpha
        {
            get { return _curAlpha; }
            set { _curAlpha = value; }
        }

        public bool DoLerpAlpha
        {
            get { return _doLerpAlpha; }
            set { _doLerpAlpha = value; }
        }

        public float StartAlpha
        {
            get { return _startAlpha; }
            set { _startAlpha = value; }
        }

        public float EndAlpha
        {
            get { return _endAlpha; }
            set { _endAlpha = value; }
        }

        public bool AffectedByGravity
        {
            get { return _affectedByGravity; }
            set { _affectedByGravity = value; }
        }

        public bool FrozenPosition
        {
            get { return _frozenPosition; }
            set { _frozenPosition = value; }
        }

        public bool Additive
        {
            get { return _additive; }
            set { _additive = value; }
        }

        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }
        #endregion

        /// <summary>
        /// Shared by every particle; CollisionParticle reads it directly in its own update.
        /// </summary>
        protected static float _gravity = 0.45f;
    }
}
