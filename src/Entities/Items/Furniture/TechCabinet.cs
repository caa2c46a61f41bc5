/*
 * Sets up a placeable cabinet that can be stood on optionally and can attach to a background. It
 * uses two custom collision rectangles instead of its sprite box.
 */
using SpaceGame.Items;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Entities;
using SpaceGame.Containers;

using SpaceGame.Entities.Items.Blueprints;

using System.Xml.Serialization;

using Lidgren.Network;

using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechCabinet : Placeable
    {
        public TechCabinet()
            : base(0, 0, ContentHandler.GetItemTextureBounds("tech_cabinet_open"))
        {
            Name = "Tech Cabinet";
            Description = "An.";

            StandOn = true;
            StandOnOptional = true;

            HasCustomItemCollisions = true;
            NewInventoryItemType = InventoryItemType.TECH_CABINET;
            
            // The two collision rectangles are in item-local pixels: two 36-by-7 strips at (14,23)
            // and (14,43), used because HasCustomItemCollisions is set.
            _itemCollisionRects.Add(new Rectangle(14, 23, 36, 7));
            _itemCollisionRects.Add(new Rectangle(14, 43, 36, 7));

            CanAttachBackground = true;

            // Every attach state reuses the same sprite bounds, so attaching never changes the
            // artwork, and _currentBounds starts at the default.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;

            _currentBounds = _defaultBounds;
        }
    }
}
