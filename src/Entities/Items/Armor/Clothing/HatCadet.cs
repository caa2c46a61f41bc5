/*
 * Defines the cadet hat as a hat clothing item, passing its texture name and display name to the
 * base class and then setting its inventory item type.
 */
using System;
using SpaceGame.Items;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Particles;
using SpaceGame.Utils;
using System.Xml.Serialization;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatCadet : HatClothing
    {
        private static String _itemName = "Cadet Hat";
        private static String _hatTextureName = "hat_cadet";
        private static InventoryItemType _itemType = InventoryItemType.HAT_CADET;

        public HatCadet()
            : base(_hatTextureName, _itemName) {
            // Set after the base constructor has run, so this value is the one in place once
            // construction ends.
            this.NewInventoryItemType = _itemType;
        }
    }
    
}
