/*
 * Declares an empty class whose only member is a public parameterless constructor.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Utils
{
    class Enums
    {
        public Enums() { }
    }
}
