/*
 * Misc inventory item that holds one integer text ID, set and read through plain accessors. When
 * saved, it inserts a single row into the given item table, with the ID in the Val column next to
 * the item's type, position, velocity, chunk and container. Any error during the insert is written
 * to the log and not rethrown.
 */
using System;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items
{
    /// <summary>
    /// A readable pad that carries the ID of one datapad text.
    /// </summary>
    class Datapad : InventoryItem
    {
        /// <summary>
        /// Stays 0 until SetTextID is called; it is the value saved as Val.
        /// </summary>
        private int _textID;

        public Datapad()
            : base(0, 0, ContentHandler.GetItemTextureBounds("datapad"))
        {
            Name = "Datapad";
            Category = "Misc";
            NewInventoryItemType = InventoryItemType.DATAPAD;
        }

        public int GetTextID()
        {
            return _textID;
        }

        public void SetTextID(int textID)
        {
            _textID = textID;
        }

        /// <summary>
        /// The text ID goes in Val so the pad keeps its text across a reload. A failure is logged
        /// and swallowed.
        /// </summary>
        public override void SerializeInsert(SQLiteConnection cn, int containerId, string tableName)
        {
            try
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // A null chunk throws when its MapId is read, which lands in the catch below,
                    // so no row is written.
                    Chunk curChunk = CurChunk;
                    int mobDropped = 0;
                    // The boolean is stored as 0 or 1.
                    if (_mobDropped)
                    {
                        mobDropped = 1;
                    }
                    // Only the table name is concatenated into the SQL; every value is bound as a
                    // parameter, and each placeholder lines up with the column at the same
                    // position in the list.
                    cmd.CommandText = "INSERT INTO " + tableName +
                        " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Val, Amount, Floating) VALUES (" +
                        "@typeId, @mobDropped, @itemId, @worldId, @chunkId, @containerId, @x, @y, @velX, @velY, @localX, @localY, @val, @amount, @floating);";
                    cmd.Parameters.AddWithValue("@typeId", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@mobDropped", mobDropped);
                    cmd.Parameters.AddWithValue("@itemId", ItemID);
                    cmd.Parameters.AddWithValue("@worldId", curChunk.MapId);
                    cmd.Parameters.AddWithValue("@chunkId", curChunk.ChunkId);
                    cmd.Parameters.AddWithValue("@containerId", containerId);
                    cmd.Parameters.AddWithValue("@x", X);
                    cmd.Parameters.AddWithValue("@y", Y);
                    cmd.Parameters.AddWithValue("@velX", VelX);
                    cmd.Parameters.AddWithValue("@velY", VelY);
                    cmd.Parameters.AddWithValue("@localX", LocalX);
                    cmd.Parameters.AddWithValue("@localY", LocalY);
                    cmd.Parameters.AddWithValue("@val", _textID);
                    cmd.Parameters.AddWithValue("@amount", Amount);
                    cmd.Parameters.AddWithValue("@floating", FloatingInt);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Logs the item name and the full exception.
                Logger.WriteLine("-Failed to insert item: " + Name);
                Logger.WriteLine(e.ToString());
            }
        }
    }
}
