/*
 * Defines the platinum leg armor. It passes LegArmor a main texture, a pelvis texture, and upper
 * and lower leg textures for both the front and back legs, then tags instances with PLATINUM_LEGS.
 * Front and back legs share the same thigh and lower-leg textures.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class PlatinumLegs : LegArmor
    {
        private static String _itemName = "Platinum Legs";
        private static InventoryItemType _itemType = InventoryItemType.PLATINUM_LEGS;

        private static String _textureName = "platinum_legs";
        private static String _pelvisTextureName = "platinum_pelvis";
        private static String _frontUpperlegTextureName = "platinum_thigh";
        private static String _backUpperlegTextureName = "platinum_thigh";
        private static String _frontLowerlegTextureName = "platinum_lowerleg";
        private static String _backLowerlegTextureName = "platinum_lowerleg";

        public PlatinumLegs()
            : base(_textureName, _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
