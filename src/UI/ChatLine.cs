/*
 * Wraps one chat message to a maximum width with the sprite font, caching the wrapped text and its
 * measured size, and draws it with a stroke. Category lines get a " - " marker when expanded or "
 * + " when collapsed, and their text is shifted right. Width and Height come from the cached
 * measurement. Setting ChatString does not re-wrap it, so FormatWithinBounds must run again before
 * the new text is drawn or measured.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
#endregion

namespace SpaceGame.UI
{
    class ChatLine
    {
        SpriteFont _spriteFont;

        string _chatString, _formattedChatString;
        Vector2 _formattedChatStringBoundsSize;

        /// <summary>
        /// Lines start expanded, so a new category line shows the " - " marker until Expanded is
        /// cleared.
        /// </summary>
        bool _isCategory, _hidden, _expanded = true;

        // constructor
        public ChatLine(SpriteFont spriteFont, string chatString, float maxWidth)
        {
            _spriteFont = spriteFont;
            _chatString = chatString;

            // Wrapping here fills the formatted string and size that Draw, Width and Height read.
            FormatWithinBounds(maxWidth);
        }

        // draw chat
        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color)
        {
            if (IsCategory)
            {
                if (Expanded)
                {
                    StringUtils.DrawStrokedString(spriteBatch, _spriteFont, " - ", position, color);
                }
                else
                {
                    StringUtils.DrawStrokedString(spriteBatch, _spriteFont, " + ", position, color);
                }

                // The 15 pixel offset leaves room for the marker drawn at the original position.
                StringUtils.DrawStrokedString(spriteBatch, _spriteFont, _formattedChatString, new Vector2(position.X + 15, position.Y), color);
            }
            else
            {
                StringUtils.DrawStrokedString(spriteBatch, _spriteFont, _formattedChatString, position, color);
            }
        }

        /// <summary>
        /// Call again after changing ChatString or the available width. The measured size is of the
        /// wrapped text, so a long line wrapped into three rows reports three rows of height.
        /// </summary>
        public void FormatWithinBounds(float maxWidth)
        {
            _formattedChatString = StringUtils.WrapText(_spriteFont, _chatString, maxWidth);
            _formattedChatStringBoundsSize = _spriteFont.MeasureString(_formattedChatString);
        }

        public string ChatString { get { return _chatString; } set { _chatString = value; } }
        public bool IsCategory { get { return _isCategory; } set { _isCategory = value; } }
        public bool Hidden { get { return _hidden; } set { _hidden = value; } }
        public bool Expanded { get { return _expanded; } set { _expanded = value; } }
        /// <summary>
        /// Width and Height leave out the 15 pixel shift used for category lines.
        /// </summary>
        public float Width { get { return _formattedChatStringBoundsSize.X; } }
        public float Height { get { return _formattedChatStringBoundsSize.Y; } }
    }
}
