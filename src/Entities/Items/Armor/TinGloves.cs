/*
 * Tin gloves that give GloveArmor the "tin_glove" animation texture and name and set the
 * TIN_GLOVES inventory type.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class TinGloves : GloveArmor
    {
        private static string _armorPieceName = "Tin Gloves";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.TIN_GLOVES;
        private static string _itemAnimationTextureName = "tin_glove";
        public TinGloves() : base(_itemAnimationTextureName, _armorPieceName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
