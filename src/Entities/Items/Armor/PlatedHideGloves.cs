/*
 * Defines the plated hide gloves as glove armor, with a texture name and display name passed to
 * the base and the inventory item type set afterwards.
 */
using System;
using SpaceGame.Entities.Items;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class PlatedHideGloves : GloveArmor
    {
        private static String _armorPieceName = "Plated Hide Gloves";
        private static InventoryItemType _itemType = InventoryItemType.PLATED_HIDE_GLOVES;
        private static String _itemAnimationTextureName = "plated_hide_gloves";

        public PlatedHideGloves() : base(_itemAnimationTextureName, _armorPieceName) {
            this.NewInventoryItemType = _itemType;
        }
    }
    
}
