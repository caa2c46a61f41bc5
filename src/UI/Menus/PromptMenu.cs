/*
 * Shows a modal confirm or cancel prompt. The constructor word-wraps the message to a width of
 * 210, LoadContent pulls the panel pieces from the HUD sprite sheet, and Draw dims the screen
 * before building a panel sized to the text. Callers attach handlers; Pressed hit-tests the two
 * 22-pixel buttons below the top piece and raises ConfirmPressed or CancelPressed before CleanUp
 * unhooks the stored handlers and sets _isDead. LoadContent must run before Draw, because Draw
 * uses the rectangles and textures it fills.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame.UI.Menus
{
  class PromptMenu : Menu
  {
    #region EVENTS
    public delegate void ConfirmPressedHandler(object sender, EventArgs args);
    public delegate void CancelPressedHandler(object sender, EventArgs args);

    public event ConfirmPressedHandler ConfirmPressed;
    public event CancelPressedHandler CancelPressed;
    #endregion
    #region Private Fields
    private string _promptMessage;

    private Rectangle _inputGumpConfirmation;
    private Rectangle _inputGumpPromptBottom;
    private Rectangle _inputGumpPromptSides;
    /// <summary>
    /// Offset of the text panel from the menu position; the side strip, the bottom piece and the
    /// text are all placed relative to it.
    /// </summary>
    private Vector2 _localPromptStartPos = new Vector2(93, 34);
    private Vector2 _textOffset = new Vector2(12, 9);
    /// <summary>
    /// Panel height already covered before the stretched side strip begins.
    /// </summary>
    private int _promptBaseHeight = 31;

    private Texture2D _blackSquare;
    private Rectangle _blackSquareRect;

    /// <summary>
    /// The last handlers attached, remembered so that CleanUp can unsubscribe them.
    /// </summary>
    private ConfirmPressedHandler _curConfirmPressedHandler;
    private CancelPressedHandler _curCancelPressedHandler;
    #endregion
    #region Public Properties
    /// <summary>
    /// Set by CleanUp to mark the prompt as finished.
    /// </summary>
    public bool _isDead;
    #endregion
    #region Constructors
    public PromptMenu(string promptMessage)
    {
      _promptMessage = StringUtils.WrapText(ContentHandler._spriteFont, promptMessage, 210);
    }
    #endregion
    #region Public Methods
    protected override void LoadContent()
    {
      base.LoadContent();

      _baseMenuBounds = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "inputGumpTop");
      _inputGumpConfirmation = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "inputGumpConfirmation");
      _inputGumpPromptBottom = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "inputGumpPromptBottom");
      _inputGumpPromptSides = ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "inputGumpPromptSides");
      // Keeps a single pixel row of the side piece, one pixel below its top, so Draw can stretch
      // it vertically to any height.
      _inputGumpPromptSides.Height = 1;
      _inputGumpPromptSides.Y += 1;

      _blackSquare = ContentHandler.GetTexture("Sprites/blackSquare");
      // One texel of the black sprite, scaled to screen size in Draw for the dimming overlay.
      _blackSquareRect = new Rectangle(1, 1, 1, 1);
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
    }

    /// <summary>
    /// Only the most recently attached handler is remembered for removal in CleanUp.
    /// </summary>
    public void AttachConfirmPressedHandler(ConfirmPressedHandler confirmPressedHandler)
    {
      _curConfirmPressedHandler = confirmPressedHandler;
      ConfirmPressed += confirmPressedHandler;
    }

    public void AttachCancelPressedHandler(CancelPressedHandler cancelPressedHandler)
    {
      _curCancelPressedHandler = cancelPressedHandler;
      CancelPressed += cancelPressedHandler;
    }

    public void Pressed(float x, float y)
    {
      Vector2 measureString = ContentHandler._spriteFont.MeasureString(_promptMessage);
      // Both buttons sit below the menu's Height, 5 px down and 22 px square with their edges
      // excluded: confirm at x + 99, cancel at x + 127. For example, at position (100, 200) with
      // Height 50, confirm spans x 199 to 221 and y 255 to 277.
      Vector2 acceptPressPosition = _position + new Vector2(0, Height) + new Vector2(99, 5);
      Vector2 cancelPressPosition = _position + new Vector2(0, Height) + new Vector2(127, 5);
      if (x > acceptPressPosition.X && x < acceptPressPosition.X + 22 && y > acceptPressPosition.Y && y < acceptPressPosition.Y + 22)
      {
        // Handlers run before CleanUp removes them, and the prompt closes after either button.
        ConfirmPressed?.Invoke(this, new EventArgs());
        CleanUp();
      }
      else if (x > cancelPressPosition.X && x < cancelPressPosition.X + 22 && y > cancelPressPosition.Y && y < cancelPressPosition.Y + 22)
      {
        CancelPressed?.Invoke(this, new EventArgs());
        CleanUp();
      }
    }

    public override void CleanUp()
    {
      base.CleanUp();

      if (_curCancelPressedHandler != null)
      {
        ConfirmPressed -= _curConfirmPressedHandler;
      }
      if (_curCancelPressedHandler != null)
      {
        CancelPressed -= _curCancelPressedHandler;
      }

      _isDead = true;
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      // Dims the whole screen to 75% black by scaling the one-texel source to SCREEN_WIDTH by
      // SCREEN_HEIGHT.
      spriteBatch.Draw(_blackSquare, Vector2.Zero, _blackSquareRect, Color.White * 0.75f, 0, Vector2.Zero, new Vector2(SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT), SpriteEffects.None, 0);
      Vector2 measureString = ContentHandler._spriteFont.MeasureString(_promptMessage);
      // Panel height is the text height plus the 9-pixel text offset and 5 pixels of padding, and
      // the side strip fills what remains after the base 31 and the bottom piece. For example,
      // 40-pixel text gives 54, and with a 6-pixel bottom piece the strip stretches 17 pixels.
      int promptHeight = (int)(_textOffset.Y + measureString.Y + 5);
      int promptExpandedHeight = promptHeight - _promptBaseHeight - _inputGumpPromptBottom.Height;

      spriteBatch.Draw(_hudTexture, _position + _localPromptStartPos + new Vector2(0, _promptBaseHeight), _inputGumpPromptSides, Color.White, 0, Vector2.Zero, new Vector2(1, promptExpandedHeight), SpriteEffects.None, 0);
      // The bottom piece is placed so that it ends exactly at promptHeight below the panel start.
      spriteBatch.Draw(_hudTexture, _position + _localPromptStartPos + new Vector2(0, promptHeight - _inputGumpPromptBottom.Height), _inputGumpPromptBottom, Color.White);
      spriteBatch.Draw(_hudTexture, _position, _baseMenuBounds, Color.White);
      spriteBatch.Draw(_hudTexture, _position + new Vector2(0, _baseMenuBounds.Height), _inputGumpConfirmation, Color.White);

      Graphics.DrawStrokedString(spriteBatch, _promptMessage, _position + _localPromptStartPos + _textOffset, Color.Cyan);
    }
    #endregion
    #region Private Methods
    #endregion
  }
}
