/*
 * Gloves of the gem set: a GloveArmor built from the gem_hand texture and the "Gem Gloves" name,
 * tagged with GEM_GLOVES.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class GemGloves : GloveArmor
    {
        private static string _armorPieceName = "Gem Gloves";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.GEM_GLOVES;
        private static string _itemAnimationTextureName = "gem_hand";

        public GemGloves() : base(_itemAnimationTextureName, _armorPieceName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
