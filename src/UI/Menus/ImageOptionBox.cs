/*
 * Shows one image at a time from a list of HUD sprite sheet rectangles, with left and right arrow
 * buttons that step through the list and wrap at both ends. A second list of objects is indexed by
 * the same position, so GetSelectedObject returns the object paired with the image on screen.
 * Update handles clicks and moves the index. Draw shows the current rectangle centred in the box
 * and shrinks it when it exceeds the maximum image size. Randomize and the OptionIndex setter
 * replace the index directly.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Audio;
using SpaceGame.Utils;
#endregion

namespace SpaceGame.UI.Menus
{
    class ImageOptionBox : OptionBox
    {
        // icon bounds of what each index in the option picture is
        List<Rectangle> _options;
        List<string> _optionTextureNames;

        // current option
        int _optionIndex = 0;

        // left and right button
        MenuButton _leftButton, _rightButton;
        protected Rectangle _optionButtonLeftBounds, _optionButtonLeft_hoverBounds, _optionButtonLeft_selectedBounds;
        protected Rectangle _optionButtonRightBounds, _optionButtonRight_hoverBounds, _optionButtonRight_selectedBounds;

        // picture bounds
        private int _imageMaxWidth, _imageMaxHeight;

        /// <summary>
        /// Objects must line up one-to-one with the option rectangles, since both lists are read
        /// with the same index.
        /// </summary>
        private List<object> _objects;

        // constructor
        public ImageOptionBox(List<Rectangle> bounds, List<object> objects, Vector2 localPosition, int width, int height, string titleText, int imageMaxWidth, int imageMaxHeight)
            : base(localPosition, width, height, titleText)
        {   
            // set bounds icons
            _options = bounds;
            _objects = objects;

            // picture bounds size
            _imageMaxWidth = imageMaxWidth;
            _imageMaxHeight = imageMaxHeight;

            // create buttons
            int positionY = 44 + this._height / 2 - this._optionHolderBottomRightBounds.Height;
            // The constructor body reads the button rectangles, so LoadContent must have filled
            // them before it runs. The left button sits 16 pixels in and is centred vertically on
            // positionY. The right button is placed width - 47 pixels further right. These
            // positions are relative to the box, and Update passes in the box's screen offset.
            Vector2 position = new Vector2(16, positionY - _optionButtonLeftBounds.Height / 2);
            Vector2 position2 = position + new Vector2(this._width - 47, 0);

            // construct buttons
            _leftButton = new MenuButton(_hudTexture, _optionButtonLeftBounds, _optionButtonLeft_hoverBounds, _optionButtonLeft_selectedBounds, position);
            _rightButton = new MenuButton(_hudTexture, _optionButtonRightBounds, _optionButtonRight_hoverBounds, _optionButtonRight_selectedBounds, position2);
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // button bounds
            _optionButtonLeftBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonLeft");
            _optionButtonLeft_hoverBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonLeftHover");
            _optionButtonLeft_selectedBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonLeftPress");
            _optionButtonRightBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonRight");
            _optionButtonRight_hoverBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonRightHover");
            _optionButtonRight_selectedBounds = ContentHandler.GetCompiledRectangle(ImageOptionBox._hudSpriteSheetMapPath, "buttonRightPress");
        }

        // update
        public override void Update(GameTime gameTime, Vector2 parentPosition)
        {
            base.Update(gameTime, parentPosition);

            _leftButton.Update(gameTime, parentPosition + _localPosition);
            _rightButton.Update(gameTime, parentPosition + _localPosition);

            // do buttons
            if (Input.LeftMouseButtonPressed)
            {
                // The left button is checked first, so one click moves the index by at most one
                // step. With three options, stepping left from 0 wraps to 2.
                if (_leftButton.IsAtPoint(Input.ScreenMousePosition))
                {
                    AudioHandler.PlaySoundFX("ArrowButton");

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
                    // Stepping right from the last index wraps to 0. With a single option, both
                    // arrows leave the index at 0, even though Draw hides them.
                    if (_optionIndex >= _options.Count)
                    {
                        _optionIndex = 0;
                    }
                }
            }
        }

        // draw
        public override void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            // draw menu background and stuff
            base.Draw(spriteBatch, parentPosition);

            // postion
            Vector2 positionWithParent = parentPosition + _localPosition;

            // This is the same vertical centre the buttons use, one pixel higher.
            int optionPositionY = (int)(44 + this._height / 2 - this._optionHolderBottomRightBounds.Height - 1);

            // draw buttons if more than one
            if (_options.Count > 1)
            {
                // The buttons draw without a position, so their on-screen placement comes from the
                // Update calls.
                _leftButton.Draw(spriteBatch);
                _rightButton.Draw(spriteBatch);
            }

            // calculated position in middle
            int middleX = (int)(positionWithParent.X + this._width / 2);

            // current option
            Rectangle optionBounds = _options[_optionIndex];

            Vector2 scale = new Vector2(1, 1);
            // Each axis is scaled on its own, so the aspect ratio can change. A 100 by 50
            // rectangle with a 50 by 50 limit gets a scale of 0.5 by 1. A 100 by 20 rectangle gets
            // 0.5 by 2.5, which stretches its height.
            if (optionBounds.Width > _imageMaxWidth || optionBounds.Height > _imageMaxHeight)
            {
                scale = new Vector2((float)_imageMaxWidth / (float)optionBounds.Width, (float)_imageMaxHeight / (float)optionBounds.Height);
            }

            // The origin is the rectangle's centre, so the image is centred on the box's middle X
            // (plus 2) and the button row, whatever its size.
            spriteBatch.Draw(_hudTexture, new Vector2(middleX + 2, positionWithParent.Y + optionPositionY), optionBounds, Color.White, 0, new Vector2(optionBounds.Width / 2, optionBounds.Height / 2), scale, SpriteEffects.None, 0);
        }

        // randomize
        public void Randomize()
        {
            // Whatever index is picked here is then used by Draw, GetBounds, GetSelectedObject and
            // the arrow stepping.
            _optionIndex = (int)MathUtils.random.Next(0, _options.Count);
        }

        // get bounds
        public Rectangle GetBounds()
        {
            return _options[_optionIndex];
        }

        // get selected object
        public object GetSelectedObject()
        {
            // The index must also be valid in the object list, or this lookup fails.
            return _objects[_optionIndex];
        }

        // option index
        public int OptionIndex
        {
            get { return _optionIndex; }
            // The value is stored as given, so callers must pass an index within the option list
            // before Draw or the getters run.
            set { _optionIndex = value; }
        }
    }
}
