using System;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Enum for the hair type.
    /// </summary>
    enum HairStyle
    {
        /// <summary>
        /// BALD means no hair drawn.
        /// </summary>
        BALD,
        SHORT
    }
}
