/*
 * Names three covering styles stored in a byte, from NULL 0 to DIRT_PLANTED 2.
 */
namespace SpaceGame.Types
{
    public enum CoveringStyle : byte
    {
        NULL, GRASS, DIRT_PLANTED
    }
}
