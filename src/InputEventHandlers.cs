/*
 * Delegate shapes for character-entered and key events, each taking a sender and args.
 */
namespace SpaceGame
{
    public delegate void CharEnteredHandler(object sender, CharacterEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
