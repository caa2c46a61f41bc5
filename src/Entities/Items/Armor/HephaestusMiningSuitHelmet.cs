/*
 * Defines the mining helmet item from a texture name and an item name passed to HelmetArmor. After
 * the base constructor runs, it sets the inventory item type and turns on the inherited
 * _drawSkinUnder flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Utils;
using SpaceGame.XML;
using SpaceGame.Items;// AddItemToDictionary(InventoryItem item)

namespace SpaceGame.Entities.Items.Armor
{
    class HephaestusMiningSuitHelmet : HelmetArmor
    {
        private static string _itemName = "Hephaestus Mining Helmet";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.HEPHAESTUS_MINING_SUIT_HELMET;
        private static string _textureName = "h_mining_helmet";

        public HephaestusMiningSuitHelmet() : base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true;
        }
    }
}
