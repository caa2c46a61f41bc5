/*
 * Defines the gem helmet item, giving HelmetArmor its texture and name, then setting its inventory
 * type and skin drawing.
 */
namespace SpaceGame.Entities.Items.Armor
{
    class GemHelmet : HelmetArmor
    {        
        private static string _itemName = "Gem Helmet";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.GEM_HELMET;
        private static string _textureName = "gem_helmet";

        public GemHelmet()
            : base(_textureName, _itemName)
        {
            // Assigned after the base constructor has run.
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true; // Gem needs skin drawn under it
        }
    }
}
