/*
 * Names a weapon's primary, secondary and critical attacks, numbered 0 to 2.
 */
namespace SpaceGame.Entities.HeldItems
{
    enum WeaponAction
    {
        PRIMARY_ATTACK,
        SECONDARY_ATTACK,
        CRITICAL_ATTACK
    }
}
