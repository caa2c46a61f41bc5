/*
 * A selector box that cycles through a list of labels with left and right arrow buttons. One
 * current index is shared by the label list and a parallel list of texture names. Update wraps the
 * index around when either button is clicked and plays a sound, Draw prints the current label
 * centred between the buttons, and GetTexture returns the texture name at the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Audio;

namespace SpaceGame.UI.Menus
{
    class FaceOptionBox: OptionBox
    {
        /// <summary>
        /// Labels shown to the player; _optionTextureNames is read at the same index, so it needs
        /// at least as many entries.
        /// </summary>
        protected List<string> _options = null;
        protected List<string> _optionTextureNames = null;
        /// <summary>
        /// Current selection; Update and Randomize keep it within 0..Count-1, but OptionIndex sets
        /// it without a check.
        /// </summary>
        protected int _optionIndex = 0;

        protected MenuButton _leftButton = null;
        protected MenuButton _rightButton = null;
        protected Rectangle _optionButtonLeftBounds = new Rectangle();
        protected Rectangle _optionButtonLeft_hoverBounds = new Rectangle();
        protected Rectangle _optionButtonLeft_selectedBounds = new Rectangle();
        
        protected Rectangle _optionButtonRightBounds = new Rectangle();
        protected Rectangle _optionButtonRight_hoverBounds = new Rectangle();
        protected Rectangle _optionButtonRight_selectedBounds = new Rectangle();
        

        /// <summary>
        /// Both arrows share one vertical centre: with _height 100 and a bottom holder height of
        /// 10, centerY is 44 + 50 - 10 = 84, and each button is raised by half its height. The
        /// right button sits _width - 47 to the right of the left one. The buttons take the bounds
        /// fields' values as they are at this moment.
        /// </summary>
        public FaceOptionBox(List<string> optionLabelNames, List<string> optionTextureNames, Vector2 localPosition, int width, int height, string titleText)
            :base(localPosition, width, height, titleText)
        {
            _options = optionLabelNames;
            _optionTextureNames = optionTextureNames;
            int centerY = 44 + _height / 2 - _optionHolderBottomRightBounds.Height;
            Vector2 leftButtonPos = new Vector2(16, centerY - _optionButtonLeftBounds.Height / 2);
            Vector2 rightButtonPos = leftButtonPos + new Vector2(_width-47, 0);
            _leftButton = new MenuButton(_hudTexture, _optionButtonLeftBounds, _optionButtonLeft_hoverBounds, _optionButtonLeft_selectedBounds, leftButtonPos);
            _rightButton = new MenuButton(_hudTexture, _optionButtonRightBounds, _optionButtonRight_hoverBounds, _optionButtonRight_selectedBounds, rightButtonPos);
        }

        /// <summary>
        /// After the base content loads, looks up the normal, hover and pressed rectangles for each
        /// arrow in the HUD sprite sheet map.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            _optionButtonLeftBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonLeft");
            _optionButtonLeft_hoverBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonLeftHover");
            _optionButtonLeft_selectedBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonLeftPress");

            _optionButtonRightBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonRight");
            _optionButtonRight_hoverBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonRightHover");
            _optionButtonRight_selectedBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "buttonRightPress");
        }

        public override void Update(GameTime gameTime, Vector2 parentPosition)
        {
            base.Update(gameTime, parentPosition);

            _leftButton.Update(gameTime, parentPosition + _localPosition);
            _rightButton.Update(gameTime, parentPosition + _localPosition);

            // The left button is checked first, so one press changes the index by at most one
            // step.
            if (Input.LeftMouseButtonPressed)
            {
                if (_leftButton.IsAtPoint(Input.ScreenMousePosition))
                {
                    AudioHandler.PlaySoundFX("ArrowButton");
                    // Stepping left from 0 wraps to the last option, so with 3 options 0 becomes
                    // 2; stepping right from 2 wraps back to 0.
                    _optionIndex--;
                    if (_optionIndex < 0)
                    {
                        _optionIndex = _options.Count - 1;
                    }
                }
                else if (_rightButton.IsAtPoint(Input.ScreenMousePosition))
                {
                    AudioHandler.PlaySoundFX("ArrowButton");
                    _optionIndex++;
                    if (_optionIndex >= _options.Count)
                    {
                        _optionIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Random.Next(n) returns 0..n-1, so the index always stays within the list; an empty list
        /// gives 0, which indexes nothing.
        /// </summary>
        public void Randomize()
        {
            _optionIndex = MathUtils.random.Next(_options.Count);
        }

        /// <summary>
        /// Uses the same centerY formula as the constructor so the label lines up with the arrows.
        /// The label is centred horizontally on the box and shifted 3 pixels right, and its
        /// position is cast to int so it lands on whole pixels.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            base.Draw(spriteBatch, parentPosition);

            Vector2 currentWorldPosition = parentPosition + _localPosition;

            int centerY = 44 + _height / 2 - _optionHolderBottomRightBounds.Height;

            _leftButton.Draw(spriteBatch);
            _rightButton.Draw(spriteBatch);

            int centerX = (int)(currentWorldPosition.X + _width / 2);
            Vector2 textSize = ContentHandler._spriteFont.MeasureString(_options[_optionIndex]);
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, _options[_optionIndex], new Vector2((int)(centerX - textSize.X / 2 + 3), (int)(currentWorldPosition.Y + centerY - textSize.Y / 2)), Color.Cyan, Color.Black);
        }

        /// <summary>
        /// Texture name for the current selection, read from the parallel list.
        /// </summary>
        public string GetTexture()
        {
            return _optionTextureNames[_optionIndex];
        }

        public int OptionIndex
        {
            get { return _optionIndex; }
            set { _optionIndex = value; }
        }
    }
}
