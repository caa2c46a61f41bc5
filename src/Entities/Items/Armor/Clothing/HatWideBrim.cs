/*
 * Defines the wide brim hat: it passes its texture and display names to HatClothing and tags
 * itself HAT_WIDE_BRIM, all from static fields shared by every instance.
 */
namespace SpaceGame.Entities.Items.Armor.Clothing
{
    using System;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.Entities;
    using global::SpaceGame.Entities.Items;
    using global::SpaceGame.Items;
	
    class HatWideBrim : HatClothing
    {
        private static String _itemName = "Wide Brim Hat";
        private static String _hatTextureName = "hat_wide_brim";
        private static InventoryItemType _itemType = InventoryItemType.HAT_WIDE_BRIM;
        public HatWideBrim() : base(_hatTextureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
