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
    class BronzeLegs : LegArmor
    {
        static string _itemName = "Bronze Legs";
        static InventoryItemType _itemType = InventoryItemType.BRONZE_LEGS;
        static string _textureName = "bronze_legs";
        static string _pelvisTextureName = "bronze_pelvis";
        static string _frontUpperlegTextureName = "bronze_thigh";
        static string _backUpperlegTextureName = "bronze_thigh";
        static string _frontLowerlegTextureName = "bronze_lowerleg";
        static string _backLowerlegTextureName = "bronze_lowerleg";

        public BronzeLegs()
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
