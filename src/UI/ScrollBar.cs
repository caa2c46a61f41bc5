using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI
{
    /// <summary>
    /// Scroll bar of a text box: a thumb that slides along a track. Everything is in the owner's
    /// local pixels. ScrollPercent is 0 with the thumb at the top of the track and 1 at the
    /// bottom; the owner either sets it from its text position (Update) or reads it while the
    /// thumb is dragged.
    /// </summary>
    class ScrollBar
    {
        /// <summary>
        /// The whole bar, which takes presses.
        /// </summary>
        private Rectangle _bounds;
        /// <summary>
        /// The part of the bar the thumb travels along.
        /// </summary>
        private Rectangle _scrollBounds;

        private ScrollDragButton _dragButton;

        private bool _dragging;
        /// <summary>
        /// Distance from the thumb's top to the point where it was grabbed, so the thumb does not
        /// jump under the mouse when a drag starts.
        /// </summary>
        private float _grabOffsetY;
        private float _scrollPercent;

        public ScrollBar(Rectangle bounds, Rectangle scrollBounds)
        {
            _bounds = bounds;
            _scrollBounds = scrollBounds;

            _dragButton = new ScrollDragButton();
            _dragButton.LocalX = _scrollBounds.X + _scrollBounds.Width / 2 - _dragButton.Width / 2;
            SetThumbFromPercent();
        }

        /// <summary>
        /// Follows the owner's scroll position. A value outside 0 to 1, or not a number (a text
        /// that fits its box gives 0 / 0), keeps the thumb at the nearer end.
        /// </summary>
        public void Update(float scrollPercent)
        {
            _scrollPercent = Clamp(scrollPercent);
            SetThumbFromPercent();
        }

        /// <summary>
        /// A press on the thumb grabs it where it was pressed; a press elsewhere on the bar centres
        /// the thumb on the press and grabs it there.
        /// </summary>
        public void MouseDown(float localX, float localY)
        {
            if (localY > _dragButton.LocalY && localY < _dragButton.LocalY + _dragButton.Height)
            {
                _grabOffsetY = localY - _dragButton.LocalY;
            }
            else
            {
                _grabOffsetY = _dragButton.Height / 2;
            }
            _dragging = true;
            Drag(localX, localY);
        }

        public void MouseUp()
        {
            _dragging = false;
        }

        /// <summary>
        /// Moves the thumb with the mouse, kept inside the track, and recomputes the percentage.
        /// </summary>
        public void Drag(float localX, float localY)
        {
            float travel = _scrollBounds.Height - _dragButton.Height;
            if (travel <= 0)
            {
                _scrollPercent = 0;
            }
            else
            {
                _scrollPercent = Clamp((localY - _grabOffsetY - _scrollBounds.Y) / travel);
            }
            SetThumbFromPercent();
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            _dragButton.Draw(spriteBatch, parentPosition);
        }

        private void SetThumbFromPercent()
        {
            float travel = _scrollBounds.Height - _dragButton.Height;
            if (travel < 0)
            {
                travel = 0;
            }
            _dragButton.LocalY = (int)(_scrollBounds.Y + _scrollPercent * travel);
        }

        private static float Clamp(float percent)
        {
            if (float.IsNaN(percent) || percent < 0)
            {
                return 0;
            }
            if (percent > 1)
            {
                return 1;
            }
            return percent;
        }

        public bool Dragging
        {
            get { return _dragging; }
        }

        public float ScrollPercent
        {
            get { return _scrollPercent; }
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
        }
    }
}
