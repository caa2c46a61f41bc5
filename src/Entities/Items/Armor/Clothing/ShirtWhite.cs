/*
 * Defines the White Shirt clothing item for ShirtClothing. The same upper-arm texture name and the
 * null forearm name are passed in two argument positions each, so no forearm texture is supplied.
 * The item is tagged SHIRT_WHITE.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShirtWhite : ShirtClothing
    {
        private static string _itemTextureName = "shirt_white";
        private static string _itemName = "White Shirt";
        private static string _torsoTextureName = "shirt_white_torso";
        private static string _upperArmTextureName = "shirt_white_upperarm";
        private static string _forearmTextureName = null;  // not used
        private static InventoryItemType _itemType = InventoryItemType.SHIRT_WHITE;

        public ShirtWhite()
            : base(_itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
