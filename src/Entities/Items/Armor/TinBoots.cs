/*
 * Defines tin boots: it passes the boot texture name and display name to BootArmor and tags
 * instances with the TIN_BOOTS inventory type.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class TinBoots : BootArmor
    {
        private static String _itemName = "Tin Boots";
        private static InventoryItemType _itemType = InventoryItemType.TIN_BOOTS;

        private static String _textureName = "tin_boot";

        public TinBoots()
            : base(_textureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
