/*
 * Names database kinds: NULL is 0, the default, and UNIVERSE is 1.
 */
namespace SpaceGame.IO
{
    enum DBType
    {
        NULL, UNIVERSE
    }
}
