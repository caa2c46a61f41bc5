/*
 * Names four ammunition kinds, flares and arrows, numbered 0 to 3.
 */
namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
    enum AmmoType
    {
        FLARE, EAT_IT_FLARE, STEEL_ARROW, WOOD_ARROW
    }
}
