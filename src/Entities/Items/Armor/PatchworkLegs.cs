/*
 * Defines the patchwork leg armor item. It passes an inventory texture plus pelvis, thigh and
 * lower-leg texture keys to the leg armor base, then sets its inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class PatchworkLegs : LegArmor {

        private static string _itemName = "Patchwork Legs";
        private static InventoryItemType _itemType = InventoryItemType.PATCHWORK_LEGS;
        private static string _textureName = "patchwork_legs";
        private static string _pelvisTextureName = "patchwork_pelvis";
        private static string _frontUpperlegTextureName = "patchwork_thigh";
        /// <summary>
        /// Front and back legs share one key per segment, so both thighs draw from one image and
        /// both lower legs from another.
        /// </summary>
        private static string _backUpperlegTextureName = "patchwork_thigh";
        private static string _frontLowerlegTextureName = "patchwork_lowerleg";
        private static string _backLowerlegTextureName = "patchwork_lowerleg";

        public PatchworkLegs()
            : base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName) {
            NewInventoryItemType = _itemType;
        }

    }
}
