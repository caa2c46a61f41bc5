/*
 * Polls the mouse and keyboard once per frame and keeps the previous and current snapshots in
 * static fields, so every instance and the static properties share one state. Update must run each
 * frame before other code reads the flags: it shifts current into old, reads new states, then
 * derives the left-button flags and cursor position from the two mouse snapshots.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame
{
    class Input
    {
        public static KeyboardState _oldKeyboardState;
        public static KeyboardState _currentKeyboardState;
        public static MouseState _oldMouseState;
        public static MouseState _currentMouseState;
        /// <summary>
        /// Pressed is true only on the frame a press begins, while Down stays true on every frame
        /// the button is held.
        /// </summary>
        public static bool _leftMouseButtonPressed = false;
        public static bool _leftMouseButtonDown = false;
        private static Vector2 _screenMousePosition = new Vector2(0, 0);

        public Input()
        {
            // With empty starting states, a button already held at the first Update counts as
            // newly pressed.
            _currentKeyboardState = new KeyboardState();
            _currentMouseState = new MouseState();
        }

        public void Update(GameTime gameTime)
        {
            // Old must be copied before the new poll; otherwise old and current would match and no
            // press would be seen.
            _oldMouseState = _currentMouseState;
            _currentMouseState = Mouse.GetState();

            _oldKeyboardState = _currentKeyboardState;
            _currentKeyboardState = Keyboard.GetState();

            HandleMouse();
            HandleKeyboard();
        }

        private void HandleMouse()
        {

            // Both flags are cleared on each call so neither carries over from an earlier frame.
            _leftMouseButtonDown = false;
            _leftMouseButtonPressed = false;

            _screenMousePosition.X = _currentMouseState.X;
            _screenMousePosition.Y = _currentMouseState.Y;

            if (_currentMouseState.LeftButton == ButtonState.Pressed)
            {
                _leftMouseButtonDown = true;
                // Held over frames 1 to 3, Down is true on all three and Pressed only on frame 1.
                if (_oldMouseState.LeftButton == ButtonState.Released)
                {
                    _leftMouseButtonPressed = true;
                }


            }

        }

        private void HandleKeyboard()
        {
        }



        public KeyboardState OldKeyboardState
        {
            get { return _oldKeyboardState; }
            set { _oldKeyboardState = value; }
        }

        public KeyboardState CurrentKeyboardState
        {
            get { return _currentKeyboardState; }
            set { _currentKeyboardState = value; }
        }

        public MouseState OldMouseState
        {
            get { return _oldMouseState; }
            set { _oldMouseState = value; }
        }

        public MouseState CurrentMouseState
        {
            get { return _currentMouseState; }
            set { _currentMouseState = value; }
        }

        public static bool LeftMouseButtonDown
        {
            get { return _leftMouseButtonDown; }
            set { _leftMouseButtonDown = value; }
        }

        public static bool LeftMouseButtonPressed
        {
            get { return _leftMouseButtonPressed; }
            set { _leftMouseButtonPressed = value; }
        }

        public static Vector2 ScreenMousePosition
        {
            get { return _screenMousePosition; }
            set { _screenMousePosition = value; }
        }


    }
}
