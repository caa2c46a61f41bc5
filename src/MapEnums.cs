/*
 * Map hostility, size and generator type, each starting with NULL as zero.
 */
namespace SpaceGame
{
    enum MapHostility
    {
        NULL,
        LIGHT,
        MEDIUM,
        HEAVY
    }

    enum MapSize
    {
        NULL,
        SMALL,
        MEDIUM,
        LARGE
    }

    enum MapGenType
    {
        NULL,
        NEW_EARTH,
        STARTING_ASTEROID,
        HEPHAESTUS
    }
}
