
namespace SpaceGame
{
    /// <summary>
    /// Backed by a byte, so every value must stay within 0 to 255; the numbering has gaps.
    /// </summary>
    public enum TileType : byte
    {
        
        TILE_AIR = 0,
        TILE_DIRT = 2,
        TILE_STONE = 3,
        TILE_SAND = 13,
        TILE_GRANITE = 14,
        TILE_SLATE = 15,
        TILE_QUARTZITE = 16,
        TILE_MARBLE = 17,
        TILE_ASTEROID_ROCK = 19,

        //Tech - primary prefab related tile + trait tile.
        TILE_ELEVATOR_TOP_RIGHT_DEACTIVATED = 103,
        TILE_ELEVATOR_TOP_RIGHT_ACTIVATED = 104,
        TILE_ELEVATOR_SHAFT_RIGHT_DEACTIVATED = 105,
        TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED = 106,
    }

    /// <summary>
    /// Int-backed enum for tile ids above the byte range, starting at 300.
    /// </summary>
    public enum TileTypeInt
    {
        TILE_XENOSTONE = 300,
        TILE_ALIEN_BLOCK_0 = 304,
        TILE_ALIEN_BLOCK_1 = 305,
        TILE_ALIEN_BLOCK_2 = 306,
        TILE_ALIEN_BLOCK_3 = 307,
        TILE_ALIEN_BLOCK_4 = 308,
        TILE_ALIEN_BLOCK_5 = 309,
    }

    /// <summary>
    /// Tile ids by the ground that they spray when hit; grass grows as a covering on dirt.
    /// </summary>
    public enum TileID
    {
        DIRT_COVERING = TileType.TILE_DIRT,
        GRASS_COVERING = TileType.TILE_DIRT,
        STONE_COVERING = TileType.TILE_STONE,
    }
}
