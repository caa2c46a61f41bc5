/*
 * Defines the copper gloves item. The GloveArmor constructor gets the texture and piece names, and
 * then the inventory item type is set.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class CopperGloves : GloveArmor
    {
        private static string _armorPieceName = "Copper Gloves";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.COPPER_GLOVES;
        private static string _itemAnimationTextureName = "copper_hand";

        public CopperGloves()
            : base(_itemAnimationTextureName, _armorPieceName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
