/*
 * A light source fixed in place. It keeps a color, a range in tiles and a square bounding box in
 * pixels, and answers box-overlap and point-in-range queries. The box and the lighting buffer are
 * sized once in the constructor. GetLightingData hands out that buffer. The public light map
 * fields and the processing and dirty flags are left for other code to fill and read; nothing here
 * sets them apart from the initial dirty value.
 */
using System;
using SpaceGame.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities
{
    class StaticLightSource : Entity
    {
        private static String _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        private static String _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        private Texture2D _texture;
        /// <summary>
        /// Measured in tiles; _maxRect and IsPointWithin multiply it by the tile width.
        /// </summary>
        private float _range; //tiles
        private Color _color;

        private byte[,] _lightingData;

        private Rectangle _maxRect;

        public int _lightMapStartX;
        public int _lightMapTileStartX;
        public int _lightMapStartY;
        public int _lightMapTileStartY;
        public int _lightMapWidth;
        public int _lightMapTileWidth;
        public int _lightMapHeight;
        public int _lightMapTileHeight;
        public byte[,] _lightMap;

        public bool _processing;
        public bool _dirty = true;
        public StaticLightSource(float x, float y, int width, int height, float range, Color color)
            : base(x, y, width, height)
        {
            _range = range;
            _color = color;
            _texture = ContentHandler.GetTexture(_compiledTexturePath);

            int lightingSize = (int)(_range / Map.TILE_WIDTH * Map._lightingSubdivisions);
            _lightingData =  new byte[lightingSize, lightingSize];

            // Turns the tile range into pixels, e.g. a range of 5 with a tile width of 16 gives 80
            // pixels.
            float pixelRange = _range * Map.TILE_WIDTH;
            // A square centred on the constructor's position with side twice the pixel range (160
            // in the example above). It is never rebuilt, so moving the entity or setting
            // TileRange later leaves this box as it was, while IsPointWithin uses the current
            // range.
            _maxRect = new Rectangle((int)(x - pixelRange), (int)(y - pixelRange), (int)(pixelRange * 2), (int)(pixelRange * 2));
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

        }

        public void CalculateLighting()
        {
        }

        public bool IntersectsRect(Rectangle rect)
        {
            // A coarse test against the square box only, not against the range distance used by
            // IsPointWithin.
            if (_maxRect.Intersects(rect))
                return true;
            return false;
        }

        public bool IsPointWithin(Vector2 point)
        {
            // Checks against range times the tile width, the same scale as _maxRect.
            if (GeomUtils.isWithin(point.X, point.Y, X, Y, _range * Map.TILE_WIDTH))
                return true;
            return false;
        }

        public float TileRange
        {
            // Changes only the value used by IsPointWithin; the box and the lighting buffer keep
            // the sizes computed from the constructor's range.
            set { _range = value; }
            get { return _range; }
        }

        public Color Color
        {
            set { _color = value; }
            get { return _color; }
        }

        public byte[,] GetLightingData()
        {
            // Returns the array itself, so anything a caller writes into it changes this source's
            // data.
            return _lightingData;
        }
    }
}
