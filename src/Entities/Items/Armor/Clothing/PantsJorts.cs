/*
 * Defines the Jorts pants item by passing fixed texture names to the PantsClothing constructor and
 * then setting its inventory item type. The thigh and lower-leg names are each passed twice, so
 * both pairs of leg parameters get the same values, and the lower-leg name is null.
 */
using SpaceGame.Entities.Items;// ItemAnimation

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class PantsJorts : PantsClothing
    {
        private static string _itemTextureName = "shorts_jorts";
        private static string _itemName = "Jorts";
        private static string _pelvisTextureName = "pants_jorts_pelvis";
        private static string _thighTextureName = "pants_jorts_upperleg";
        private static string _lowerLegTextureName = null;
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.PANTS_JORTS;

        public PantsJorts() : base(_itemTextureName, _itemName, _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
