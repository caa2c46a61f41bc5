/*
 * An option box that cycles through a list of inventory items with left and right arrow buttons,
 * wrapping at both ends, and draws the current item between them. LoadContent reads six button
 * sprite rectangles from the HUD sprite sheet map. The constructor then uses those rectangles to
 * size and place the two MenuButtons. On a click over either button, Update plays a sound and
 * steps the index. GetItem, Randomize and OptionIndex let callers read or change the current
 * choice.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Audio;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Weapons.Guns;
using SpaceGame.Items;
using SpaceGame.Utils;
using System.Collections.Generic;

namespace SpaceGame.UI.Menus
{
    class ItemOptionBox : OptionBox
    {
        /// <summary>
        /// Holds a reference to the caller's list, not a copy. The list must be non-empty whenever
        /// Draw or GetItem runs, and shrinking it from outside can leave the index out of range.
        /// </summary>
        private List<InventoryItem> _options;
        private List<string> _optionTextureNames;
        private int _optionIndex = 0;

        private MenuButton _leftButton;
        private MenuButton _rightButton;

        protected Rectangle _optionButtonLeftBounds;
        protected Rectangle _optionButtonLeft_hoverBounds;
        protected Rectangle _optionButtonLeft_selectedBounds;

        protected Rectangle _optionButtonRightBounds;
        protected Rectangle _optionButtonRight_hoverBounds;
        protected Rectangle _optionButtonRight_selectedBounds;

        public ItemOptionBox( List<InventoryItem> items, Vector2 localPosition, int width, int height, string titleText )
            : base( localPosition, width, height, titleText )
        {
            _options = items;

            // Shared vertical line for the buttons and the item. Height 100 with a holder
            // rectangle 10 tall gives 44 + 50 - 10 = 84. Draw recomputes the same formula, so both
            // must change together.
            int buttonY = 44 + _height / 2 - _optionHolderBottomRightBounds.Height;

            // Uses the left button rectangle filled by LoadContent. If it is not loaded before
            // this body runs, the height is 0 and the offset vanishes.
            Vector2 leftButtonPosition = new Vector2( 16, buttonY - _optionButtonLeftBounds.Height / 2 );
            // Same Y as the left button, shifted right by width minus 47; with width 200 it sits
            // at X 169.
            Vector2 rightButtonPosition = leftButtonPosition + new Vector2( _width - 47, 0 );

            _leftButton = new MenuButton( _hudTexture, _optionButtonLeftBounds, _optionButtonLeft_hoverBounds, _optionButtonLeft_selectedBounds, leftButtonPosition );
            _rightButton = new MenuButton( _hudTexture, _optionButtonRightBounds, _optionButtonRight_hoverBounds, _optionButtonRight_selectedBounds, rightButtonPosition );
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            _optionButtonLeftBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonLeft" );
            _optionButtonLeft_hoverBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonLeftHover" );
            _optionButtonLeft_selectedBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonLeftPress" );

            _optionButtonRightBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonRight" );
            _optionButtonRight_hoverBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonRightHover" );
            _optionButtonRight_selectedBounds = ContentHandler.GetCompiledRectangle( _hudSpriteSheetMapPath, "buttonRightPress" );
        }

        public override void Update( GameTime gameTime, Vector2 parentPosition )
        {
            base.Update( gameTime, parentPosition );

            // Both buttons get the box's absolute position, the parent position plus this box's
            // local offset.
            _leftButton.Update( gameTime, parentPosition + _localPosition );
            _rightButton.Update( gameTime, parentPosition + _localPosition );

            // The else-if means one click moves at most one step. Left from 0 wraps to the last
            // item, right from the last wraps to 0: with three items, left from 0 gives 2.
            if( Input.LeftMouseButtonPressed )
            {
                if( _leftButton.IsAtPoint( Input.ScreenMousePosition ) )
                {
                    AudioHandler.PlaySoundFX( "ArrowButton" );
                    _optionIndex -= 1;
                    if( _optionIndex < 0 )
                    {
                        _optionIndex = _options.Count - 1;
                    }
                }
                else
                    if( _rightButton.IsAtPoint( Input.ScreenMousePosition ) )
                    {
                        AudioHandler.PlaySoundFX( "ArrowButton" );
                        _optionIndex += 1;
                        if( _optionIndex >= _options.Count )
                        {
                            _optionIndex = 0;
                        }
                    }
            }
        }

        public override void Draw( SpriteBatch spriteBatch, Vector2 parentPosition )
        {
            base.Draw( spriteBatch, parentPosition );

            Vector2 pos = parentPosition + _localPosition;

            int buttonY = 44 + _height / 2 - _optionHolderBottomRightBounds.Height;

            _leftButton.Draw( spriteBatch );
            _rightButton.Draw( spriteBatch );

            int centerX = (int)(pos.X + _width / 2);

            InventoryItem item = _options[_optionIndex];

            // Drawn 4 pixels right of the box's horizontal center, at buttonY below its top.
            item.Draw( spriteBatch, centerX + 4, pos.Y + buttonY, 1 );
        }

        public InventoryItem GetItem()
        {
            return _options[_optionIndex];
        }

        public void Randomize()
        {
            // Picks a random index bounded by the item count; it may return the current index
            // again.
            _optionIndex = MathUtils.random.Next( _options.Count );
        }

        public int OptionIndex
        {
            get { return _optionIndex; }
            // No range check. Values outside the list make Draw and GetItem throw; a right click
            // resets a too-large value to 0, but a left click does not.
            set { _optionIndex = value; }
        }
    }
}
