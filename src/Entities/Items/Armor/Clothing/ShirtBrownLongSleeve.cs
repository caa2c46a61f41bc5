/*
 * Concrete long-sleeved brown shirt. It supplies the item icon, display name and bone textures,
 * and hands the same upper-arm and forearm textures to both the back and front arm parameters of
 * ShirtClothing, so both arms are drawn alike.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Demina;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor.Clothing;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShirtBrownLongSleeve : ShirtClothing
    {

        private static String _itemTextureName = "shirt_brown_long";
        private static String _itemName = "Long Sleeve Brown Shirt";
        private static String _torsoTextureName = "shirt_long_brown_torso";
        private static String _upperArmTextureName = "shirt_long_brown_upperarm";
        private static String _forearmTextureName = "shirt_long_brown_lowerarm";
        private static InventoryItemType _itemType = InventoryItemType.SHIRT_BROWN_LONG_SLEEVE;

        /// <summary>
        /// Both forearm textures are non-null, so DrawBackArm and DrawFrontArm each draw the full
        /// sleeve, upper arm and forearm.
        /// </summary>
        public ShirtBrownLongSleeve()
            : base(_itemTextureName, _itemName, _torsoTextureName,
            _upperArmTextureName, _forearmTextureName,
            _upperArmTextureName, _forearmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
