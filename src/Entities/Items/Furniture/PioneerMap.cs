/*
 * Defines the pioneer map placeable, which can attach to the background and uses one sprite
 * rectangle for its default state and every attached state, so it looks the same wherever it is
 * placed.
 */
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture {
    class PioneerMap : Placeable {
        public PioneerMap()
            : base(0, 0, ContentHandler.GetItemTextureBounds("pioneer_map_temporary")) {
            Name = "Pioneer Map";
            Description = "An.";

            NewInventoryItemType = InventoryItemType.PIONEER_MAP;
            CanAttachBackground = true;
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;

            _currentBounds = _defaultBounds;
        }
    }
}
