using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.XML {
    /// <summary>
    /// Sprite data for one kind of bush leaf cluster; clusters are drawn rotated and scaled around
    /// Origin, which is placed on a limb tip of the trunk.
    /// </summary>
    class BushLeafClusterData {

        private int _id;
        private Texture2D _spriteSheet;
        private Rectangle _spriteBounds;
        private Vector2 _origin;

        public int ID {
            get { return _id; }
            set { _id = value; }
        }
        public Texture2D SpriteSheet {
            get { return _spriteSheet; }
            set { _spriteSheet = value; }
        }
        public Rectangle SpriteBounds {
            get { return _spriteBounds; }
            set { _spriteBounds = value; }
        }
        public Vector2 Origin {
            get { return _origin; }
            set { _origin = value; }
        }
    }
}
