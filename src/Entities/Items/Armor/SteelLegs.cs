/*
 * Defines the steel leg armor by passing the base LegArmor its item texture, display name, and the
 * textures for the pelvis, thighs and lower legs, then setting its inventory item type.
 */
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class SteelLegs : LegArmor
    {
        private static string _itemName = "Steel Legs";
        private static InventoryItemType _itemType = InventoryItemType.STEEL_LEGS;
        private static string _textureName = "steel_legs";

        // backlegs holder
        private static string _pelvisTextureName = "steel_pelvis";
        /// <summary>
        /// Front and back legs share one thigh texture and one lower-leg texture, though the base
        /// constructor takes each separately.
        /// </summary>
        private static string _frontUpperlegTextureName = "steel_thigh";
        private static string _backUpperlegTextureName = "steel_thigh";
        private static string _frontLowerlegTextureName = "steel_lowerleg";
        private static string _backLowerlegTextureName = "steel_lowerleg";

        public SteelLegs()
            : base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
