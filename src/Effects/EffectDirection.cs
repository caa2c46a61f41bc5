/*
 * Four facing directions for effects, starting with up at zero.
 */
namespace SpaceGame.Effects
{
    enum EffectDirection
    {
        DIRECTION_FACING_UP,
        DIRECTION_FACING_DOWN,
        DIRECTION_FACING_LEFT,
        DIRECTION_FACING_RIGHT
    }
}
