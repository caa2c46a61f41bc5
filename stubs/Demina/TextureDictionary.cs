// Stand-in for the Demina 2D skeletal animation runtime (README, stubs/): a texture sheet and the
// named regions in it.
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Demina
{
    /// <summary>
    /// Named regions of one texture. The texture itself loads on first use, through the content
    /// manager that loaded the dictionary.
    /// </summary>
    public class TextureDictionary
    {
        readonly ContentManager _contentManager;
        readonly string _textureAsset;
        Texture2D _texture;

        public TextureDictionary(ContentManager contentManager, string textureAsset)
        {
            _contentManager = contentManager;
            _textureAsset = textureAsset;
        }

        public Dictionary<string, TextureBounds> TextureCollection = new Dictionary<string, TextureBounds>();

        public Texture2D Texture
        {
            get
            {
                if (_texture == null)
                    _texture = _contentManager.Load<Texture2D>(_textureAsset);
                return _texture;
            }
        }
    }

    /// <summary>
    /// A region of a texture and the point in it (relative to the region) that a bone pivots on.
    /// </summary>
    public class TextureBounds
    {
        public Rectangle Location;
        public Vector2 Origin;
    }
}
