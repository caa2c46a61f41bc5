/*
 * Holds a bone name and a Vector2 offset as plain settable properties with no validation. The
 * string is null and the offset is zero until they are assigned.
 */
using Microsoft.Xna.Framework;// Vector2
using Microsoft.Xna.Framework.Graphics;// Texture2D

namespace SpaceGame.Entities
{
    class BoneCollisionPoint
    {
        private string _boneName;
        private Vector2 _collisionPointTextureOffset;

        public string BoneName
        {
            get { return _boneName; }
            set { _boneName = value; }
        }

        public Vector2 CollisionPointTextureOffset
        {
            get { return _collisionPointTextureOffset; }
            set { _collisionPointTextureOffset = value; }
        }
    }
}
