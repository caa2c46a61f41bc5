/*
 * Holds layout settings for a container view: a texture name, an item bounds rectangle, and a
 * circular close button given by its centre and radius.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.XML
{
    class ContainerConfigData
    {
        private string _textureName;
        private Rectangle _itemBounds;
        private Vector2 _closeButtonCenter;
        /// <summary>
        /// Together with CloseButtonCenter, this describes the close button as a circle.
        /// </summary>
        private float _closeButtonRadius;

        /// <summary>
        /// Stores the values as given, with no checks; every property can be replaced afterwards
        /// through its setter.
        /// </summary>
        public ContainerConfigData(string textureName, Rectangle itemBounds, Vector2 closeButtonCenter, float closeButtonRadius)
        {
            _textureName = textureName;
            _itemBounds = itemBounds;
            _closeButtonCenter = closeButtonCenter;
            _closeButtonRadius = closeButtonRadius;
        }

        public string TextureName
        {
            get { return _textureName; }
            set { _textureName = value; }
        }

        public Rectangle ItemBounds
        {
            get { return _itemBounds; }
            set { _itemBounds = value; }
        }

        public Vector2 CloseButtonCenter
        {
            get { return _closeButtonCenter; }
            set { _closeButtonCenter = value; }
        }

        public float CloseButtonRadius
        {
            get { return _closeButtonRadius; }
            set { _closeButtonRadius = value; }
        }
    }
}
