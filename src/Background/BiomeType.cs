/*
 * Names the biome kinds, with NULL first as value zero.
 */
namespace SpaceGame.Background
{
    enum BiomeType
    {
        NULL,
        WOODLAND,
        DESERT,
        LUSH,
        ASTEROID
    }
}
