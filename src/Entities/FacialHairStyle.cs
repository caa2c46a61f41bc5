using System;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Enum for the facial hair style.
    /// </summary>
    enum FacialHairStyle
    {
        /// <summary>
        /// BALD means no facial hair.
        /// </summary>
        BALD,
        BEARDSTACHE
    }
}
