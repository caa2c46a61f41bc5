/*
 * Holds a mutable pair of integer coordinates.
 */
namespace SpaceGame.Utils
{
    class IntPoint
    {
        public int X;
        public int Y;

        public IntPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
