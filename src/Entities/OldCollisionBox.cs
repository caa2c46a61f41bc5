/*
 * Keeps a rectangle relative to an entity, recomputes its X from the entity's animation offset and
 * facing, tests points against it and draws it as a translucent overlay. Update must run before
 * the hit test or Draw, since both read the X it sets; Y and size never change.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;

namespace SpaceGame.Entities
{
    class OldCollisionBox
    {
        /// <summary>
        /// Constructor rectangle, left unchanged so that each Update recomputes X from it rather
        /// than from the previous result.
        /// </summary>
        protected Rectangle _box;
        protected Rectangle _adjustedBox;
        protected static Matrix flipMatrix = Matrix.CreateScale(-1, 1, 1);

        public int LocalX { get { return _adjustedBox.X; } }
        public int LocalY { get { return _adjustedBox.Y; } }
        public int Width { get { return _adjustedBox.Width; } }
        public int Height { get { return _adjustedBox.Height; } }

        public OldCollisionBox(Rectangle box)
        {
            _box = box;
            _adjustedBox = box;
        }

        public void Update(LivingEntity livingEntity)
        {
            // Flip box if flipped
            if (livingEntity.isFlipped)
            {
                // Example: box X 4, width 10 and animation offset 2 give 12, which the negating
                // scale turns into X = -12. Unflipped, the same box gives 6.
                Vector2 offset = new Vector2(_box.X - livingEntity._animationOffsetX + _box.Width, _box.Y);
                offset = Vector2.Transform(offset, flipMatrix);
                _adjustedBox.X = (int)Math.Floor(offset.X);
            }
            else
            {
                _adjustedBox.X = _box.X + livingEntity._animationOffsetX;
            }
        }

        public bool isEntityColliding(Entity parentEntity, int checkX, int checkY)
        {
            // Strict comparisons, so a point exactly on an edge does not count as a hit.
            if (checkX > parentEntity.X + _adjustedBox.X && checkX < parentEntity.X +_adjustedBox.X + _box.Width &&
                checkY > parentEntity.Y + _adjustedBox.Y && checkY < parentEntity.Y + _adjustedBox.Y + _box.Height)
                return true;
            
            return false;
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D entitySpriteSheet, Vector2 screenGameFieldPosition, Entity parentEntity)
        {
            Color hitboxColor = Color.White;
            hitboxColor.A = 64;

            // Stretches one 1x1 texel over the box in screen space. Alpha 64 keeps it translucent.
            spriteBatch.Draw(entitySpriteSheet,
                        new Rectangle((int)Math.Floor(parentEntity.X - screenGameFieldPosition.X + _adjustedBox.X),
                            (int)Math.Floor(parentEntity.Y - screenGameFieldPosition.Y + _adjustedBox.Y), _adjustedBox.Width,
                            _adjustedBox.Height),
                        new Rectangle(1, 173, 1, 1),
                        hitboxColor,
                        0,
                        new Vector2(0, 0),
                        SpriteEffects.FlipHorizontally,
                        0f);
        }
    }
}
