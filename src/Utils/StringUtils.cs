/*
 * Word-wraps text for a SpriteFont by splitting on single spaces and measuring words with
 * MeasureString. Also draws text with a one-pixel black outline. The wrap methods only insert '\n'
 * breaks; every word keeps a trailing space.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using System.Linq;
using SpaceGame;
using SpaceGame.Entities;

namespace SpaceGame.Utils
{
    class StringUtils
    {
        /// <summary>
        /// Builds each line as text and measures the whole candidate line, trailing spaces
        /// included.
        /// </summary>
        public static String WrapText3(SpriteFont spriteFont, String text, float maxWidth) 
        {
            String line = String.Empty;
            String returnString = String.Empty;
            String[] wordArray = text.Split(' ');

            foreach (String word in wordArray)
            {
                // Length() is the magnitude of the measured size vector, sqrt(width² + height²),
                // so the line height also counts toward maxWidth.
                if (spriteFont.MeasureString(line + word).Length() > maxWidth)
                {
                    // If the first word alone is too wide, an empty line is flushed and the result
                    // starts with a newline.
                    returnString = returnString + line + '\n';
                    line = String.Empty;
                }

                line = line + word + ' ';
            }

            return returnString + line;
        }

        /// <summary>
        /// Greedy wrap that keeps a running line width instead of re-measuring the line. Each word
        /// adds its own width plus one space width.
        /// </summary>
        public static string WrapText2(SpriteFont spriteFont, string Text, float MaxLineWidth)
        {
            string[] Words = Text.Split(' ');
            StringBuilder SB = new StringBuilder();
            float lineWidth = 0f;
            float spaceWidth = spriteFont.MeasureString(" ").X;

            foreach (string Word in Words)
            {
                Vector2 Size = spriteFont.MeasureString(Word);
                // The strict < puts a word exactly filling the line onto a new line. With max 100,
                // space 5 and words 40, 40, 30: the width goes 45, then 90, and 90 + 30 is not
                // below 100, so the third word starts a new line with a width of 35.
                if (lineWidth + Size.X < MaxLineWidth)
                {
                    SB.Append(Word + " ");
                    lineWidth += Size.X + spaceWidth;
                }
                else
                {
                    // A word wider than the limit still gets its own line, and a too-wide first
                    // word makes the result start with a newline.
                    SB.Append("\n" + Word + " ");
                    lineWidth = Size.X + spaceWidth;
                }
            }

            return SB.ToString();
        }

        /// <summary>
        /// Produces the same result as WrapText2 for the same inputs. Consecutive spaces yield
        /// empty words that each add a space width.
        /// </summary>
        public static String WrapText(SpriteFont spriteFont, String text, float maxLineWidth)
        {
            String[] words = text.Split(' ');
            StringBuilder sb = new StringBuilder();
            float lineWidth = 0f;
            float spaceWidth = spriteFont.MeasureString(" ").X;
            foreach (String word in words)
            {
                Vector2 size = spriteFont.MeasureString(word);
                if (lineWidth + size.X < maxLineWidth)
                {
                    sb.Append(word + " ");
                    lineWidth += size.X + spaceWidth;
                }
                else
                {
                    sb.Append("\n" + word + " ");
                    lineWidth = size.X + spaceWidth;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Draws four black copies shifted one pixel left, right, up and down, then the text in the
        /// requested color. The colored copy comes last so it sits on top of the outline.
        /// </summary>
        public static void DrawStrokedString(SpriteBatch spriteBatch, SpriteFont spriteFont, string message, Vector2 position, Color color)
        {
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X - 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X + 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y - 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y + 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, position, color);
        }
    }
}
