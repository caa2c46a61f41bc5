/*
 * Declares the handler signature for a confirm press: it takes a sender and EventArgs and returns
 * nothing.
 */
using System;

namespace SpaceGame.UI.Menus
{
    public delegate void ConfirmPressedHandler(object sender, EventArgs e);
}
