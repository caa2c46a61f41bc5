/*
 * Names four compass directions plus NULL, which is 0 and so the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Utils
{
    enum Direction
    {
        NULL, NORTH, SOUTH, EAST, WEST
    }
}
