/*
 * Sword that sets its name and IRON_SWORD item type when built; when equipped it runs the base
 * Sword handling first, then hides three back-arm parts.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class IronSword : Sword
    {
        public IronSword() : base("Iron Sword", "sword_iron", "sword_iron", "sword") 
        {
            Name = "Iron Sword";
            NewInventoryItemType = InventoryItemType.IRON_SWORD;
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);

            hide("backUpperarm");
            hide("backForearm");
            hide("backHand");
        }
    }
}
