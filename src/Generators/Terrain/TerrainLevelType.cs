/*
 * Names three terrain level kinds: NE_AIR 0, NE_DIRT_AND_STONE 1, NE_BLANK 2.
 */
using LibNoise;
using SpaceGame.Types;

namespace SpaceGame.Generators.Terrain
{
    enum TerrainLevelType { NE_AIR, NE_DIRT_AND_STONE, NE_BLANK }
}
