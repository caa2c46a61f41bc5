/*
 * Iron gloves that hand the "iron_hand" animation texture and the display name to GloveArmor and
 * set the IRON_GLOVES inventory type.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class IronGloves : GloveArmor
    {
        private static string _armorPieceName = "Iron Gloves";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.IRON_GLOVES;
        private static string _itemAnimationTextureName = "iron_hand";
        public IronGloves() : base(_itemAnimationTextureName, _armorPieceName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
