/*
 * Tech shelf built directly on Placeable from the "tech_shelf" item texture, with two custom item
 * collision strips and background attachment enabled.
 */
using Microsoft.Xna.Framework;

using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechShelf : Placeable
    {
        public TechShelf()
            : base(0, 0, ContentHandler.GetItemTextureBounds("tech_shelf"))
        {
            Name = "Tech Shelf";
            Description = "An.";

            HasCustomItemCollisions = true;

            NewInventoryItemType = InventoryItemType.TECH_SHELF;

            // Two 54x7 strips, both starting 5 px in from the left, at y 22 and y 59, which puts
            // them 37 px apart.
            _itemCollisionRects.Add(new Rectangle(5, 22, 54, 7));
            _itemCollisionRects.Add(new Rectangle(5, 59, 54, 7));

            CanAttachBackground = true;

            // Every attachment state uses the same sprite bounds, and the current bounds start out
            // as the default.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;

            _attachedGroundBounds = _spriteBounds;

            _attachedRight = _spriteBounds;

            _currentBounds = _defaultBounds;
        }
    }
}
