/*
 * Draws the drag handle of a scroll bar from the UI sprite sheet that the constructor loads. The
 * handle is placed at its parent's position plus a local offset, so the owner moves it by changing
 * LocalPosition. Width and Height read and write the source rectangle directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI
{
    class ScrollDragButton
    {
        private Texture2D _texture;
        private Rectangle _spriteBounds;

        private Vector2 _localPosition;

        public ScrollDragButton()
        {
            _texture = ContentHandler.GetTexture("SpriteSheets/UISpriteSheet_new");
            _spriteBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/UISpriteSheetMap_new", "bar_slider");
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            // Drawn at the sprite's native size with no tint, so its on-screen size equals Width
            // by Height.
            spriteBatch.Draw(_texture, new Vector2(parentPosition.X + LocalX, parentPosition.Y + LocalY), _spriteBounds, Color.White);
        }

        #region Getters & Setters

        /// <summary>
        /// Offset relative to the position that the parent passes to Draw, not a screen position.
        /// </summary>
        public Vector2 LocalPosition
        {
            get
            {
                return _localPosition;
            }

            set
            {
                _localPosition = value;
            }
        }

        public float LocalX
        {
            get
            {
                return _localPosition.X;
            }

            set
            {
                _localPosition.X = value;
            }
        }

        public float LocalY
        {
            get
            {
                return _localPosition.Y;
            }

            set
            {
                _localPosition.Y = value;
            }
        }

        public int Width
        {
            get
            {
                return _spriteBounds.Width;
            }

            // Changes the source rectangle, which changes how much of the sheet is drawn instead
            // of scaling the image.
            set
            {
                _spriteBounds.Width = value;
            }
        }

        public int Height
        {
            get
            {
                return _spriteBounds.Height;
            }

            set
            {
                _spriteBounds.Height = value;
            }
        }

        #endregion
    }
}
