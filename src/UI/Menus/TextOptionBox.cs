/*
 * Shows a list of selectable text lines inside an option box, with its own up and down arrows and
 * a stretched scroll bar drawn beside the list. The constructor lays out the list area and a
 * 16-pixel column for the arrows and bar in local coordinates. Update passes mouse input, made
 * relative to the parent, to the text box. Draw paints the arrows and bar, then lets the text box
 * draw between an End and a fresh Begin of the caller's sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI.Menus
{
    class TextOptionBox : OptionBox
    {
        TextBox _characterNameTB;
        Vector2 _upArrowPosition;
        Vector2 _downArrowPosition;
        Vector2 _scrollBarPosition;
        Vector2 _scrollBarScale;

        Rectangle _upArrowBounds;
        Rectangle _downArrowBounds;
        Rectangle _scrollBarBounds;

        public TextOptionBox(Vector2 localPosition,
            int width, int height,
            string titleText)
            : base(localPosition, width, height, titleText) {

            // Example: width 200 and height 150 give tbWidth 170 and tbHeight 126, so the list is
            // 154 px wide and the arrow column starts at x+154. The down arrow sits at y+110, and
            // the scroll track runs from y+16 for 94 px.
            int x = (int)localPosition.X + 16;
            int y = (int)localPosition.Y + 50;
            int tbWidth = width - 30;
            int tbHeight = height - 24;

            _characterNameTB = new TextBox(new Rectangle(x, y, tbWidth - 16, tbHeight),
                                           new Rectangle(x + tbWidth - 16, y, 16, 16),
                                           new Rectangle(x + tbWidth - 16, y + tbHeight - 16, 16, 16), 
                                           new Rectangle(x + tbWidth - 16, y + 16, 16, tbHeight - 32), // 32 = 16 * 2 (y size of two arrows)
                                           new Rectangle(x + tbWidth - 16, y + 16, 16, tbHeight - 32)); // 32 = 16 * 2 (y size of two arrows)

            _upArrowPosition = new Vector2(x + tbWidth - 16, y);
            _downArrowPosition = new Vector2(x + tbWidth - 16, y + tbHeight - 16);
            _scrollBarPosition = new Vector2(x + tbWidth - 16, y + 16);
            _scrollBarScale = new Vector2(1, tbHeight - 32); // 32 = 16 * 2 (y size of two arrows)
             
            _upArrowBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "upArrow");
            _downArrowBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "downArrow");
            _scrollBarBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "scrollBar");
            // Shrinks the scroll bar source to the single pixel row one below its top; drawn with
            // _scrollBarScale, that row is stretched to fill the whole track height.
            _scrollBarBounds.Y += 1;
            _scrollBarBounds.Height = 1;
        }

        public void AddTextOption(string textOption) {
            _characterNameTB.AddChatLine(textOption);
        }

        public int GetSelectedIndex() {
            return _characterNameTB.GetSelectedIndex();
        }

        public override void Update(GameTime gameTime, Vector2 parentPosition) {

            base.Update(gameTime, parentPosition);

            float mouseX = Input.ScreenMousePosition.X - parentPosition.X;
            float mouseY = Input.ScreenMousePosition.Y - parentPosition.Y;

            // MouseDown is sent on every frame the button is held and MouseUp on every other
            // frame, while a line is selected only on the frame the press begins.
            if (Input.LeftMouseButtonDown) {
                _characterNameTB.MouseDown(mouseX, mouseY);
            } else {
                _characterNameTB.MouseUp();
            }

            if (Input.LeftMouseButtonPressed) {
                ChatLine chatLine = _characterNameTB.GetChatLineAtPoint(mouseX, mouseY);
                if (chatLine != null) {
                    _characterNameTB.SelectedChatLine = chatLine;
                }
            }

            _characterNameTB.Update(gameTime, mouseX, mouseY);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 parentPosition) {
            base.Draw(spriteBatch, parentPosition);

            // Draw up arrow
            spriteBatch.Draw(_hudTexture, parentPosition + _upArrowPosition,
                _upArrowBounds, Color.White);

            // Draw down arrow
            spriteBatch.Draw(_hudTexture, parentPosition + _downArrowPosition,
                _downArrowBounds, Color.White);

            // Draw scroll bar
            spriteBatch.Draw(_hudTexture, parentPosition + _scrollBarPosition,
                _scrollBarBounds, Color.White, 0.0f, Vector2.Zero, _scrollBarScale, SpriteEffects.None, 0.0f);
            
            // The caller must have begun the batch before Draw, since End throws otherwise. On
            // return the batch is open again in Immediate mode with the scissor rasterizer state,
            // so the caller must end it.
            spriteBatch.End();
            _characterNameTB.Draw(spriteBatch, parentPosition);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp,
               DepthStencilState.Default, Graphics._scissorRasterizerState);
        }
    }
}
