/*
 * Defines the gem leg armor item by passing its name, icon texture and body-part texture names to
 * LegArmor and setting its inventory type; front and back legs share the same thigh and lower-leg
 * textures.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class GemLegs : LegArmor {
        private static string _itemName = "Gem Legs";
        private static InventoryItemType _itemType = InventoryItemType.GEM_LEGS;

        private static string _textureName = "jewel_legs";
        private static string _pelvisTextureName = "gem_pelvis";
        private static string _frontUpperlegTextureName = "gem_thigh";
        private static string _backUpperlegTextureName = "gem_thigh";
        private static string _frontLowerlegTextureName = "gem_lowerleg";
        private static string _backLowerlegTextureName = "gem_lowerleg";


        public GemLegs() :

            base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName) {
            NewInventoryItemType = _itemType;

        }
    }
}
