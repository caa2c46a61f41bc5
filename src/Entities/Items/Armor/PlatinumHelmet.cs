/*
 * Defines the platinum helmet as helmet armor, handing its texture and display names to
 * HelmetArmor and tagging itself with the PLATINUM_HELMET inventory type.
 */
namespace SpaceGame.Entities.Items.Armor
{
    using System;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.UI.Containers;
    using global::SpaceGame.Items;
	
    class PlatinumHelmet : HelmetArmor
    {
        private static String _itemName = "Platinum Helmet";
        private static InventoryItemType _itemType = InventoryItemType.PLATINUM_HELMET;
        private static String _textureName = "platinum_helmet";

        public PlatinumHelmet()
            : base(_textureName, _itemName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
