using System;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Enum for the hair color.
    /// </summary>
    enum HairColor
    {
        /// <summary>
        /// Values are positional; add new colors at the end.
        /// </summary>
        AUBURN,
        BLACK,
        BLONDE,
        BROWN,
        DARKBROWN,
        GREY,
        RED,
        WHITE,
    }
}
