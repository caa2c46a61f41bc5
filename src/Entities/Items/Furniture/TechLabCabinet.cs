/*
 * A placeable lab cabinet that can be stood on and attached to backgrounds. It replaces default
 * collision with two custom rectangles. Its default, background, ground and right-attached bounds
 * all use the same sprite bounds, so attaching it never changes its appearance.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture {
    class TechLabCabinet : Placeable {

        public TechLabCabinet()
            : base(0, 0, ContentHandler.GetItemTextureBounds("tech_lab_cabinet_open")) {

            Name = "Tech Lab Cabinet";
            Description = "An.";
            StandOn = true;
            StandOnOptional = true;

            HasCustomItemCollisions = true;
            NewInventoryItemType = InventoryItemType.TECH_LAB_CABINET;
            // The first custom collision rectangle is 26 by 7 at (63, 29). The second is 76 by 7
            // at (10, 56).
            _itemCollisionRects.Add(new Rectangle(63, 29, 26, 7));
            _itemCollisionRects.Add(new Rectangle(10, 56, 76, 7));

            CanAttachBackground = true;

            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;

            // Drawing starts from the default bounds.
            _currentBounds = _defaultBounds;

        }

    }
}
