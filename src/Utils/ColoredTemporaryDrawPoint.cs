/*
 * Pairs a global position with a color; the constructor sets both public, writable fields.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Utils
{
    class ColoredTemporaryDrawPoint
    {
        public Vector2 _globalPosition;
        public Color _color;

        public ColoredTemporaryDrawPoint( Vector2 globalPosition, Color color )
        {
            _globalPosition = globalPosition;
            _color = color;
        }
    }
}
