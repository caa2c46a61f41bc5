/*
 * Defines the orange jumpsuit pants item. It passes its icon, pelvis, thigh and lower-leg texture
 * names to PantsClothing, and the thigh and lower-leg names each fill two argument slots. It then
 * sets its inventory type.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;


namespace SpaceGame.Entities.Items.Armor.Clothing {
    class PantsOrangeJumpsuit : PantsClothing {

        private static string _itemTextureName = "pants_orange_jumpsuit";

        private static string _itemName = "Orange Jumpsuit Pants";
        private static string _pelvisTextureName = "pants_orange_jumpsuit_pelvis";
        private static string _thighTextureName = "pants_orange_jumpsuit_upperleg";
        private static string _lowerLegTextureName = "pants_orange_jumpsuit_lowerleg";

        private static InventoryItemType _itemType = InventoryItemType.PANTS_ORANGE_JUMPSUIT;

        public PantsOrangeJumpsuit()
            : base(_itemTextureName, _itemName, _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName) {

            NewInventoryItemType = _itemType;
            // Set to false here, where the bronze helmet sets the same flag to true.
            _drawSkinUnder = false;
        }

        

    }
}
