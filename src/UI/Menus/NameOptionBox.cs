using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Option box holding a name the player types, for a new character or world. Typed characters
    /// come from EventInput, so the keyboard layout and key repeat apply; only letters, digits,
    /// spaces, '-' and '_' are kept, as a world's name also names its save file. Enter raises
    /// EnterPressed. The owner calls CleanUp when the box goes, to stop listening.
    /// </summary>
    class NameOptionBox : OptionBox
    {
        public event EventHandler EnterPressed;

        private string _text = "";
        private int _maxLength;

        public NameOptionBox(Vector2 localPosition, int width, int height, string titleText, int maxLength)
            : base(localPosition, width, height, titleText)
        {
            _maxLength = maxLength;

            EventInput.CharEntered += CharEntered;
            EventInput.KeyDown += KeyDown;
        }

        public void CleanUp()
        {
            EventInput.CharEntered -= CharEntered;
            EventInput.KeyDown -= KeyDown;
        }

        private void CharEntered(object sender, CharacterEventArgs e)
        {
            char c = e.Character;
            if (_text.Length < _maxLength && (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_'))
            {
                _text += c;
            }
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back && _text.Length > 0)
            {
                _text = _text.Substring(0, _text.Length - 1);
            }
            else if (e.KeyCode == Keys.Enter && EnterPressed != null)
            {
                EnterPressed(this, EventArgs.Empty);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 parentPosition)
        {
            base.Draw(spriteBatch, parentPosition);

            // The text, with a cursor after it, is centred in the holder on the same row as the
            // other boxes' options.
            string shownText = _text + "_";
            Vector2 textSize = ContentHandler._spriteFont.MeasureString(shownText);
            Vector2 boxPosition = parentPosition + _localPosition;
            int centerY = 44 + _height / 2 - _optionHolderBottomRightBounds.Height;
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, shownText,
                new Vector2((int)(boxPosition.X + _width / 2 - textSize.X / 2), (int)(boxPosition.Y + centerY - textSize.Y / 2)), Color.Cyan, Color.Black);
        }

        /// <summary>
        /// The typed name without leading or trailing spaces.
        /// </summary>
        public string Text
        {
            get { return _text.Trim(); }
        }
    }
}
