/*
 * Defines the vintage mining helmet item: HelmetArmor receives its texture and name, and the
 * constructor sets its inventory type and turns on _drawSkinUnder.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class VintageMiningSuitHelmet : HelmetArmor {
        private static string _itemName = "Vintage Mining Helmet";
        private static InventoryItemType _itemType = InventoryItemType.VINTAGE_MINING_SUIT_HELMET;

        private static string _textureName = "vintage_mining_helmet";

        public VintageMiningSuitHelmet()
            : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true;
        }
    }
}
