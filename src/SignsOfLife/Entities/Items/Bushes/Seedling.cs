/*
 * Seedling item that can be planted and, after its grow time runs out, turns into a bush in the
 * map's biome. While _planted is 1, Update counts _growTimeRemainingMS down and calls Grow once it
 * reaches zero. Grow removes the item and plants the bush recorded in _bushID. UpdateInInventory
 * clears the planted flag while the item is carried. SerializeInsert saves the planting state in
 * the generic Val, Val2, SecondType and ThirdType columns.
 */
using System;
using System.Linq;
using Demina;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items;
using SpaceGame.Utils;
using SpaceGame.Items;
using SpaceGame.Entities.HeldItems;
using SpaceGame;
using System.Data.SQLite;
using SignsOfLife.XML;
using SpaceGame.Background;

namespace SignsOfLife.Entities.Items.Bushes
{
    class Seedling : InventoryItem
    {
        /// <summary>
        /// A value of 1 means planted and growing; any other value stops the countdown. It is saved
        /// to the Val column.
        /// </summary>
        public int _planted = 0;
        public int _growTimeRemainingMS;
        /// <summary>
        /// Key into BiomeHandler.BushDataDict that picks which bush grows; it is saved to
        /// SecondType.
        /// </summary>
        public int _bushID;
        public int _health = 0;
        public Seedling() : base(0, 0, ContentHandler.GetItemTextureBounds("seedling"))
        {
           
            Name = "Seedling";
            Description = "A small bush seedling that would have grown into a beautiful bush had you not torn it from the ground.";
            NewInventoryItemType = InventoryItemType.SEEDLING;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            // Countdown example: with 40 ms left and 16 ms frames, the time goes to 24, then 8,
            // then -8, and Grow runs on that third frame. Grow clears _planted, so it runs at most
            // once per planting.
            if (_planted == 1 && _growTimeRemainingMS > 0)
            {
                _growTimeRemainingMS -= gameTime.ElapsedGameTime.Milliseconds;
                if (_growTimeRemainingMS <= 0)
                {
                    Grow(map);
                }
            }
        }

        public override void UpdateInInventory(GameTime gameTime)
        {
            base.UpdateInInventory(gameTime);
            if (_planted == 1) { _planted = 0; } //Really, really bad hack to fix this object running its update method while in a player's inventory and persisting its Planted value.
        }

        private void Grow(Map map)
        {
            _planted = 0;
            // An unknown bush ID, or null data, leaves the seedling where it is as an ordinary
            // unplanted item.
            if (BiomeHandler.BushDataDict.ContainsKey(_bushID))
            {
                BushData bushData = BiomeHandler.BushDataDict[_bushID];
                if (bushData != null)
                {
                    IsDead = true;
                    // The bush is planted at the item's bottom centre with a random variant of 0,
                    // 1 or 2, because the upper bound of Next is exclusive.
                    map._biome.PlantBush(map, new Vector2(X + Width / 2, Y + Height), _bushID, MathUtils.random.Next(0, 3));
                }
            }
        }

        public override void SerializeInsert(SQLiteConnection cn, int containerId, String tableName)
        {
            try
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // World and chunk IDs come from the current chunk; if it were null, the
                    // exception would be caught and logged below.
                    Chunk curChunk = CurChunk;
                    int mobDroppedInt = 0;
                    if (_mobDropped)
                    {
                        mobDroppedInt = 1;
                    }
                    // The table name is concatenated into the text, while every value goes through
                    // a parameter. The planting fields map onto the shared columns Val, Val2,
                    // SecondType and ThirdType.
                    cmd.CommandText = "INSERT INTO " + tableName + " (InventoryItemTypeID, InventoryItemType, ItemID, WorldId, ChunkId, ContainerId, LastX, LastY, LastVelX, LastVelY, LastLocalX, LastLocalY, Val, Val2, SecondType, ThirdType, Amount, Floating) VALUES (" +
                        "@InventoryItemTypeID, @InventoryItemType, @ItemID, @WorldId, @ChunkId, @ContainerId, @LastX, @LastY, @LastVelX, @LastVelY, @LastLocalX, @LastLocalY, @Val, @Val2, @SecondType, @ThirdType, @Amount, @Floating);";
                    cmd.Parameters.AddWithValue("@InventoryItemTypeID", (int)NewInventoryItemType);
                    cmd.Parameters.AddWithValue("@InventoryItemType", mobDroppedInt);
                    cmd.Parameters.AddWithValue("@ItemID", ItemID);
                    cmd.Parameters.AddWithValue("@WorldId", curChunk.MapId);
                    cmd.Parameters.AddWithValue("@ChunkId", curChunk.ChunkId);
                    cmd.Parameters.AddWithValue("@ContainerId", containerId);
                    cmd.Parameters.AddWithValue("@LastX", X);
                    cmd.Parameters.AddWithValue("@LastY", Y);
                    cmd.Parameters.AddWithValue("@LastVelX", VelX);
                    cmd.Parameters.AddWithValue("@LastVelY", VelY);
                    cmd.Parameters.AddWithValue("@LastLocalX", LocalX);
                    cmd.Parameters.AddWithValue("@LastLocalY", LocalY);
                    cmd.Parameters.AddWithValue("@Val", _planted);
                    cmd.Parameters.AddWithValue("@Val2", _growTimeRemainingMS);
                    cmd.Parameters.AddWithValue("@SecondType", _bushID);
                    cmd.Parameters.AddWithValue("@ThirdType", _health);
                    cmd.Parameters.AddWithValue("@Amount", Amount);
                    cmd.Parameters.AddWithValue("@Floating", FloatingInt);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller is not told that the row was
                // not written.
                Logger.WriteLine("-Failed to insert item: " + this.Name);
                Logger.WriteLine(ex.ToString());
            }
        }
    }
}
