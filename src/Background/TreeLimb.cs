using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame.Background
{
    /// <summary>
    /// A branch growing out of a tree segment, carrying a leaf cluster at its tip. Its rotation is
    /// in degrees from straight up, like the segments'.
    /// </summary>
    class TreeLimb
    {
        public TreeSegment _treeSegment;
        public Vector2 _basePosition;
        public float _rotation;
        public float _rotationRad;
        public float _length;

        public TreeLimb(TreeSegment treeSegment, Vector2 basePosition, float rotation, float length)
        {
            _treeSegment = treeSegment;
            _basePosition = basePosition;
            _rotation = rotation;
            _rotationRad = (float)GeomUtils.DegreeToRadian(rotation);
            _length = length;
        }

        public Vector2 GetTipPosition()
        {
            return _basePosition + Tree.GetUpDirection(_rotationRad) * _length;
        }
    }
}
