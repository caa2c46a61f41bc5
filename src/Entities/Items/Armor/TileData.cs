using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SignsOfLife.XML;

namespace SpaceGame.Entities.Items.Armor
{
    /// <summary>
    /// The game data for one tile id, as Config hands it out: how the tile looks, how it behaves
    /// in the world, and what breaking it yields. Every Tile of this id shares one instance.
    /// </summary>
    class TileData
    {
        public TileData(int id, int density, Rectangle[] spriteBounds, bool hasFringe, bool upThrough)
        {
            ID = id;
            Density = density;
            SpriteBounds = spriteBounds;
            HasFringe = hasFringe;
            UpThrough = upThrough;
            // A tile drops its own block unless the data names another one.
            DropId = id;
            Drops = new List<TileDrop>();
        }

        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Resistance to digging and burning; a BurningTile heats by power / Density.
        /// </summary>
        public int Density { get; set; }

        /// <summary>
        /// Source rectangles on the compiled tile sheet, one per look. Each new Tile picks one of
        /// them; the first is the one shown while placing a block. A stretching tile has a single
        /// rectangle several tiles wide and high.
        /// </summary>
        public Rectangle[] SpriteBounds { get; set; }

        /// <summary>
        /// Texture, texture map and map entry for the block item that carries this tile.
        /// </summary>
        public string TexturePath { get; set; }
        public string TextureMapPath { get; set; }
        public string ItemTextureName { get; set; }

        /// <summary>
        /// Fringes are the strips a tile spreads over its open or lower-priority neighbours: a
        /// centre piece, an edge piece where the run of same tiles ends, and a single piece for a
        /// lone tile. Where two fringed tiles meet, the higher FringePriority spreads.
        /// </summary>
        public bool HasFringe { get; set; }
        public int FringePriority { get; set; }
        public Rectangle CenterFringeBounds { get; set; }
        public Rectangle EdgeFringeBounds { get; set; }
        public Rectangle SingleFringeBounds { get; set; }

        /// <summary>
        /// Drop-through platform: the player can jump up through it and drop down by holding down.
        /// </summary>
        public bool UpThrough { get; set; }

        /// <summary>
        /// A ramp: unflipped it rises to the right, flipped to the left.
        /// </summary>
        public bool IsSlope { get; set; }

        /// <summary>
        /// The sprite spans several tiles and each tile draws its own part of it (see
        /// Tile.DrawStretch), so large patterns do not repeat every tile.
        /// </summary>
        public bool Stretches { get; set; }

        /// <summary>
        /// Drawn in the pass behind the player and foreground items instead of with the other
        /// tiles.
        /// </summary>
        public bool DrawBehindEntities { get; set; }

        /// <summary>
        /// The block goes into the modifiable background layer when placed.
        /// </summary>
        public bool IsBackground { get; set; }

        public bool CanPickUp { get; set; }
        public bool CanRotate { get; set; }
        public bool CanFlip { get; set; }

        /// <summary>
        /// Tile id of the block item dropped on breaking; defaults to this tile's own id.
        /// </summary>
        public int DropId { get; set; }

        /// <summary>
        /// Extra item drops, each rolled on its own when the tile breaks. Any success replaces the
        /// block and ore drops.
        /// </summary>
        public List<TileDrop> Drops { get; set; }
    }
}
