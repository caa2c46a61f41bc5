/*
 * Concrete spaceflex jacket shirt. It supplies the icon, display name and jacket textures to
 * ShirtClothing, reusing one upper-arm and one forearm texture for both arms, and sets its own
 * item type.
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
    class ShirtSpaceflex : ShirtClothing
    {

        private static String _itemTextureName = "shirt_spaceflex_jacket";
        private static String _itemName = "Spaceflex Shirt";
        private static String _torsoTextureName = "shirt_spaceflex_jacket_torso";
        private static String _upperArmTextureName = "shirt_spaceflex_jacket_upperarm";
        private static String _forearmTextureName = "shirt_spaceflex_jacket_lowerarm";
        private static InventoryItemType _itemType = InventoryItemType.SHIRT_SPACEFLEX;

        /// <summary>
        /// Both forearm textures are set, so the full sleeve is drawn on each arm.
        /// </summary>
        public ShirtSpaceflex()
            : base(_itemTextureName, _itemName, _torsoTextureName,
            _upperArmTextureName, _forearmTextureName,
            _upperArmTextureName, _forearmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
