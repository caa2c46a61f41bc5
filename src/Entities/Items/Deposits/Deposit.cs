/*
 * Base class for deposit items. It resolves a texture name to a rectangle in the inventory sprite
 * sheet map and passes that rectangle, after two zeros, to the InventoryItem constructor.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.HeldItems;

namespace SpaceGame.Entities.Items.Deposits
{
    class Deposit : InventoryItem
    {
        static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";

        public Deposit(string textureName)
            : base(0, 0, ContentHandler.GetCompiledRectangle(_textureMapPath, textureName))
        {

        }
    }
}
