/*
 * Base for on-screen UI pieces. It holds a screen position, a size, a texture and a source
 * rectangle in it, plus flags for dragging, hiding, permanence and removal. Drawing copies the
 * source rectangle to the position in its own SpriteBatch pass, Update keeps the element on
 * screen, and IsAtPoint does a per-pixel hit test against the texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Entities;

namespace SpaceGame.UI
{
    class UIElement
    {
        // Attributes
        protected float _x, _y;
        protected int _width, _height;
        protected Rectangle _spriteBounds;
        protected bool _draggable = true;
        protected bool _permanent;
        protected bool _hidden;
        /// <summary>
        /// Set when the element is to be discarded; Container.Close sets it.
        /// </summary>
        protected bool _isDead;
        protected string _name = "Default";

        // Sprite Attributes
        protected Texture2D _texture;

        /// <summary>
        /// Sets only the position; texture, bounds and size are left for the subclass to fill in,
        /// as Container's config constructor does.
        /// </summary>
        public UIElement(int posX, int posY)
        {
            _x = posX;
            _y = posY;
        }

        public UIElement(int posX, int posY, Texture2D texture, Rectangle spriteBounds)
        {
            _x = posX;
            _y = posY;
            _texture = texture;
            _spriteBounds = spriteBounds;
            // The size comes from the source rectangle, so the element is exactly as large as its
            // sprite.
            _width = (int)spriteBounds.Width;
            _height = (int)spriteBounds.Height;
        }

        public UIElement(int posX, int posY, Texture2D texture, Rectangle spriteBounds, string name, bool draggable, bool permanent)
        {
            _x = posX;
            _y = posY;
            _texture = texture;
            _spriteBounds = spriteBounds;
            _width = (int)_spriteBounds.Width;
            _height = (int)_spriteBounds.Height;
            _name = name;
            _draggable = draggable;
            _permanent = permanent;
        }

        /// <summary>
        /// Works like the previous constructor but draws from the shared UISpriteSheet texture.
        /// </summary>
        public UIElement(int posX, int posY, Rectangle spriteBounds, string name, bool draggable, bool permanent)
        {
            _x = posX;
            _y = posY;
            _texture = ContentHandler.GetTexture("UISpriteSheet");
            _spriteBounds = spriteBounds;
            _width = _spriteBounds.Width;
            _height = _spriteBounds.Height;
            _name = name;
            _draggable = draggable;
            _permanent = permanent;
        }

        public virtual void Touched(float mouseX, float mouseY)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Passes null as the item; Container's override treats null as skipping nothing.
            Draw(spriteBatch, null);
        }

        public virtual void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            // Runs its own Begin/End, so it cannot be called while another pass on the same
            // SpriteBatch is open.
            spriteBatch.Begin();
            spriteBatch.Draw(_texture, new Vector2(_x, _y), _spriteBounds, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Clamps the element onto the screen. Example with an 800-wide screen: an element 100 wide
        /// at X 750 moves to 700. The low-edge checks run second, so an element wider or taller
        /// than the screen ends up at 0 and hangs past the right or bottom edge.
        /// </summary>
        public virtual void Update(GameTime gameTime, Hud hud)
        {
            if (X + Width > SpaceGame.SCREEN_WIDTH) { X = SpaceGame.SCREEN_WIDTH - Width; }
            if (X < 0) { X = 0; }

            if (Y + Height > SpaceGame.SCREEN_HEIGHT) { Y = SpaceGame.SCREEN_HEIGHT - Height; }
            if (Y < 0) { Y = 0; }
        }

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool Draggable
        {
            get { return _draggable; }
            set { _draggable = value; }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        public bool Permanent
        {
            get { return _permanent; }
            set { _permanent = value; }
        }

        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }

        /// <summary>
        /// Per-pixel hit test that maps the screen point to a texel in the sprite rectangle and
        /// reads only that texel, so a transparent pixel inside the bounds counts as a miss. The
        /// point is expected to map inside the texture.
        /// </summary>
        public virtual bool IsAtPoint(int screenX, int screenY)
        {
            uint[] pixel = new uint[1];
            _texture.GetData<uint>(0, new Rectangle((int)(screenX - X + _spriteBounds.X), (int)(screenY - Y + _spriteBounds.Y), 1, 1), pixel, 0, 1);

            // The float Color constructor clamps each channel, so any nonzero alpha byte makes A
            // greater than 0.
            Color color = new Color((float)(pixel[0] & 0x000000FF),
                                    (float)((pixel[0] & 0x0000FF00) >> 8),
                                    (float)((pixel[0] & 0x00FF0000) >> 16),
                                    (float)((pixel[0] & 0xFF000000) >> 24));

            return color.A > 0;
        }
    }
}
