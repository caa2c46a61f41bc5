/*
 * Entity with position and size that carries a dead flag, readable through the public field or the
 * IsDead property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Plants
{
    class Plant: Entity
    {
        public bool _isDead = false;

        public Plant(float x, float y, int width, int height) : base(x, y, width, height)
        {
            
        }
        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }
    }
}
