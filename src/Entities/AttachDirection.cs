/*
 * Attach sides, where NONE aliases NULL, so both equal zero.
 */
namespace SpaceGame.Entities
{
    enum AttachDirection
    {
        NULL,
        NONE = NULL,
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
        BACKGROUND,
        CENTER
    }
}
