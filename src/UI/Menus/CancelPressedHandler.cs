/*
 * Declares the handler signature for a cancel press: it takes a sender and EventArgs and returns
 * nothing.
 */
using System;

namespace SpaceGame.UI.Menus
{
    public delegate void CancelPressedHandler(object sender, EventArgs e);
}
