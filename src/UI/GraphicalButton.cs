using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.UI
{
    /// <summary>
    /// Push button of a window, drawn from a compiled sprite sheet in four looks: active or
    /// inactive, each up or held down. Positions are local to the owning window. Pressed fires when
    /// the mouse is released over the button after being pressed on it; Active only picks the
    /// look, so the owner's handler decides whether a press does anything.
    /// </summary>
    class GraphicalButton
    {
        public event ButtonPressedHandler Pressed;

        private Vector2 _localPosition;
        private Texture2D _texture;

        private Rectangle _inactiveBounds;
        private Rectangle _inactiveDepressedBounds;
        private Rectangle _activeBounds;
        private Rectangle _activeDepressedBounds;

        private bool _active;
        /// <summary>
        /// Set by a press on the button and cleared on the release.
        /// </summary>
        private bool _pressing;
        private bool _hovering;

        public GraphicalButton(Vector2 localPosition, string texturePath, string textureMapPath,
            string inactiveName, string inactiveDepressedName, string activeName, string activeDepressedName)
        {
            _localPosition = localPosition;
            _texture = ContentHandler.GetTexture(texturePath);
            _inactiveBounds = ContentHandler.GetCompiledRectangle(textureMapPath, inactiveName);
            _inactiveDepressedBounds = ContentHandler.GetCompiledRectangle(textureMapPath, inactiveDepressedName);
            _activeBounds = ContentHandler.GetCompiledRectangle(textureMapPath, activeName);
            _activeDepressedBounds = ContentHandler.GetCompiledRectangle(textureMapPath, activeDepressedName);
        }

        /// <summary>
        /// For owners that pass the mouse on through MouseDown and MouseUp: only tracks the hover.
        /// </summary>
        public void Update(GameTime gameTime, float localMouseX, float localMouseY)
        {
            _hovering = IsAtPoint(localMouseX, localMouseY);
        }

        /// <summary>
        /// For owners that don't pass the mouse on: reads the game's mouse itself, relative to the
        /// owner's screen position, and presses and releases the button on the button's edges.
        /// </summary>
        public void UpdateNew(GameTime gameTime, float parentX, float parentY)
        {
            float localMouseX = GameInput._currentMouseState.X - parentX;
            float localMouseY = GameInput._currentMouseState.Y - parentY;

            bool leftDown = GameInput._currentMouseState.LeftButton == ButtonState.Pressed;
            bool leftWasDown = GameInput._oldMouseState.LeftButton == ButtonState.Pressed;

            if (leftDown && !leftWasDown)
            {
                MouseDown(localMouseX, localMouseY);
            }
            else if (!leftDown && leftWasDown)
            {
                MouseUp(localMouseX, localMouseY);
            }

            Update(gameTime, localMouseX, localMouseY);
        }

        /// <summary>
        /// A press elsewhere also drops a press whose release the owner never passed on.
        /// </summary>
        public void MouseDown(float localMouseX, float localMouseY)
        {
            _pressing = IsAtPoint(localMouseX, localMouseY);
        }

        public void MouseUp(float localMouseX, float localMouseY)
        {
            bool fire = _pressing && IsAtPoint(localMouseX, localMouseY);
            _pressing = false;

            if (fire && Pressed != null)
            {
                Pressed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hit test against the up look's size; strict, so the edge is outside.
        /// </summary>
        public bool IsAtPoint(float localMouseX, float localMouseY)
        {
            return localMouseX > _localPosition.X && localMouseX < _localPosition.X + _activeBounds.Width &&
                localMouseY > _localPosition.Y && localMouseY < _localPosition.Y + _activeBounds.Height;
        }

        /// <summary>
        /// Needs a begun sprite batch. The held-down look shows only while the mouse that pressed
        /// the button is still over it.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float parentX, float parentY)
        {
            bool down = _pressing && _hovering;
            Rectangle bounds;
            if (_active)
            {
                bounds = down ? _activeDepressedBounds : _activeBounds;
            }
            else
            {
                bounds = down ? _inactiveDepressedBounds : _inactiveBounds;
            }

            spriteBatch.Draw(_texture, new Vector2(parentX + _localPosition.X, parentY + _localPosition.Y), bounds, Color.White);
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
    }
}
