/*
 * Defines a button UI element that adds no behaviour of its own and passes every constructor
 * argument straight to UIElement.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI
{
    class Button : UIElement
    {
        /// <summary>
        /// Creates a new button UI element.
        /// </summary>
        public Button(int posX, int posY, Texture2D texture, Rectangle spriteBounds, String name, bool draggable, bool permanent)
            : base(posX, posY, texture, spriteBounds, name, draggable, permanent)
        {

        }



    }
}
