/*
 * Names the single sword kind, IRON_SWORD, whose value is 0.
 */
namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    enum SwordType
    {
        IRON_SWORD
    }
}
