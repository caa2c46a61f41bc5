/*
 * Configures a leg armor piece entirely through fixed texture names. The static fields give
 * LegArmor the inventory icon and the pelvis, thigh and lower-leg sprites, and the constructor
 * records the matching inventory item type. Front and back legs share the same textures, so both
 * legs look the same.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class LeatherLegs : LegArmor
    {
        static string _itemName = "Leather Legs";
        static InventoryItemType _itemType = InventoryItemType.LEATHER_LEGS;
        static string _textureName = "leather_legs";
        static string _pelvisTextureName = "leather_pelvis";
        static string _frontUpperlegTextureName = "leather_thigh";
        static string _backUpperlegTextureName = "leather_thigh";
        static string _frontLowerlegTextureName = "leather_lowerleg";
        static string _backLowerlegTextureName = "leather_lowerleg";

        public LeatherLegs()
            : base(_textureName,
            _itemName,
            _pelvisTextureName,      
            _frontUpperlegTextureName,
            _backUpperlegTextureName,
            _frontLowerlegTextureName,
            _backLowerlegTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
