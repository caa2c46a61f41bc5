/*
 * Names eight skin colors in alphabetical order, from BROWN 0 to YELLOW 7.
 */
namespace SpaceGame.Entities
{
    enum SkinColor
    {
        BROWN,
        DARK,
        FAIR,
        OCHRE,
        PALE,
        PINK,
        TAN,
        YELLOW
    }
}
