/*
 * Places a work table that works as a container with a 100 by 100 crafting surface and can show a
 * hammer and a saw resting on it. Each Draw overload first draws the table through the base class
 * and then draws whichever tool fields are set, so the tools appear over the table. One overload
 * places the tools in the game world, and the other places them when the table is drawn inside a
 * container.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame;
using SpaceGame.Containers;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Containers
{
    class WorkTable : ContainerItem
    {
        /// <summary>
        /// Either tool may be null, and a null tool is not drawn.
        /// </summary>
        public InventoryItem _hammerItem;
        public InventoryItem _sawItem;

        /// <summary>
        /// Offsets from the table's position to the line where a tool's bottom edge rests.
        /// </summary>
        private Vector2 _hammerOffset = new Vector2(27, 50);
        private Vector2 _sawOffset = new Vector2(37, 50);

        private static Rectangle spriteBounds = new Rectangle(66, 0, 25, 32);

        public WorkTable()
            : base(0f, 0f, new CraftingTableSurface(100, 100), ContentHandler.GetItemTextureBounds("crafting_worktable"))
        {
            Name = "Work Table";
            GetContainerUI().SetPhysicalItem(this);
            NewInventoryItemType = InventoryItemType.WORK_TABLE;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.Draw(spriteBatch, screenGameFieldPosition);

            if (_hammerItem != null)
            {
                // Map and chunk are filled in only when missing, so values the tool already has
                // are kept.
                if (_hammerItem._map == null)
                {
                    _hammerItem._map = _map;
                }
                if (_hammerItem.CurChunk == null)
                {
                    _hammerItem.CurChunk = CurChunk;
                }

                // Subtracting Height keeps the tool's bottom at Y + 50; with Y 200 and Height 10,
                // the tool's top is at 240.
                Vector2 hammerPos = new Vector2(X + _hammerOffset.X, Y + _hammerOffset.Y - _hammerItem.Height);
                _hammerItem.DisplayPos = hammerPos;
                _hammerItem.Draw(spriteBatch, screenGameFieldPosition);
            }

            if (_sawItem != null)
            {
                if (_sawItem._map == null)
                {
                    _sawItem._map = _map;
                }
                if (_sawItem.CurChunk == null)
                {
                    _sawItem.CurChunk = CurChunk;
                }

                Vector2 sawPos = new Vector2(X + _sawOffset.X, Y + _sawOffset.Y - _sawItem.Height);
                _sawItem.DisplayPos = sawPos;
                _sawItem.Draw(spriteBatch, screenGameFieldPosition);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Container container)
        {
            base.Draw(spriteBatch, container);

            if (_hammerItem != null)
            {
                // This overload shifts each tool by half its width and half its height, and the
                // hammer sits one pixel higher than the saw.
                Vector2 hammerPos = new Vector2(container.X + LocalX + _hammerOffset.X + _hammerItem.Width / 2,
                    container.Y + LocalY + _hammerOffset.Y - _hammerItem.Height / 2 - 1);
                _hammerItem.Draw(spriteBatch, hammerPos.X, hammerPos.Y, 1f);
            }

            if (_sawItem != null)
            {
                Vector2 sawPos = new Vector2(container.X + LocalX + _sawOffset.X + _sawItem.Width / 2,
                  container.Y + LocalY + _sawOffset.Y - _sawItem.Height / 2);
                _sawItem.Draw(spriteBatch, sawPos.X, sawPos.Y, 1f);
            }
        }
    }
}
