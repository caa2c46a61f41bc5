using Microsoft.Xna.Framework;

namespace SpaceGame.UI
{
    /// <summary>
    /// An arrow button at one end of a text box's scroll bar. It has no sprite of its own (the
    /// owner draws the arrows); it is only the area, in the owner's local pixels, that TextBox
    /// tests presses against.
    /// </summary>
    class ScrollButton
    {
        public Rectangle _bounds;

        public ScrollButton(Rectangle bounds)
        {
            _bounds = bounds;
        }
    }
}
