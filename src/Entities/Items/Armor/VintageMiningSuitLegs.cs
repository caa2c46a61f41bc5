/*
 * Defines the vintage mining suit legs by giving LegArmor the item texture, display name, and
 * pelvis, thigh and lower-leg textures, then setting the inventory item type for this armor piece.
 */
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class VintageMiningSuitLegs : LegArmor
    {
        private static string _itemName = "Vintage Mining Legs";
        private static InventoryItemType _itemType = InventoryItemType.VINTAGE_MINING_SUIT_LEGS;
        private static string _textureName = "vintage_mining_legs";

        // backlegs holder
        private static string _pelvisTextureName = "vintage_mining_pelvis";
        /// <summary>
        /// Front and back limbs reuse the same thigh and lower-leg textures; the base still takes
        /// four separate names, in front-then-back order for each segment.
        /// </summary>
        private static string _frontUpperlegTextureName = "vintage_mining_thigh";
        private static string _backUpperlegTextureName = "vintage_mining_thigh";
        private static string _frontLowerlegTextureName = "vintage_mining_lowerleg";
        private static string _backLowerlegTextureName = "vintage_mining_lowerleg";

        public VintageMiningSuitLegs()
            : base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
