/*
 * Numbers fourteen armor slots from HEAD = 1 to BELT = 14, so 0 has no name.
 */
namespace SpaceGame.Entities.Items.Armor
{
    enum ArmorAttachmentSlot
    {
        HEAD = 1, TORSO, WAIST, ARMS, HANDS, LEGS, FEET, BACK, GADGET, HAT, SHIRT, PANTS, SHOES, BELT
    }
}
