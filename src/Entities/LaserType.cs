/*
 * Names five laser colors, from RED 0 to YELLOW 4.
 */
namespace SpaceGame.Entities
{
    enum LaserType
    {
        RED, CYAN, GREEN, WHITE, YELLOW
    }
}
