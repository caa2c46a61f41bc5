/*
 * Helmet item that passes its texture and display name to HelmetArmor, then sets its inventory
 * item type and turns on _drawSkinUnder.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class PatchworkHelmet : HelmetArmor
    {
        private static string _itemName = "Patchwork Helmet";
        private static InventoryItemType _itemType = InventoryItemType.PATCHWORK_HELMET;
        private static string _textureName = "patchwork_helmet";

        public PatchworkHelmet() : 
            base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true;
        }
    }
}
