/*
 * Defines the leather helmet item. It passes a static texture key and name to the helmet base
 * constructor, then sets its inventory type and _drawSkinUnder.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Armor {
    class LeatherHelmet : HelmetArmor {

        /// <summary>
        /// These are static because a base constructor call can only reach static members, not
        /// instance fields.
        /// </summary>
        private static string _itemName = "Leather Helmet";
        private static InventoryItemType _itemType = InventoryItemType.LEATHER_HELMET;
        private static string _textureName = "leather_cap";

        public LeatherHelmet()
            : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
            // Only this helmet sets this flag; SteelHelmet leaves it at its default.
            this._drawSkinUnder = true;
        }
    }
}
