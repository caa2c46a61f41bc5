/*
 * Defines the steel helmet item by passing its static texture key and name to the helmet base
 * constructor and then setting its inventory type. Unlike LeatherHelmet, it leaves _drawSkinUnder
 * untouched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Armor {
    class SteelHelmet : HelmetArmor {

        private static string _itemName = "Steel Helmet";
        private static InventoryItemType _itemType = InventoryItemType.STEEL_HELMET;
        private static string _textureName = "steel_helmet";

        public SteelHelmet()
            : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
        }
    }
}
