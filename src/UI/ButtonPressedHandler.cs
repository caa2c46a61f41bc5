/*
 * Declares the handler signature for a button press: it takes a sender and EventArgs and returns
 * nothing.
 */
using System;

namespace SpaceGame.UI
{
    public delegate void ButtonPressedHandler(object sender, EventArgs e);
}
