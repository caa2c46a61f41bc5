/*
 * Holds a start and an end point that callers can read and replace, plus a public _alpha that
 * starts at 1. The class does no geometry itself; callers work with the two points directly.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Utils
{
    //Represents a two vertex shortlines
    class LineSegment
    {
        private Vector2 _startPoint;
        private Vector2 _endPoint;

        public float _alpha = 1f;

        public LineSegment(Vector2 startPoint, Vector2 endPoint) {
            _startPoint = startPoint;
            _endPoint = endPoint;
        }

        public Vector2 StartPoint {
            set { _startPoint = value; }
            get { return _startPoint; }
        }

        public Vector2 EndPoint {
            set { _endPoint = value; }
            get { return _endPoint; }
        }
    }
}
