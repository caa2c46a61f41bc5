using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame
{
    /// <summary>
    /// A typed character, with the keyboard layout and repeats already applied by the window.
    /// </summary>
    public class CharacterEventArgs : EventArgs
    {
        private readonly char _character;

        public CharacterEventArgs(char character)
        {
            _character = character;
        }

        public char Character
        {
            get { return _character; }
        }
    }

    public class KeyEventArgs : EventArgs
    {
        private readonly Keys _keyCode;

        public KeyEventArgs(Keys keyCode)
        {
            _keyCode = keyCode;
        }

        public Keys KeyCode
        {
            get { return _keyCode; }
        }
    }

    /// <summary>
    /// Hands on the game window's text input as events, for typing text such as chat, which the
    /// polled keyboard state cannot give (layouts, shift, key repeat).
    /// </summary>
    static class EventInput
    {
        /// <summary>
        /// A character was typed.
        /// </summary>
        public static event CharEnteredHandler CharEntered;

        /// <summary>
        /// A key went down, repeats included.
        /// </summary>
        public static event KeyEventHandler KeyDown;

        private static bool _initialized;

        /// <summary>
        /// Hooks the window once; later calls do nothing.
        /// </summary>
        public static void Initialize(GameWindow window)
        {
            if (_initialized)
            {
                return;
            }
            window.TextInput += (sender, e) => OnCharEntered(e.Character);
            window.KeyDown += (sender, e) => OnKeyDown(e.Key);
            _initialized = true;
        }

        private static void OnCharEntered(char character)
        {
            if (CharEntered != null)
            {
                CharEntered(null, new CharacterEventArgs(character));
            }
        }

        private static void OnKeyDown(Keys key)
        {
            if (KeyDown != null)
            {
                KeyDown(null, new KeyEventArgs(key));
            }
        }
    }
}
