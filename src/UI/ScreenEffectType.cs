/*
 * Names screen effects: NULL is 0, the default, and DAMAGE is 1.
 */
namespace SpaceGame.UI
{
    enum ScreenEffectType
    {
        NULL, DAMAGE
    }
}
