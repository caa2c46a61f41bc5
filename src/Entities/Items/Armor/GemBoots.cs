/*
 * Boots of the gem set: a BootArmor built from the gem_boot texture and the "Gem Boots" name,
 * tagged with GEM_BOOTS.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class GemBoots : BootArmor
    {
        private static string _itemName = "Gem Boots";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.GEM_BOOTS;
        private static string _textureName = "gem_boot";

        public GemBoots() : base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
