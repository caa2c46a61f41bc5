/*
 * Defines the safari hat: it passes its texture name and display name to HatClothing and tags
 * instances with the HAT_SAFARI inventory type.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatSafari : HatClothing
    {
        private static String _itemName = "Safari Hat";
        private static String _hatTextureName = "hat_safari";
        
        private static InventoryItemType _itemType = InventoryItemType.HAT_SAFARI;

        public HatSafari()
            : base(_hatTextureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
