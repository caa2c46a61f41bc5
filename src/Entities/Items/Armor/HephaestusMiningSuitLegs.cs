/*
 * Defines the mining suit's leg armor item by passing one inventory texture and five body-part
 * texture names to LegArmor, then setting its inventory type.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Armor
{
    class HephaestusMiningSuitLegs : LegArmor
    {
        /// <summary>
        /// Static initializers below run before any instance is built, so these base arguments are
        /// already assigned despite being declared later.
        /// </summary>
        public HephaestusMiningSuitLegs() :
            base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName,
                _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            NewInventoryItemType = _itemType;
        }

        private static string _itemName = "Hephaestus Mining Legs";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.HEPHAESTUS_MINING_SUIT_LEGS;

        private static string _textureName = "mining_legs";
        private static string _pelvisTextureName = "h_mining_pelvis";
        /// <summary>
        /// Front and back legs share the same thigh and lower-leg textures.
        /// </summary>
        private static string _frontUpperlegTextureName = "h_mining_thigh";
        private static string _backUpperlegTextureName = "h_mining_thigh";
        private static string _frontLowerlegTextureName = "h_mining_lowerleg";
        private static string _backLowerlegTextureName = "h_mining_lowerleg";
    }
}
