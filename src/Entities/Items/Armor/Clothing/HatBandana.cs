/*
 * Defines the bandana hat: it passes its texture name and display name to HatClothing and tags
 * instances with the HAT_BANDANA inventory type.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatBandana : HatClothing
    {
        private static String _itemName = "Bandana";
        
        static String _hatTextureName = "hat_bandana";
        private static InventoryItemType _itemType = InventoryItemType.HAT_BANDANA;

        public HatBandana()
            : base(_hatTextureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
