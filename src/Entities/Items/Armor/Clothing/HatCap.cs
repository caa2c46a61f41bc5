/*
 * Defines the Cap hat item. Its static texture and display names go to HatClothing, and the
 * constructor tags it with the HAT_CAP inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatCap : HatClothing
    {
        private static string _itemName = "Cap";
        private static string _hatTextureName = "hat_cap";
        private static InventoryItemType _itemType = InventoryItemType.HAT_CAP;
      

        public HatCap()
            : base(_hatTextureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        } 
    }
}
