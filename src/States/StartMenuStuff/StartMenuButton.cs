using Microsoft.Xna.Framework;

namespace SpaceGame.States.StartMenuStuff
{
    /// <summary>
    /// One labelled button in the left column of the start and pause menus. The owning state does
    /// all drawing and animation; the button only keeps its place, its label and the two animated
    /// values, and answers hit tests against the holder sprite's size.
    /// </summary>
    class StartMenuButton
    {
        public string _label;
        /// <summary>
        /// Measured size of the label: X is the width and Y the height.
        /// </summary>
        public Vector2 _labelBounds;
        public Vector2 _position;
        public bool _available = true;

        /// <summary>
        /// Pixels cropped off the holder's left side: 0 while highlighted, 6 at rest. Buttons start
        /// at rest.
        /// </summary>
        public float _shrinkAmount = 6;
        public float _glowAlpha;

        private Rectangle _holderBounds;

        public StartMenuButton(string label, Vector2 labelBounds, Vector2 position, Rectangle holderBounds)
        {
            _label = label;
            _labelBounds = labelBounds;
            _position = position;
            _holderBounds = holderBounds;
        }

        /// <summary>
        /// Strict comparisons, so a point on the holder's edge is outside.
        /// </summary>
        public bool IsAtPoint(Vector2 position)
        {
            return position.X > _position.X && position.X < _position.X + _holderBounds.Width &&
                position.Y > _position.Y && position.Y < _position.Y + _holderBounds.Height;
        }
    }
}
