/*
 * Draws a titled HUD menu frame from one shared sprite sheet: a three-piece title bar above a
 * bordered option holder, stretched to a chosen width and height. The constructor stores position,
 * size and title, then calls LoadContent, which fetches the texture and named source rectangles
 * through ContentHandler and cuts each middle piece down to a one-pixel slice. Draw adds the
 * parent position to the local offset and stretches those slices with the scale argument of
 * SpriteBatch.Draw to fill the gaps between corner pieces. It then centers the outlined title
 * text. Update is empty here and left for subclasses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI.Menus
{
    class OptionBox
    {
        #region Smalls
        /// <summary>
        /// Texture asset path and the map asset whose named entries give each piece's source
        /// rectangle on that texture.
        /// </summary>
        protected static String _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
        protected static String _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";
        #endregion

        #region Bigs

        protected Texture2D _hudTexture;

        /// <summary>
        /// Title bar pieces: a left cap, a middle piece stretched horizontally, and a right cap.
        /// </summary>
        protected Rectangle _menuTitleDisplayLeftBounds;
        protected Rectangle _menuTitleDisplayMidBounds;
        protected Rectangle _menuTitleDisplayRightBounds;

        /// <summary>
        /// Border pieces of the option holder; the four middle pieces are trimmed to one pixel in
        /// LoadContent and scaled along their edge when drawn.
        /// </summary>
        protected Rectangle _optionHolderTopLeftBounds;
        protected Rectangle _optionHolderBottomLeftBounds;
        protected Rectangle _optionHolderLeftMidBounds;
        protected Rectangle _optionHolderBottomRightBounds;
        protected Rectangle _optionHolderBottomMidBounds;
        protected Rectangle _optionHolderRightMidBounds;
        protected Rectangle _optionHolderTopRightBounds;
        protected Rectangle _optionHolderTopMidBounds;

        /// <summary>
        /// Offset from the parent position passed to Update and Draw, so a parent can move the
        /// whole box.
        /// </summary>
        protected Vector2 _localPosition;

        protected int _width;
        protected int _height;
        private String _titleText;

        /// <summary>
        /// Only the Y component is used, for the text's top; the text's X comes from centering in
        /// Draw.
        /// </summary>
        static Vector2 menuTitleDisplayTextOffset = new Vector2(20, 16); // offset for the text from the top left of the option box menu
        /// <summary>
        /// Where the stretched title middle strip starts, relative to the box origin.
        /// </summary>
        static Vector2 menuTitleDisplayMidOffset = new Vector2(21, 5);
        /// <summary>
        /// Top-left corner of the option holder, placed below the title bar.
        /// </summary>
        static Vector2 menuOptionDisplayStartOffset = new Vector2(10, 31);

        #endregion

        #region Init

        public OptionBox(Vector2 localPosition, int width, int height, String titleText)
        {
            this._localPosition = localPosition;

            this._width = width;
            this._height = height;
            this._titleText = titleText;

            // Because LoadContent is virtual, an override runs here before a derived class's
            // constructor body has set its own fields.
            LoadContent();
        }

        #region LoadContent
        protected virtual void LoadContent()
        {
            this._hudTexture = ContentHandler.GetTexture(_hudSpriteSheetPath);

            this._menuTitleDisplayLeftBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "menuTitleDisplayLeft");
            this._menuTitleDisplayMidBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "menuTitleDisplayMid");
            // Moves one pixel in from the piece's edge and keeps a single column, so scaling
            // repeats an inner column; for example X=100, Width=8 becomes X=101, Width=1.
            this._menuTitleDisplayMidBounds.X += 1;
            this._menuTitleDisplayMidBounds.Width = 1;
            this._menuTitleDisplayRightBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "menuTitleDisplayRight");

            this._optionHolderTopLeftBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderTopLeft");
            this._optionHolderLeftMidBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderLeftMid");
            // Same trimming vertically, keeping one row so the side edge can be stretched to any
            // height.
            this._optionHolderLeftMidBounds.Y += 1;
            this._optionHolderLeftMidBounds.Height = 1;
            this._optionHolderBottomLeftBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderBottomLeft");
            this._optionHolderBottomMidBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderBottomMid");
            this._optionHolderBottomMidBounds.X += 1;
            this._optionHolderBottomMidBounds.Width = 1;
            this._optionHolderBottomRightBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderBottomRight");
            this._optionHolderRightMidBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderRightMid");
            this._optionHolderRightMidBounds.Y += 1;
            this._optionHolderRightMidBounds.Height = 1;
            this._optionHolderTopRightBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderTopRight");
            this._optionHolderTopMidBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "optionHolderTopMid");
            this._optionHolderTopMidBounds.X += 1;
            this._optionHolderTopMidBounds.Width = 1;
        }
        #endregion

        #endregion

        #region Update
        public virtual void Update(GameTime gameTime, Vector2 parentPosition)
        {
        }
        #endregion

        #region Draw
        public virtual void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            // Default overload that also draws the title bar.
            Draw(spriteBatch, parentPosition, true);
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 parentPosition, bool drawHolder)
        {
            // Space left for the stretched middle between the two caps; with _width 200 and
            // 20-pixel caps it is 160, and scaling the one-pixel slice by 160 fills it exactly.
            int widthInbetween = _width - _menuTitleDisplayLeftBounds.Width - _menuTitleDisplayRightBounds.Width;

            Vector2 totalParentPosition = parentPosition + _localPosition;

            // Only the title bar depends on this flag; the holder border and title text are drawn
            // either way.
            if (drawHolder)
            {
                spriteBatch.Draw(this._hudTexture, totalParentPosition, _menuTitleDisplayLeftBounds, Color.White);
                spriteBatch.Draw(this._hudTexture, totalParentPosition + menuTitleDisplayMidOffset, _menuTitleDisplayMidBounds, Color.White, 0, Vector2.Zero, new Vector2(widthInbetween, 1), SpriteEffects.None, 0);
                spriteBatch.Draw(this._hudTexture, totalParentPosition + new Vector2(_menuTitleDisplayLeftBounds.Width + widthInbetween, 0), _menuTitleDisplayRightBounds, Color.White);
            }

            spriteBatch.Draw(this._hudTexture, totalParentPosition + menuOptionDisplayStartOffset, _optionHolderTopLeftBounds, Color.White);

            // Lengths of the stretched edges: the box size minus the corner sizes, with fixed
            // pixel adjustments on the bottom, right and top edges.
            int heightInbetween = _height - _optionHolderTopLeftBounds.Height - _optionHolderBottomLeftBounds.Height;
		    int widthInbetweenBottom = _width - _optionHolderBottomLeftBounds.Width - _optionHolderBottomRightBounds.Width - 21;
		    int heightInbetweenRight = _height - _optionHolderBottomRightBounds.Height - _optionHolderTopRightBounds.Height - 15;
		    int widthInbetweenTop = _width - _optionHolderTopLeftBounds.Width - _optionHolderTopRightBounds.Width + 2 - 21;

            // The top edge is placed from a fixed offset rather than from
            // menuOptionDisplayStartOffset, and the top-right corner and right edge are chained
            // from it, so moving the top edge moves the right side too.
            Vector2 topMidPosition = totalParentPosition + new Vector2(37, 46);
            Vector2 topRightPosition = topMidPosition + new Vector2(widthInbetweenTop, 0);
            // The right edge sits 3 pixels right of the top-right corner, directly below it.
            Vector2 rightMidPosition = topRightPosition + new Vector2(3, _optionHolderTopRightBounds.Height);

            // Left edge starts one pixel right of the holder origin, just below the top-left
            // corner, and is scaled down by heightInbetween.
            spriteBatch.Draw(this._hudTexture, 
                totalParentPosition + menuOptionDisplayStartOffset + new Vector2(1, _optionHolderTopLeftBounds.Height), 
                _optionHolderLeftMidBounds,
                Color.White, 0, Vector2.Zero, 
                new Vector2(1, heightInbetween), SpriteEffects.None,0);
		    spriteBatch.Draw(this._hudTexture, 
                totalParentPosition + menuOptionDisplayStartOffset + new Vector2(1, _optionHolderTopLeftBounds.Height + heightInbetween), 
                _optionHolderBottomLeftBounds,
                Color.White);
		    // The bottom edge is drawn one pixel lower than the bottom-left corner.
		    spriteBatch.Draw(this._hudTexture, 
                totalParentPosition + menuOptionDisplayStartOffset + new Vector2(1 + _optionHolderBottomLeftBounds.Width, _optionHolderTopLeftBounds.Height + heightInbetween + 1), 
                _optionHolderBottomMidBounds,
                Color.White, 0, Vector2.Zero, 
                new Vector2(widthInbetweenBottom, 1), SpriteEffects.None, 0);
		    spriteBatch.Draw(this._hudTexture, 
                totalParentPosition + menuOptionDisplayStartOffset + new Vector2(1 + _optionHolderBottomLeftBounds.Width + widthInbetweenBottom, _optionHolderTopLeftBounds.Height + heightInbetween), 
                _optionHolderBottomRightBounds,
                Color.White);
            spriteBatch.Draw(this._hudTexture, 
                topMidPosition, 
                _optionHolderTopMidBounds,
                Color.White, 0, Vector2.Zero, 
                new Vector2(widthInbetweenTop, 1), SpriteEffects.None,0);
            spriteBatch.Draw(this._hudTexture, 
                topRightPosition, 
                _optionHolderTopRightBounds,
                Color.White);
            spriteBatch.Draw(this._hudTexture, 
                rightMidPosition, 
                _optionHolderRightMidBounds,
                Color.White, 0, Vector2.Zero, 
                new Vector2(1, heightInbetweenRight), SpriteEffects.None,0);
            Vector2 stringMeasurements = ContentHandler._spriteFont.MeasureString(_titleText);
            // Integer division truncates, so an odd width puts the center half a pixel left.
            int centerX = (int)(totalParentPosition.X + this._width / 2);

            // Text X is the center minus half the measured width, cast to int to land on whole
            // pixels; with the box at X 100, width 200 and text 60 wide, centerX is 200 and the
            // text starts at 170.
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, this._titleText,
            new Vector2((int)(centerX - stringMeasurements.X / 2), (int)(totalParentPosition.Y + menuTitleDisplayTextOffset.Y))
                                        , Color.Cyan, Color.Black);
        }
        #endregion
    }
}
