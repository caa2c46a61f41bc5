/*
 * Inventory item that holds its own container, so it can carry other items while it sits in an
 * inventory. Each inventory update also updates every held item and drops the ones that report
 * dead. It writes its own row to a SQLite table with a parameterized insert. In a container it
 * draws itself with a stack copy, a count and an optional name label. The held container is
 * reached through GetContainerUI.
 */
using System.Data.SQLite;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Items;
using SpaceGame.XML;

namespace SpaceGame.Entities.Items.Containers
{
    internal class ContainerItem : InventoryItem
    {
        private Container _container;
        private string _containerLabel;

        public ContainerItem(float x, float y, Container container, Rectangle spriteBounds) : base(x, y, spriteBounds)
        {
            this._container = container;
        }

        public override void UpdateInInventory(GameTime gameTime)
        {
            base.UpdateInInventory(gameTime);

            var l_container = GetContainerUI();

            var l_totalItems = l_container.Contents.Count;
            // Walks from the end, so removing a dead item only shifts entries already visited; a
            // forward loop would skip the item after each removal.
            for (var l_i = l_totalItems - 1; l_i >= 0; l_i--)
            {
                var l_cntItem = l_container.Contents[l_i];
                l_cntItem.UpdateInInventory(gameTime);
                if (l_cntItem.IsDead)
                {
                    l_container.Contents.Remove(l_cntItem);
                }
            }
        }

        /// <summary>
        /// The table name is joined into the SQL text, while every value goes through a parameter;
        /// containerId is whatever the caller passes.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName)
        {
            try
            {
                using (var cmd = cn.CreateCommand())
                {
                    // The chunk is read once, so the world id and the chunk id both come from the
                    // same chunk.
                    var curChunk = CurChunk;

                    var mobDroppedInt = 0;
                    // The flag is stored as 0 or 1.
                    if (_mobDropped) mobDroppedInt = 1;

                    cmd.CommandText =
                        "INSERT INTO " + tableName +
                        " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Amount, Floating) VALUES (" +
                        "@typeId, @mobDropped, @itemId, @worldId, @chunkId, @containerId, @lastX, @lastY, @lastVelX, @lastVelY, @lastLocalX, @lastLocalY, @amount, @floating);";
                    cmd.Parameters.AddWithValue("@typeId", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@mobDropped", mobDroppedInt);
                    cmd.Parameters.AddWithValue("@itemId", ItemID);
                    cmd.Parameters.AddWithValue("@worldId", curChunk.MapId);
                    cmd.Parameters.AddWithValue("@chunkId", curChunk.ChunkId);
                    cmd.Parameters.AddWithValue("@containerId", containerId);
                    cmd.Parameters.AddWithValue("@lastX", X);
                    cmd.Parameters.AddWithValue("@lastY", Y);
                    cmd.Parameters.AddWithValue("@lastVelX", VelX);
                    cmd.Parameters.AddWithValue("@lastVelY", VelY);
                    cmd.Parameters.AddWithValue("@lastLocalX", LocalX);
                    cmd.Parameters.AddWithValue("@lastLocalY", LocalY);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception e)
            {
                // Any failure is logged with the item name and swallowed, so the caller carries on
                // without learning that the row was not written.
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }
        }

        public Container GetContainerUI()
        {
            return _container;
        }

        /// <summary>
        /// Using a container item does nothing.
        /// </summary>
        public override void Use(PlayerEntity playerEntity)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, Container container)
        {
            var l_sef = SpriteEffects.None;
            // Flipped items are mirrored horizontally in every sprite draw below.
            if (isFlipped)
            {
                l_sef = SpriteEffects.FlipHorizontally;
            }

            // Any amount other than 1, including 0, takes the stacked path.
            if (_amount == 1)
            {
                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y),
                                 _spriteBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, l_sef, 0.0f);
            }
            else
            {
                // A light-gray copy shifted right by MULTIPLE_QUANTITY_SHIFT is drawn first, then
                // the white sprite at the true position, so the pair reads as a stack.
                spriteBatch.Draw(ad,
                                 new Vector2(_localPosX + container.X + MULTIPLE_QUANTITY_SHIFT,
                                             _localPosY + container.Y),
                                 _spriteBounds, Color.LightGray, 0.0f, Vector2.Zero, 1.0f, l_sef, 0.0f);

                spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y), _spriteBounds,
                                 Color.White, 0.0f, Vector2.Zero, 1.0f, l_sef, 0.0f);

                // The count text sits just below the sprite: its y is the item's top plus the
                // sprite bounds height.
                Graphics.DrawStrokedString(spriteBatch, "" + Amount,
                                           new Vector2((int)(_localPosX + container.X),
                                                       (int)(_localPosY + container.Y + _spriteBounds.Height)),
                                           Color.Cyan);
            }

            if (DisplayNameInInventory)
            {
                // An empty custom name falls back to the item name; either label is centred on the
                // item's middle.
                if (CustomName != "")
                {
                    Graphics.DrawCenteredStrokedString(spriteBatch, CustomName,
                                                       new Vector2((int)(container.X + LocalX + Width / 2),
                                                                   (int)(container.Y + LocalY + Height / 2)),
                                                       Color.Cyan);
                }
                else
                {
                    Graphics.DrawCenteredStrokedString(spriteBatch, Name,
                                                       new Vector2((int)(container.X + LocalX + Width / 2),
                                                                   (int)(container.Y + LocalY + Height / 2)),
                                                       Color.Cyan);
                }
            }
        }
        public string ContainerLabel
        {
            get { return _containerLabel; }
            set { _containerLabel = value; }
        }
    }
}
