using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Maps;

namespace SpaceGame.Entities.Items.Placeables
{
    /// <summary>
    /// A small, on/off light source placeable, expected to be mounted to a wall.
    /// </summary>
    class LEDLamp : Placeable
    {
        #region Content

        #region Textures

        /// <summary>
        /// Stays null unless the lamp was placed while attached, so removal has to check for null
        /// before taking the light off the map.
        /// </summary>
        protected StaticLightSource _lightSource;

        #endregion // Textures

        #endregion // Content

        #region Constructors

        public LEDLamp()
            : base(0, 0, ContentHandler.GetItemTextureBounds("LED_default"))
        {
            Name = "LED Lamp";
            Description = "An lamps";
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.LED_LAMP;

            CanAttachTop = true;
            CanAttachBottom = true;
            CanAttachLeft = true;
            CanAttachRight = true;
            CanAttachBackground = true;

            // Default bounds are the reference size that every attached sprite is centered against
            // when drawing.
            _defaultBounds = ContentHandler.GetItemTextureBounds("LED_default");
            _attachedGroundBounds = ContentHandler.GetItemTextureBounds("LED_attached_ground");
            _attachedRight = ContentHandler.GetCompiledRectangle(_inventorySpriteSheetMapPath, "LED_attached_right");
            _attachedBackgroundBounds = ContentHandler.GetItemTextureBounds("LED_attached_background");
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Indicates that this object has allocated a spot on a wall, and
        /// overrides DisplayPos to be a more offset position.  For simplicity,
        /// there is a default position.
        /// </summary>
        public override void SetAttached(AttachDirection attachDirection)
        {
            base.SetAttached(attachDirection);

            // Both flip flags are reset first so a lamp reattached in another direction does not
            // keep the flip from its last placement.
            _flippedHoriz = false;
            _flippedVert = false;
            if (attachDirection == AttachDirection.TOP)
            {
                _currentBounds = _attachedGroundBounds;
                // Half the height difference keeps the larger ground sprite centered on the
                // default spot, e.g. 16 against 8 gives an offset of 4.
                _vertDistFromDefault = (_attachedGroundBounds.Height - _defaultBounds.Height) / 2;
                _flippedVert = true;
            }
            else if (attachDirection == AttachDirection.BOTTOM)
            {
                _currentBounds = _attachedGroundBounds;
                // This uses the height difference as a vertical offset, like the top case.
                _vertDistFromDefault = (_attachedGroundBounds.Height - _defaultBounds.Height) / 2;
            }
            else if (attachDirection == AttachDirection.LEFT)
            {
                // Left reuses the right-facing sprite and mirrors it horizontally, so no separate
                // left texture is needed.
                _currentBounds = _attachedRight;
                _flippedHoriz = true;
                _horizDistFromDefault = (_attachedRight.Width - _defaultBounds.Width) / 2;
            }
            else if (attachDirection == AttachDirection.RIGHT)
            {
                _currentBounds = _attachedRight;
                _horizDistFromDefault = (_attachedRight.Width - _defaultBounds.Width) / 2;
            }
            else if (attachDirection == AttachDirection.BACKGROUND)
            {
                // Background attachment swaps only the sprite; no offset or flip is applied.
                _currentBounds = _attachedBackgroundBounds;
            }

            // Set after the base call so PlacedInWorld can tell whether the lamp is attached; any
            // direction not handled above leaves the current bounds unchanged.
            _attachedDirection = attachDirection;
        }

        #endregion // Methods

        #region Event-Handling Methods

        /// <summary>
        /// Event that is called when the Placeable has been attached to the game world.
        /// </summary>
        public override void PlacedInWorld(Map map)
        {
            base.PlacedInWorld(map);
            // A lamp with no attachment adds no light, so it can be placed without lighting
            // anything.
            if (_attachedDirection == AttachDirection.NONE) // Only place if attached on to something
                return;

            // Add a light
            _lightSource = new StaticLightSource(X + Width / 2, Y + Height / 2, 1, 1, 18f, Color.Red); // Full-bright, 1 block lit on either side, color is red
            map.AddStaticLight(_lightSource);
        }

        /// <summary>
        /// Event that is called when the Placeable has been removed from the game world.
        /// </summary>
        public override void RemovedFromWorld(Map map)
        {
            base.RemovedFromWorld(map);

            // Remove the light
            if (_lightSource != null)
                map.RemoveStaticLight(_lightSource);
        }

        #endregion // Event-Handling Methods

        #region Draw Methods

        /// <summary>
        /// Allows drawing of GameObject to the screen.
        /// Position values should always be relative to map.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to draw to.</param>
        /// <param name="screenGameFieldPosition">X and Y position of the screen's upper left corner.</param>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The loop offset shifts the drawing when the map wraps horizontally, and it is
            // applied only to X.
            float loopOffsetX = _map.DetermineEntityLoopOffsetX(this);
            SpriteEffects flip = SpriteEffects.None;
            if (_flippedHoriz && _flippedVert)
                flip = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            else if (_flippedHoriz)
                flip = SpriteEffects.FlipHorizontally;
            else if (_flippedVert)
                flip = SpriteEffects.FlipVertically;

            // Ceiling on half the default width rounds odd widths up, e.g. 7 gives 4, while the
            // current width's half truncates, so odd sizes shift by a pixel.
            float drawPosX = DisplayPos.X - _currentBounds.Width / 2 + (int)(Math.Ceiling((double)_defaultBounds.Width / 2)) - screenGameFieldPosition.X;
            // The current sprite is centered on the default sprite's center, so attached sprites
            // of different size stay aligned.
            float drawPosY = DisplayPos.Y - _currentBounds.Height / 2 + _defaultBounds.Height / 2 - screenGameFieldPosition.Y;

            // Draw
            spriteBatch.Draw(
                texture: ad,
                position: new Vector2(drawPosX + loopOffsetX, drawPosY),
                sourceRectangle: _currentBounds,
                color: Color.White,
                rotation: 0,
                origin: Vector2.Zero,
                scale: 1.0f,
                effects: flip,
                layerDepth: 0);
        }

        /// <summary>
        /// Allows special drawing of a gameObject to a container.
        /// Position values should always be relative to map.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to draw to.</param>
        /// <param name="container">Container where this object is being drawn.</param>
        public override void Draw(SpriteBatch spriteBatch, Container container)
        {
            // The container draws use the same flip and centering as the world draw, but from
            // local container coordinates with no loop offset.
            SpriteEffects flip = SpriteEffects.None;
            if (_flippedHoriz && _flippedVert)
                flip = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            else if (_flippedHoriz)
                flip = SpriteEffects.FlipHorizontally;
            else if (_flippedVert)
                flip = SpriteEffects.FlipVertically;

            // Draw
            spriteBatch.Draw(
                texture: ad,
                position: new Vector2(_localPosX + container.X - _currentBounds.Width / 2 + (int)(Math.Ceiling((double)_defaultBounds.Width / 2))
                    , _localPosY + container.Y - _currentBounds.Height / 2 + _defaultBounds.Height / 2),
                sourceRectangle: _currentBounds,
                color: Color.White,
                rotation: 0,
                origin: Vector2.Zero,
                scale: 1.0f,
                effects: flip,
                layerDepth: 0);
        }

        /// <summary>
        /// Allows special drawing of a gameObject to a container, with a color wash.
        /// Position values should always be relative to map.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to draw to.</param>
        /// <param name="container">Container where this object is being drawn.</param>
        /// <param name="color">Color to wash over the image.</param>
        public override void Draw(SpriteBatch spriteBatch, Container container, Color color)
        {
            // Same as the container draw above, except the given color is used as a tint instead
            // of white.
            SpriteEffects flip = SpriteEffects.None;
            if (_flippedHoriz && _flippedVert)
                flip = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            else if (_flippedHoriz)
                flip = SpriteEffects.FlipHorizontally;
            else if (_flippedVert)
                flip = SpriteEffects.FlipVertically;

            // Draw
            spriteBatch.Draw(
                texture: ad,
                position: new Vector2(_localPosX + container.X - _currentBounds.Width / 2 + (int)(Math.Ceiling((double)_defaultBounds.Width / 2))
                    , _localPosY + container.Y - _currentBounds.Height / 2 + _defaultBounds.Height / 2),
                sourceRectangle: _currentBounds,
                color: color,
                rotation: 0,
                origin: Vector2.Zero,
                scale: 1.0f,
                effects: flip,
                layerDepth: 0);
        }

        #endregion // Draw Methods
    }
}
