/*
 * Defines the vintage mining backpack as back armor, handing its texture name and display name to
 * BackArmor and tagging itself VINTAGE_MINING_SUIT_BACKPACK.
 */
namespace SpaceGame.Entities.Items.Armor
{
    using System;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.UI.Containers;
    using global::SpaceGame.Items;
	
    class VintageMiningSuitBackpack : BackArmor
    {
        private static String _textureName = "vintage_mining_back";
        private static String _equipPosition = "back";

        public VintageMiningSuitBackpack()
            : base(_textureName, "Vintage Mining Backpack")
        {
            this.NewInventoryItemType = InventoryItemType.VINTAGE_MINING_SUIT_BACKPACK;
        }
    }
}
