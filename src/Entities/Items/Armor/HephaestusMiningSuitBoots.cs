/*
 * Defines the mining boots as boot armor, passing a texture name and display name to the base
 * class and then setting the inventory item type.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Entities.Items.HeldItems;

namespace SpaceGame.Entities.Items.Armor
{
    class HephaestusMiningSuitBoots : BootArmor
    {
        private static String _itemName = "Hephaestus Mining Boots";
        private static InventoryItemType _itemType = InventoryItemType.HEPHAESTUS_MINING_SUIT_BOOTS;
        private static String _textureName = "h_mining_boot";

        public HephaestusMiningSuitBoots()
            : base(_textureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
