/*
 * Names the single bow kind, WOOD_BOW, whose value is 0.
 */
namespace SpaceGame.Entities.Items.Weapons.Bows
{
    enum BowType
    {
        WOOD_BOW
    }
}
