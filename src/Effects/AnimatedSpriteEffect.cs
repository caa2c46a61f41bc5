/*
 * Base for effects that jump between sprite frames at random. Update counts a timer down and picks
 * a new index into _spriteBounds each time the timer runs out. Subclasses fill the frames in
 * LoadContent and do the drawing in their Draw overrides.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame.Effects
{
    class AnimatedSpriteEffect
    {
        
        protected Texture2D _texture;
        
        protected float _curTime;
        protected int _spriteIndex;
        protected int _lastSpriteIndex;

        protected List<Rectangle> _spriteBounds = new List<Rectangle>();
        protected float _switchTime = 75;

        public AnimatedSpriteEffect()
        {
            // The subclass's LoadContent runs before the subclass constructor body, so overrides
            // can rely only on field initializers.
            this.LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
            _curTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_curTime <= 0)
            {
                // Carries the overshoot into the next period: with _switchTime 75 and _curTime at
                // -5, the next switch comes after 70 ms.
                _curTime = _switchTime + _curTime;
                // On entry the two indices are equal, so the loop keeps drawing until it gets a
                // frame that differs from the one shown.
                while (_lastSpriteIndex == _spriteIndex)
                {
                    _spriteIndex = MathUtils.random.Next(0, _spriteBounds.Count);
                }

                _lastSpriteIndex = _spriteIndex;
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale, Color color)
        {
        }
    }
}
