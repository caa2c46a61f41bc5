/*
 * Defines the Headband hat item. Its static texture and display names go to HatClothing, and the
 * constructor tags it with the HAT_HEADBAND inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatHeadband : HatClothing
    {
        private static string _itemName = "Headband";
        private static string _hatTextureName = "hat_headband";
        private static InventoryItemType _itemType = InventoryItemType.HAT_HEADBAND;

        public HatHeadband()
            : base(_hatTextureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
