/*
 * Draws a window of seven equipment slots and reports which items sit in them. The seven slot
 * references are its only state: the properties set and read them, Draw places each non-null one
 * centred in its slot rectangle over the window art, and IsEquipped checks an item against all
 * seven. A click that reaches Touched inside the minimize rectangle takes the window off the HUD,
 * and clicks anywhere else do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.UI
{
    /// <summary>
    /// Window of the wrist tool's parts: four gem slots (grapple, extract, illuminate, manipulate),
    /// a lens, a core and a mount, one item each. The player's save fills and reads the slots
    /// through the properties; null is an empty slot.
    /// </summary>
    class GumpMEG : UIElement
    {
        /// <summary>
        /// Only the property setters change these references; Draw and IsEquipped just read them.
        /// </summary>
        private InventoryItem _grappleGem;
        private InventoryItem _extractGem;
        private InventoryItem _illuminateGem;
        private InventoryItem _manipulateGem;
        private InventoryItem _lens;
        private InventoryItem _core;
        private InventoryItem _mount;

        /// <summary>
        /// Slot rectangles in window-local pixels, as x, y, width, height.
        /// </summary>
        private Rectangle _grappleGemBounds = new Rectangle(40, 80, 36, 36);
        /// <summary>
        /// The gem slots are 36 pixels square in one row at y 80, with left edges 54 apart: 40, 94,
        /// 148 and 202.
        /// </summary>
        private Rectangle _extractGemBounds = new Rectangle(94, 80, 36, 36);
        private Rectangle _illuminateGemBounds = new Rectangle(148, 80, 36, 36);
        private Rectangle _manipulateGemBounds = new Rectangle(202, 80, 36, 36);
        /// <summary>
        /// The lens, core and mount slots are larger, 44 square, in a second row at y 160 with left
        /// edges 58 apart.
        /// </summary>
        private Rectangle _lensBounds = new Rectangle(64, 160, 44, 44);
        private Rectangle _coreBounds = new Rectangle(122, 160, 44, 44);
        private Rectangle _mountBounds = new Rectangle(180, 160, 44, 44);

        /// <summary>
        /// The 16 pixel square sits near the top right of the 288 pixel wide window.
        /// </summary>
        private Rectangle _minimizeButtonBounds = new Rectangle(245, 33, 16, 16);

        /// <summary>
        /// The rectangle handed to the base marks out the 288 by 314 pixel window art at the top
        /// left of the gump texture.
        /// </summary>
        public GumpMEG(int posX, int posY)
            : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_meg"), new Rectangle(0, 0, 288, 314))
        {
        }

        public override void Touched(float mouseX, float mouseY)
        {
            // The minimize button is in window space, as in the equip window.
            if (GeomUtils.IsWithinBounds(mouseX - X, mouseY - Y, _minimizeButtonBounds))
            {
                SpaceGame._hud.RemoveElement(this);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            // Draw begins and ends its own batch, so the caller must not have begun this batch
            // already; SpriteBatch throws on a second Begin before End.
            spriteBatch.Begin();

            spriteBatch.Draw(_texture, new Vector2(X, Y), _spriteBounds, Color.White);

            // DrawSlot skips empty slots itself, so all seven calls run whatever is equipped.
            DrawSlot(spriteBatch, _grappleGem, _grappleGemBounds);
            DrawSlot(spriteBatch, _extractGem, _extractGemBounds);
            DrawSlot(spriteBatch, _illuminateGem, _illuminateGemBounds);
            DrawSlot(spriteBatch, _manipulateGem, _manipulateGemBounds);
            DrawSlot(spriteBatch, _lens, _lensBounds);
            DrawSlot(spriteBatch, _core, _coreBounds);
            DrawSlot(spriteBatch, _mount, _mountBounds);

            spriteBatch.End();
        }

        /// <summary>
        /// Centres the item in its slot, in screen space.
        /// </summary>
        private void DrawSlot(SpriteBatch spriteBatch, InventoryItem slotItem, Rectangle bounds)
        {
            if (slotItem == null)
            {
                return;
            }
            // Integer halves centre the item. For the grapple slot (x 40, 36 wide) and an item 20
            // wide, the item's left edge lands at X + 40 + 18 - 10 = X + 48.
            spriteBatch.Draw(slotItem.Texture, new Vector2(X + bounds.X + bounds.Width / 2 - slotItem.Width / 2,
                Y + bounds.Y + bounds.Height / 2 - slotItem.Height / 2), slotItem.SpriteBounds, Color.White);
        }

        public bool IsEquipped(InventoryItem item)
        {
            // Without this check a null would match any empty slot and count as equipped.
            if (item == null)
            {
                return false;
            }
            return item == _grappleGem || item == _extractGem || item == _illuminateGem || item == _manipulateGem ||
                item == _lens || item == _core || item == _mount;
        }

        public InventoryItem GrappleGem
        {
            get { return _grappleGem; }
            set { _grappleGem = value; }
        }

        public InventoryItem ExtractGem
        {
            get { return _extractGem; }
            set { _extractGem = value; }
        }

        public InventoryItem IlluminateGem
        {
            get { return _illuminateGem; }
            set { _illuminateGem = value; }
        }

        public InventoryItem ManipulateGem
        {
            get { return _manipulateGem; }
            set { _manipulateGem = value; }
        }

        public InventoryItem Lens
        {
            get { return _lens; }
            set { _lens = value; }
        }

        public InventoryItem Core
        {
            get { return _core; }
            set { _core = value; }
        }

        public InventoryItem Mount
        {
            get { return _mount; }
            set { _mount = value; }
        }
    }
}
