/*
 * A start-menu panel in the bottom-left corner showing the selected player's name in a holder that
 * stretches to fit. It has a base strip along the screen's bottom edge, a fading selection glow
 * and the player's head. Update lifts the holder by up to six pixels and fades the glow in while
 * the mouse is over it or the menu is a SelectCharacterMenu, and reverses both otherwise. Draw
 * rebuilds the hover rectangle each frame and IsAtPoint tests it, so hovering is judged against
 * the previous frame's layout. Draw opens and closes its own sprite batches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Entities;
using SpaceGame.UI.Menus;

namespace SpaceGame.States.StartMenuStuff
{
    class CurCharDisplay
    {
        Texture2D _texture;

        /// <summary>
        /// Each holder, strip and glow is drawn as a left cap, a one-pixel middle column stretched
        /// to the needed width, and a right cap.
        /// </summary>
        Rectangle _charNameDisplayHolderLeftBounds;
        Rectangle _charNameDisplayHolderMidBounds;
        Rectangle _charNameDisplayHolderRightBounds;

        Rectangle _charNameDisplayHolderBottomLeftBounds;
        Rectangle _charNameDisplayHolderBottomMidBounds;
        Rectangle _charNameDisplayHolderBottomRightBounds;

        Rectangle _curNameDisplayGlowBounds;

        Rectangle _selectionGlowLeftBounds;
        Rectangle _selectionGlowMidBounds;
        Rectangle _selectionGlowRightBounds;

        /// <summary>
        /// Zero-sized until the first Draw, so IsAtPoint returns false before anything has been
        /// drawn.
        /// </summary>
        Rectangle _hoverRect = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Upward lift of the holder, glow and name in pixels, kept between 0 and 6.
        /// </summary>
        float _fltYOffset;
        /// <summary>
        /// Opacity of the selection glow, kept between 0 and 1.
        /// </summary>
        float _glowAlpha;

        public CurCharDisplay(Texture2D texture)
        {
            _texture = texture;
            LoadContent();
        }

        void LoadContent()
        {
            _charNameDisplayHolderLeftBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderLeft");
            _charNameDisplayHolderMidBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderMid");
            // Skips the region's first column and keeps a single column, so the horizontal scale
            // in Draw equals the drawn width in pixels. The same trim is applied to the two other
            // middle pieces below.
            _charNameDisplayHolderMidBounds.X += 1;
            _charNameDisplayHolderMidBounds.Width = 1;
            _charNameDisplayHolderRightBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderRight");

            _charNameDisplayHolderBottomLeftBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderBottomLeft");
            _charNameDisplayHolderBottomMidBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderBottomMid");
            _charNameDisplayHolderBottomMidBounds.X += 1;
            _charNameDisplayHolderBottomMidBounds.Width = 1;
            _charNameDisplayHolderBottomRightBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "charNameDisplayHolderBottomRight");

            _curNameDisplayGlowBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "curNameDisplayGlow");

            _selectionGlowLeftBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "selectionGlowLeft");
            _selectionGlowMidBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "selectionGlowMid");
            _selectionGlowMidBounds.X += 1;
            _selectionGlowMidBounds.Width = 1;
            _selectionGlowRightBounds = ContentHandler.GetCompiledRectangle(Graphics._hudSpriteSheetMapPath, "selectionGlowRight");
        }

        public void Update(GameTime gameTime, Menu menu)
        {
            // Being on the character selection menu keeps the panel raised and glowing wherever
            // the mouse is.
            if (IsAtPoint(Input.ScreenMousePosition) || menu is SelectCharacterMenu)
            {
                if (_fltYOffset < 6.0f)
                {
                    // Rises at 30 pixels per second, reaching 6 in 0.2 seconds; at 16.67 ms per
                    // frame that is 0.5 per frame, or 12 frames. The clamp stops overshoot on a
                    // long frame.
                    _fltYOffset += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * 30.0);
                    if (_fltYOffset > 6.0f)
                    {
                        _fltYOffset = 6.0f;
                    }
                }

                if (_glowAlpha < 1.0f)
                {
                    // Fades in at 8 per second, so a full fade takes 0.125 seconds.
                    _glowAlpha += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * 8.0);
                    if (_glowAlpha > 1.0f)
                    {
                        _glowAlpha = 1.0f;
                    }
                }
            }
            else
            {
                if (_fltYOffset > 0.0f)
                {
                    // Lowers and fades out at the same rates used for rising.
                    _fltYOffset -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * 30.0);
                    if (_fltYOffset < 0.0f)
                    {
                        _fltYOffset = 0.0f;
                    }
                }

                if (_glowAlpha > 0.0f)
                {
                    _glowAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * 8.0);
                    if (_glowAlpha < 0.0f)
                    {
                        _glowAlpha = 0.0f;
                    }
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, PlayerEntity _curPlayer)
        {
            // Shown when no player is given, and also sizes the holder in that case.
            string curNameText = "No Player Selected";
            if (_curPlayer != null)
            {
                curNameText = _curPlayer.MachineName;
            }
            Vector2 curNameMeasure = ContentHandler._spriteFontMedium.MeasureString(curNameText);

            //	Text is measured and positioned, so they can be used to determine widths and positions of textures
            //	Width of the curName text + padding of 16 on both ends
            int textBoxMiddleBound = (int)curNameMeasure.X + 32;
            int textBoxMiddleStartPosX = textBoxMiddleBound + 25;
            _hoverRect.X = 0;
            // The top follows the lifted holder, and the height reaches the bottom of the screen.
            // The width covers the full base strip, which is wider than the holder.
            _hoverRect.Y = SpaceGame.SCREEN_HEIGHT - 14 - _charNameDisplayHolderMidBounds.Height - (int)_fltYOffset;
            _hoverRect.Width = _charNameDisplayHolderBottomLeftBounds.Width + textBoxMiddleStartPosX + _charNameDisplayHolderBottomRightBounds.Width;
            _hoverRect.Height = SpaceGame.SCREEN_HEIGHT - _hoverRect.Y;

            // X is 11 plus half the base strip width, using integer division. Y is the holder's
            // middle, moved up 7 pixels and by the lift.
            Vector2 curNameCenter = new Vector2(11 + (_charNameDisplayHolderBottomLeftBounds.Width + textBoxMiddleStartPosX + _charNameDisplayHolderBottomRightBounds.Width) / 2,
                SpaceGame.SCREEN_HEIGHT - 14 - _charNameDisplayHolderMidBounds.Height / 2 - 7 - (int)_fltYOffset);

            spriteBatch.Begin();

            // Drawn first so that the holder covers it, because the default Begin draws sprites in
            // call order.
            spriteBatch.Draw
            (
                _texture,
                new Vector2(23, SpaceGame.SCREEN_HEIGHT - 11 - _charNameDisplayHolderLeftBounds.Height - (int)_fltYOffset),
                _curNameDisplayGlowBounds,
                Color.White
            );

            //	Left part of the curName holder
            spriteBatch.Draw
            (
                _texture,
                new Vector2(15, SpaceGame.SCREEN_HEIGHT - 14 - _charNameDisplayHolderLeftBounds.Height - (int)_fltYOffset),
                _charNameDisplayHolderLeftBounds,
                Color.White
            );

            //	Middle part of the curName holder
            spriteBatch.Draw
            (
                _texture,
                new Vector2(15 + _charNameDisplayHolderLeftBounds.Width, SpaceGame.SCREEN_HEIGHT - 14 - _charNameDisplayHolderMidBounds.Height - (int)_fltYOffset),
                _charNameDisplayHolderMidBounds,
                Color.White,
                0.0f,
                Vector2.Zero,
                new Vector2(textBoxMiddleBound, 1.0f),
                SpriteEffects.None,
                0.0f
            );

            //	Right part of the curName holder
            spriteBatch.Draw
            (
                _texture,
                new Vector2(15 + _charNameDisplayHolderLeftBounds.Width + textBoxMiddleBound, SpaceGame.SCREEN_HEIGHT - 14 - _charNameDisplayHolderRightBounds.Height - (int)_fltYOffset),
                _charNameDisplayHolderRightBounds,
                Color.White
            );

            // The base strip is anchored to the screen's bottom edge and does not rise with the
            // lift.
            spriteBatch.Draw
            (
                _texture,
                new Vector2(0, SpaceGame.SCREEN_HEIGHT - _charNameDisplayHolderBottomLeftBounds.Height),
                _charNameDisplayHolderBottomLeftBounds,
                Color.White
            );

            spriteBatch.Draw
            (
                _texture,
                new Vector2(_charNameDisplayHolderBottomLeftBounds.Width, SpaceGame.SCREEN_HEIGHT - _charNameDisplayHolderBottomMidBounds.Height),
                _charNameDisplayHolderBottomMidBounds,
                Color.White,
                0.0f,
                Vector2.Zero,
                new Vector2(textBoxMiddleStartPosX, 1.0f),
                SpriteEffects.None,
                0.0f
            );

            spriteBatch.Draw
            (
                _texture,
                new Vector2(_charNameDisplayHolderBottomLeftBounds.Width + textBoxMiddleStartPosX, SpaceGame.SCREEN_HEIGHT - _charNameDisplayHolderBottomRightBounds.Height),
                _charNameDisplayHolderBottomRightBounds,
                Color.White
            );

            // Skipped entirely once the glow has faded fully out.
            if (_glowAlpha > 0.0f)
            {
                // 20 pixels wider than the holder middle, and placed one pixel further left and
                // six pixels higher, so the glow surrounds the holder.
                int selectionGlowMidWidth = textBoxMiddleBound + 20;
                spriteBatch.Draw
                (
                    _texture,
                    new Vector2(14, SpaceGame.SCREEN_HEIGHT - 20 - _charNameDisplayHolderLeftBounds.Height - (int)_fltYOffset),
                    _selectionGlowLeftBounds,
                    Color.White * _glowAlpha
                );

                //	Middle part of the selection glow
                spriteBatch.Draw
                (
                    _texture,
                    new Vector2(14 + _selectionGlowLeftBounds.Width, SpaceGame.SCREEN_HEIGHT - 20 - _charNameDisplayHolderLeftBounds.Height - (int)_fltYOffset),
                    _selectionGlowMidBounds,
                    Color.White * _glowAlpha,
                    0.0f,
                    Vector2.Zero,
                    new Vector2(selectionGlowMidWidth, 1.0f),
                    SpriteEffects.None,
                    0.0f
                );

                spriteBatch.Draw
                (
                    _texture,
                    new Vector2(14 + _selectionGlowLeftBounds.Width + selectionGlowMidWidth, SpaceGame.SCREEN_HEIGHT - 20 - _charNameDisplayHolderLeftBounds.Height - (int)_fltYOffset),
                    _selectionGlowRightBounds,
                    Color.White * _glowAlpha
                );
            }

            //	Current Player Name
            Graphics.DrawStrokedString
            (
                spriteBatch,
                ContentHandler._spriteFontMedium,
                curNameText,
                new Vector2((int)(curNameCenter.X - (curNameMeasure.X / 2.0f)), (int)(curNameCenter.Y - (curNameMeasure.Y / 2.0f))),
                Color.Cyan,
                Color.Black
            );
            // Ended here so that the head can use its own batch with a translation.
            spriteBatch.End();


            //	Draw current player face

            if (_curPlayer != null)
            {
                Vector2 headPos = new Vector2(42, curNameCenter.Y + 25);
                // The translation moves the head's drawing origin to 42 pixels from the left and
                // 25 pixels below the name's centre, so DrawHead can draw at zero-based
                // coordinates.
                spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateTranslation(headPos.X, headPos.Y, 0));
                _curPlayer.DrawHead(spriteBatch);
                spriteBatch.End();
            }
        }

        public bool IsAtPoint(Vector2 screenPosition)
        {
            // Strict comparisons leave out points that lie exactly on the rectangle's edges.
            if
            (
                screenPosition.X > _hoverRect.X && screenPosition.X < _hoverRect.X + _hoverRect.Width &&
                screenPosition.Y > _hoverRect.Y && screenPosition.Y < _hoverRect.Y + _hoverRect.Height
            )
            {
                return true;
            }

            return false;
        }
    }
}
