/*
 * Base class for furniture items. It takes its sprite rectangle from the inventory sprite sheet
 * map and stores a FurnitureType behind a read-write property. The constructor never sets that
 * type, so it keeps the enum's default value until it is assigned.
 */
using SpaceGame.Items;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Furniture
{
    class FurnitureItem : InventoryItem
    {
        static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        FurnitureType _furnitureType;

        public FurnitureItem(string textureName)
            : base(0, 0, ContentHandler.GetCompiledRectangle(_textureMapPath, textureName))
        {
        }

        public FurnitureType FurnitureType
        {
            get { return _furnitureType; }
            set { _furnitureType = value; }
        }
    }
}
