/*
 * Names the single spear kind, IRON_SPEAR, whose value is 0.
 */
namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    enum SpearType
    {
        IRON_SPEAR
    }
}
