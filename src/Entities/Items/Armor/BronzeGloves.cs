/*
 * Defines the bronze gloves armor piece: the GloveArmor base gets its name and hand animation
 * texture, and the constructor tags the item with its inventory type.
 */
using SpaceGame.Items;
using SpaceGame;

namespace SpaceGame.Entities.Items.Armor
{
    class BronzeGloves : GloveArmor
    {
        private static string _armorPieceName = "Bronze Gloves";
        private static InventoryItemType _itemType = InventoryItemType.BRONZE_GLOVES;

        private static string _itemAnimationTextureName = "bronze_hand";

        public BronzeGloves() : base(_itemAnimationTextureName, _armorPieceName) {
            NewInventoryItemType = _itemType;
        }

    }
}
