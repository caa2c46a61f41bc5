using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Types;
using SpaceGame.Utils;

namespace SpaceGame
{
    /// <summary>
    /// One placed tile in a map layer. What it is and how it behaves comes from its shared
    /// TileData; the tile itself holds only what differs per cell: covering, ore overlay, flip,
    /// rotation and which of the data's looks it shows.
    /// </summary>
    class Tile
    {
        /// <summary>
        /// Crack stages drawn over a damaged tile run from 3 down to 1; a whole tile has 4.
        /// </summary>
        private const int FULL_HEALTH = 4;

        private TileData _tileData;
        private Rectangle _spriteBounds;
        private int _health = FULL_HEALTH;
        private CoveringType _coveringType = CoveringType.NULL;
        private OverlayType _overlayType = OverlayType.NULL;

        /// <summary>
        /// Mirrors the tile horizontally. Paired pieces such as elevator parts also use it to tell
        /// the left piece from the right one.
        /// </summary>
        public bool _flipped = false;
        /// <summary>
        /// Quarter turns clockwise, 0 to 3.
        /// </summary>
        public byte _rotByte = 0;
        public bool _flipOverlayX = false;
        public bool _flipOverlayY = false;

        public Tile(TileData tileData)
        {
            _tileData = tileData;
            // Tiles with several looks pick one at random, so a wall of one type does not repeat
            // the same sprite.
            Rectangle[] looks = tileData.SpriteBounds;
            _spriteBounds = looks.Length == 1 ? looks[0] : looks[MathUtils.random.Next(looks.Length)];
        }

        public TileData TileData
        {
            get { return _tileData; }
        }

        public int TileID
        {
            get { return _tileData.ID; }
        }

        public Rectangle SpriteBounds
        {
            get { return _spriteBounds; }
        }

        public int Health
        {
            get { return _health; }
        }

        public CoveringType CoveringType
        {
            get { return _coveringType; }
            set { _coveringType = value; }
        }

        public OverlayType OverlayType
        {
            get { return _overlayType; }
            set { _overlayType = value; }
        }

        public bool HasFringe
        {
            get { return _tileData.HasFringe; }
        }

        public int FringePriority
        {
            get { return _tileData.FringePriority; }
        }

        public bool UpThrough
        {
            get { return _tileData.UpThrough; }
        }

        public bool DrawBehindEntities
        {
            get { return _tileData.DrawBehindEntities; }
        }

        public bool IsSlope
        {
            get { return _tileData.IsSlope; }
        }

        public int GetDensity()
        {
            return _tileData.Density;
        }

        /// <summary>
        /// Whether the tile at (tileX, tileY) acts as a ramp: it must be a slope tile with an open
        /// cell above it. A ramp buried under another tile is a solid block.
        /// </summary>
        public bool DetermineIfIsSlope(Map map, DynamicEntity entity, int xDirection, int tileX, int tileY)
        {
            return IsSlope && map.GetTileUnsafe(tileX, tileY - 1) == null;
        }

        /// <summary>
        /// Gives an ore overlay a random mirror on each axis, so neighbouring ore tiles do not show
        /// the same pattern. The flips are not saved; a reloaded chunk rolls new ones.
        /// </summary>
        public void HandleOverlay()
        {
            if (_overlayType != OverlayType.NULL)
            {
                _flipOverlayX = MathUtils.random.Next(2) == 0;
                _flipOverlayY = MathUtils.random.Next(2) == 0;
            }
        }

        /// <summary>
        /// Draws this cell's part of a sprite that spans several tiles. The part is picked by the
        /// tile's column and row, so for a sprite 4 tiles wide the columns 0, 4, 8 and so on show
        /// its left quarter. The column is wrapped first, because the map repeats horizontally.
        /// </summary>
        public void DrawStretch(ref SpriteBatch spriteBatch, ref Texture2D tileSheet, Map map, int tileLocX, int tileLocY, float drawX, float drawY)
        {
            int tilesWide = _spriteBounds.Width / Map.TILE_WIDTH;
            int tilesHigh = _spriteBounds.Height / Map.TILE_HEIGHT;
            int column = MathUtils.LoopInt(map.GetNumCols(), tileLocX) % tilesWide;
            int row = tileLocY % tilesHigh;

            Rectangle part = new Rectangle(_spriteBounds.X + column * Map.TILE_WIDTH, _spriteBounds.Y + row * Map.TILE_HEIGHT, Map.TILE_WIDTH, Map.TILE_HEIGHT);
            spriteBatch.Draw(tileSheet, new Vector2(drawX, drawY), part, Color.White);
        }
    }
}
