/*
 * Defines the wooden bow, passing its item texture bounds and the handle, top and bottom texture
 * names to the Bow base, then setting its name, description and inventory type.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Weapons.Bows
{
    class WoodenBow : Bow
    {
        private static String _handleTextureName = "wood_handle";
        private static String _topTextureName = "wood_top";
        private static String _bottomTextureName = "wood_bottom";
        private static Rectangle _itemTextureBounds = new Rectangle(25, 374, 15, 96);
        
        public WoodenBow()
            : base(ContentHandler.GetItemTextureBounds("bow_wooden"), _handleTextureName, _topTextureName, _bottomTextureName) {
            this.Name = "Wooden Bow";
            this.Description = "A standard wooden bow made of wood and plant fibers.";
            NewInventoryItemType = InventoryItemType.WOODEN_BOW;
        }

    }
}
