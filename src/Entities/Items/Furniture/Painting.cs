/*
 * Defines a painting that can be placed and attached to the background, using one sprite region
 * for every placement state.
 */
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using SpaceGame.Entities.Items.HeldItems;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class Painting : Placeable
    {
        public Painting()
            : base(0, 0, ContentHandler.GetItemTextureBounds("painting")) {
            this.Name = "Sweet Painting";
            this.Description = "An.";
            this.NewInventoryItemType = InventoryItemType.PAINTING;
            this.CanAttachBackground = true;
            
            // All four attachment bounds reuse the same sprite bounds, so the painting looks the
            // same however it is attached.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;
            
            // The painting starts out in the default bounds.
            _currentBounds = _defaultBounds;
        }
    }
}
