/*
 * Tech Sink placeable that can attach to the background, with one 122 × 25 collision rectangle at
 * (3, 9).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Furniture.Tech
{
    class TechSink : Placeable
    {
        public TechSink()
            : base(0, 0, ContentHandler.GetItemTextureBounds("tech_sink"))
        {
            Name = "Tech Sink";
            Description = "An.";
            HasCustomItemCollisions = true;
            NewInventoryItemType = InventoryItemType.TECH_SINK;
            _itemCollisionRects.Add(new Rectangle(3, 9, 122, 25));
            CanAttachBackground = true;

            // All five bound sets equal the sprite bounds, so every attach state draws the same
            // image.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;
            _currentBounds = _defaultBounds;
        }
    }
}
