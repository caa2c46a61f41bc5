/*
 * A hotbar slot that draws an optional held item scaled to fit, then a selected or unselected
 * frame over it, then a cyan label. Changing Position, X or Y recomputes the cached item and label
 * draw points. Hit tests and Width/Height use the unselected frame's size, and Active picks which
 * frame is drawn.
 */
using System;
using SpaceGame.Entities.HeldItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.UI {
    class QuickSlot {

        // The position of the slot
        private Vector2 _position;
        private string _label;
        private Vector2 _labelPosition;
        private Vector2 _labelBounds;
        private SpriteFont _font;
        private Rectangle _unSelectedSpriteBounds;
        private Rectangle _selectedSpriteBounds;
        private HeldItem _heldItem;
        private Vector2 _itemDrawPosition;
        private bool _active;
        private DateTime _pressedDateTime;
        private float _itemScale = 1f;

        public QuickSlot(SpriteFont font, Rectangle unSelectedSpriteBounds, Rectangle selectedSpriteBounds, Vector2 position, string label) {
            _font = font;
            _unSelectedSpriteBounds = unSelectedSpriteBounds;
            _selectedSpriteBounds = selectedSpriteBounds;
            _position = position;
            _label = label;
            // The label is measured only here. The Label setter does not remeasure, so a new label
            // is centered using this size.
            _labelBounds = _font.MeasureString(label);
            UpdateDrawPositions();
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D texture) {
            if (_heldItem != null) {
                // The item is drawn first so the frame overlays it.
                _heldItem.Draw(spriteBatch, _itemDrawPosition.X, _itemDrawPosition.Y, _itemScale);
            }
            if (_active) {
                spriteBatch.Draw(texture, _position, _selectedSpriteBounds, Color.White);
            } else {
                spriteBatch.Draw(texture, _position, _unSelectedSpriteBounds, Color.White);
            }
            spriteBatch.DrawString(_font, _label, _labelPosition, Color.Cyan);
        }

        public void PressedKey() {
        }

        public void SetItem(HeldItem heldItem) {
            _heldItem = heldItem;
            // A null item leaves _itemScale at its previous value.
            if (_heldItem != null) {
                _itemScale = 1f;
                // Items over 42 pixels are shrunk; for example, width 84 gives scale 0.5. Width is
                // checked first, so a 60x100 item gets 0.7 from its width and draws 70 high.
                if (_heldItem.Width > 42) {
                    _itemScale = 42f / _heldItem.Width;
                }
                else if (_heldItem.Height > 42)
                {
                    _itemScale = 42f / _heldItem.Height;
                }
            }
        }

        public HeldItem GetItem() {
            return _heldItem;
        }

        public bool IsAtPoint(float screenX, float screenY) {
            // Strict comparisons leave points on the slot's edges outside it.
            if (screenX > Position.X &&
                    screenX < Position.X + _unSelectedSpriteBounds.Width &&
                    screenY > Position.Y &&
                    screenY < Position.Y + _unSelectedSpriteBounds.Height) {
                return true;
            }
            return false;
        }

        public Vector2 Position {
            get { return _position; }
            set { _position = value; UpdateDrawPositions(); }
        }

        public float X {
            get { return _position.X; }
            set { _position.X = value; UpdateDrawPositions(); }
        }

        public float Y {
            get { return _position.Y; }
            set { _position.Y = value; UpdateDrawPositions(); }
        }

        private void UpdateDrawPositions() {
            // Centers the label on the point 41,41 inside the slot, truncating the offset; for
            // example, a 10x20 label sits at +36,+31. The item is anchored 24,24 in.
            _labelPosition = new Vector2(_position.X + (int)((41 - _labelBounds.X/2)), _position.Y + (int)((41 - _labelBounds.Y/2)));
            _itemDrawPosition = new Vector2(_position.X + 24, _position.Y + 24);
        }

        public int Width {
            get { return _unSelectedSpriteBounds.Width; }
            // Width and Height change only the unselected frame, which drives IsAtPoint and the
            // unselected source rectangle; the selected frame keeps its given size.
            set { _unSelectedSpriteBounds.Width = value; }
        }

        public int Height {
            get { return _unSelectedSpriteBounds.Height; }
            set { _unSelectedSpriteBounds.Height = value; }
        }

        public string Label {
            get { return _label; }
            set { _label = value; }
        }

        public bool Active {
            get { return _active; }
            set { _active = value; }
        }
        public DateTime PressedDateTime {
            get { return _pressedDateTime; }
            set { _pressedDateTime = value; }
        }
    }
}
