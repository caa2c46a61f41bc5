/*
 * Defines the platinum arm armor item by giving ArmArmor its display name, icon texture and the
 * four arm-piece texture names, then tagging it with the PLATINUM_ARMS inventory type.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.TinArmor {
    class PlatinumArms : ArmArmor {
        private static string _itemName = "Platinum Arms";
        private static InventoryItemType _itemType = InventoryItemType.PLATINUM_ARMS;

        private static string _textureName = "platinum_arms";

        /// <summary>
        /// Front and back arms share one texture for the upper arm and one for the forearm.
        /// </summary>
        private static string _frontUpperArmTextureName = "platinum_upperarm";
        private static string _backUpperArmTextureName = "platinum_upperarm";

        private static string _frontLowerArmTextureName = "platinum_forearm";
        private static string _backLowerArmTextureName = "platinum_forearm";

        public PlatinumArms() : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName) {
            NewInventoryItemType = _itemType;
        }
    }
}
