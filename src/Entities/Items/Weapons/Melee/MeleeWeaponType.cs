/*
 * Names four melee weapon families, from AXE 0 to SPEAR 3.
 */
namespace SpaceGame.Entities.Items.Weapons.Melee
{
    enum MeleeWeaponType
    {
        AXE, PICK, SWORD, SPEAR
    }
}
