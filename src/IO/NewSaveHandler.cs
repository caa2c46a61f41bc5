/*
 * Stores worlds, chunks, the things placed in them, players and the bank in SQLite databases. A
 * new world is written once by InsertNewWorld; after that RetrieveWorld rebuilds the map and its
 * chunks, and RetrieveWorldItems and RetrieveLivingEntities read the rest from the same database,
 * so they rely on the chunk ids it sets. Single entities are inserted or deleted at once, each
 * call on its own connection. Changed chunks wait in two static lists until SyncSave writes them,
 * with the world row, in one transaction and then saves the players. The static _map, set by
 * InsertNewWorld and RetrieveWorld, and the local item counter carry state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Flora;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.States;
using SpaceGame.UI.Containers;

namespace SpaceGame.IO
{
    /// <summary>
    /// Saves and loads worlds, what lies in them and the local player's data. A sandbox world has
    /// its own database, "<Planets>/<world>-Map.s3db" with a MAP_INFO row; the worlds of any other
    /// universe share "<Saves>/<universe>.s3db" with one row each in its worlds table (the path is
    /// the map's GetSavePath). Players and the bank live in Players.s3db.
    /// Inserts and removals are written at once; changed chunks are queued and SyncSave writes them.
    /// </summary>
    internal class NewSaveHandler
    {
        /// <summary>
        /// Compared with == against a map's UniverseName, so the match is exact and case-sensitive;
        /// it decides both the worlds table name and how the database is upgraded.
        /// </summary>
        private const string SANDBOX_UNIVERSE_NAME = "sandbox";

        /// <summary>
        /// Busy flag shared with IOHandler.UpdateSettings, which postpones its write while it is set.
        /// </summary>
        public static bool _dbActive = false;

        /// <summary>
        /// Backing field of UniverseName; nothing else in this class reads it.
        /// </summary>
        private static string _universeName;

        /// <summary>
        /// The world last inserted or retrieved. The Apply...ID methods that are not handed a map
        /// take their ids from it.
        /// </summary>
        private static Map _map;

        /// <summary>
        /// Counter for bank item ids. RetrieveHighestLocalItemID seeds it and
        /// ApplyLocalItemIDRecursively increments it before each use, so with a bank maximum of 7
        /// the next item gets 8 and its two contents get 9 and 10.
        /// </summary>
        private static int _highestLocalItemID = 0;

        // chunks waiting for SyncSave: their tiles and plants, and what lies in them
        private static List<Chunk> _changedChunks = new List<Chunk>();
        /// <summary>
        /// Always a subset of _changedChunks, because AddChunkToUpdateContents adds to both;
        /// Contains checks keep each list free of duplicates.
        /// </summary>
        private static List<Chunk> _changedChunkContents = new List<Chunk>();

        /// <summary>
        /// The universe chosen in IOHandler; LoadWorld loads its worlds from it.
        /// </summary>
        public static string UniverseName
        {
            get { return _universeName; }
            set { _universeName = value; }
        }

        #region Databases

        /// <summary>
        /// Creates a universe database with the tables of a map database, its worlds table, and
        /// DB_INFO at the current version, so SQLiteHandler finds nothing to upgrade.
        /// </summary>
        public static void CreateUniverseDatabase(string universeName)
        {
            // The file goes straight into the save directory under the universe's name, so its
            // path has to agree with the one a map of this universe opens through GetSavePath.
            string path = IOHandler._saveDirectoryPath + "/" + universeName + ".s3db";
            // The map tables are created first; the worlds table and the version row are added to
            // the same file after it.
            IOHandler.VerifyAndUpdateMapDB(path);

            // This list and dataTypes are parallel: the n-th header takes the n-th type, so both
            // need the same order and length.
            List<string> columnHeaders = new List<string>() {
                "ID",
                "WorldName",
                "WorldGenType",
                "Seed",
                "ChunksWidth",
                "ChunksHeight",
                "TimeMS",
                "CloudDensity",
                "WorldRotationDeg",
                "InventoryItemData"
            };
            // ID as INTEGER PRIMARY KEY lets SQLite assign it, which InsertNewWorld reads back
            // with last_insert_rowid; the InventoryItemData blob is not written by InsertNewWorld.
            List<string> dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "varchar(200)",
                "int",
                "int",
                "int",
                "int",
                "int",
                "real",
                "real",
                "blob"
            };
            // The table name has to match what GetWorldsTable returns for any universe other than
            // the sandbox.
            IOHandler.VerifyAndUpdateTable(path, "worlds", columnHeaders, dataTypes);

            using (SQLiteConnection cn = OpenDB(path))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // The version row is inserted on a connection of its own once the tables
                    // exist.
                    cmd.CommandText = "INSERT INTO DB_INFO (DBVersion) VALUES (@dbVersion);";
                    cmd.Parameters.AddWithValue("@dbVersion", SQLiteHandler.DB_VERSION_UNIVERSE);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void CreatePlayersDatabase()
        {
            IOHandler.VerifyAndUpdatePlayerDB();
        }

        public static bool DoesPlayersDataExist()
        {
            // "Players" is the file name without ".s3db", as DoesTableExist expects.
            return DoesTableExist("Players", "players");
        }

        /// <summary>
        /// dbName is a database file in the save folder, without ".s3db". A missing file is not
        /// created.
        /// </summary>
        public static bool DoesTableExist(string dbName, string tableName)
        {
            // The existence check has to come before OpenDB, because opening an SQLite connection
            // to a missing path creates an empty database file.
            string path = IOHandler._saveDirectoryPath + "/" + dbName + ".s3db";
            if (!File.Exists(path))
                return false;

            using (SQLiteConnection cn = OpenDB(path))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // sqlite_master lists the schema's objects; COLLATE NOCASE lets "players"
                    // match a table created as "Players", and the name goes in as a parameter, not
                    // as SQL text.
                    cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@tableName COLLATE NOCASE;";
                    cmd.Parameters.AddWithValue("@tableName", tableName);
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
        }

        private static SQLiteConnection OpenDB(string path)
        {
            // The connection string holds only the data source. The connection comes back open,
            // and the caller owns it and disposes it through its using block.
            SQLiteConnection cn = new SQLiteConnection("Data Source=" + path);
            cn.Open();
            return cn;
        }

        private static SQLiteConnection OpenMapDB(Map map)
        {
            // GetSavePath gives the path without the extension; ".s3db" is added here for every
            // map database.
            return OpenDB(map.GetSavePath() + ".s3db");
        }

        private static SQLiteConnection OpenPlayersDB()
        {
            // Players and the bank share this one file whatever world is loaded.
            return OpenDB(IOHandler._saveDirectoryPath + "/Players.s3db");
        }

        /// <summary>
        /// A sandbox map database is brought up to the current columns; a universe database is
        /// upgraded by SQLiteHandler.
        /// </summary>
        private static void UpdateMapDB(Map map)
        {
            // Called before the first OpenMapDB in InsertNewWorld and RetrieveWorld, so the tables
            // and columns exist before they are read or written.
            if (map.UniverseName == SANDBOX_UNIVERSE_NAME)
            {
                IOHandler.VerifyAndUpdateMapDB(map.GetSavePath() + ".s3db");
            }
            else
            {
                using (SQLiteConnection cn = OpenMapDB(map))
                {
                    // A universe database takes the versioned upgrade path keyed on
                    // DBType.UNIVERSE instead of the column check.
                    SQLiteHandler.UpdateDB(cn, DBType.UNIVERSE);
                }
            }
        }

        private static string GetWorldsTable(string universeName)
        {
            // The result is pasted into SQL text by the callers, so only these two fixed names
            // ever reach a query.
            if (universeName == SANDBOX_UNIVERSE_NAME)
                return "MAP_INFO";
            return "worlds";
        }

        #endregion

        #region Worlds

        /// <summary>
        /// Writes the world's row and one row per chunk, giving the map its id and each chunk its
        /// id.
        /// </summary>
        public static void InsertNewWorld(string universeName, string worldName, Map world)
        {
            // Name and UniverseName are set before UpdateMapDB and OpenMapDB, which choose the
            // database and upgrade path from the map.
            world.Name = worldName;
            world.UniverseName = universeName;
            UpdateMapDB(world);

            using (SQLiteConnection cn = OpenMapDB(world))
            {
                // The world row and all chunk rows commit together; if an insert throws, the
                // transaction is disposed without Commit and none of the rows stay.
                using (SQLiteTransaction trans = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        // The trailing SELECT returns the new row's id from the same command, so
                        // ExecuteScalar yields it without a second query.
                        cmd.CommandText = "INSERT INTO " + GetWorldsTable(universeName) +
                            " (WorldName, WorldGenType, Seed, ChunksWidth, ChunksHeight, TimeMS, CloudDensity, WorldRotationDeg) VALUES " +
                            "(@worldName, @worldGenType, @seed, @chunksWidth, @chunksHeight, @timeMS, @cloudDensity, @worldRotationDeg); SELECT last_insert_rowid();";
                        cmd.Parameters.AddWithValue("@worldName", worldName);
                        cmd.Parameters.AddWithValue("@worldGenType", (int)world.MapGenType);
                        cmd.Parameters.AddWithValue("@seed", world.Seed);
                        cmd.Parameters.AddWithValue("@chunksWidth", world.NumChunksWidth);
                        cmd.Parameters.AddWithValue("@chunksHeight", world.NumChunksHeight);
                        cmd.Parameters.AddWithValue("@timeMS", world.TimeMS);
                        cmd.Parameters.AddWithValue("@cloudDensity", world.CloudDensity);
                        cmd.Parameters.AddWithValue("@worldRotationDeg", world.WorldRotationDeg);
                        // MapId has to be set before the chunk loop, because each chunk row stores
                        // it as WorldId.
                        world.MapId = Convert.ToInt32(cmd.ExecuteScalar());
                    }

                    foreach (Chunk chunk in world._chunks)
                    {
                        // The chunk's MapId is what later deletes and id queries use to scope
                        // their rows to this world.
                        chunk.MapId = world.MapId;
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO chunks (WorldId, ChunkX, ChunkY, ChunkForegroundData, ChunkGrowingPlantsData, ChunkBackgroundObjectData, ChunkGroundScatterData) VALUES " +
                                "(@worldId, @chunkX, @chunkY, @foregroundData, @growingPlantsData, @backgroundObjectData, @groundScatterData); SELECT last_insert_rowid();";
                            cmd.Parameters.AddWithValue("@worldId", world.MapId);
                            cmd.Parameters.AddWithValue("@chunkX", chunk.X);
                            cmd.Parameters.AddWithValue("@chunkY", chunk.Y);
                            AddChunkDataParameters(cmd, chunk);
                            // ChunkId is the key SyncSave's UPDATE and the chunk's item rows use
                            // later.
                            chunk.ChunkId = Convert.ToInt32(cmd.ExecuteScalar());
                        }
                    }
                    trans.Commit();
                }
            }

            // Later Apply...ID calls take ids from this map.
            _map = world;
        }

        /// <summary>
        /// Builds the map from its row, then fills each chunk with its tiles, plants, background
        /// objects, prefabs and bushes. Living entities are read by RetrieveLivingEntities, items
        /// by RetrieveWorldItems. Returns null when the database holds no world of that name.
        /// </summary>
        public static Map RetrieveWorld(string universeName, string worldName)
        {
            // A bare map with its name and universe is enough to find and upgrade its database
            // before anything is read.
            Map map = new Map();
            map.Name = worldName;
            map.UniverseName = universeName;
            UpdateMapDB(map);

            using (SQLiteConnection cn = OpenMapDB(map))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Only the first row with this name is read; any other row of the same name is
                    // ignored.
                    cmd.CommandText = "SELECT * FROM " + GetWorldsTable(universeName) + " WHERE WorldName=@worldName;";
                    cmd.Parameters.AddWithValue("@worldName", worldName);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Returning here leaves the using blocks, so the reader, command and
                        // connection are still disposed.
                        if (!rdr.Read())
                            return null;

                        map.MapId = Convert.ToInt32(rdr["ID"]);
                        map.MapGenType = (MapGenType)Convert.ToInt32(rdr["WorldGenType"]);
                        map.Seed = Convert.ToInt32(rdr["Seed"]);
                        // The chunk counts go to Prepare first; map._chunks is read only after
                        // CalculateChunks.
                        map.Prepare(Convert.ToInt32(rdr["ChunksWidth"]), Convert.ToInt32(rdr["ChunksHeight"]));
                        map.TimeMS = Convert.ToInt32(rdr["TimeMS"]);
                        // A fixed en-US culture means that if the value comes back as text it is
                        // parsed with a '.' decimal point whatever the machine's locale.
                        map.CloudDensity = Convert.ToSingle(rdr["CloudDensity"], CultureInfo.GetCultureInfo("en-US"));
                        map.WorldRotationDeg = Convert.ToSingle(rdr["WorldRotationDeg"], CultureInfo.GetCultureInfo("en-US"));
                    }
                }

                map.CalculateChunks();
                // numChunks is the number of chunks in the map, not the number of rows; the
                // percentage uses integer division, so 37 rows of 120 chunks show 3700 / 120 = 30.
                int numChunks = map._chunks.Length;
                int numLoaded = 0;

                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM chunks WHERE WorldId=@worldId;";
                    cmd.Parameters.AddWithValue("@worldId", map.MapId);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Rows can arrive in any order; each is matched to its chunk by the
                            // stored ChunkX and ChunkY.
                            Chunk chunk = map.GetChunk(Convert.ToInt32(rdr["ChunkX"]), Convert.ToInt32(rdr["ChunkY"]));
                            chunk.ChunkId = Convert.ToInt32(rdr["ID"]);
                            chunk.MapId = map.MapId;

                            // The foreground blob is cast directly, so that column has to hold
                            // bytes; the plants column may be NULL, and "as" then gives null and
                            // the call is skipped.
                            chunk.DecodeCompressed((byte[])rdr["ChunkForegroundData"]);
                            byte[] growingPlantsData = rdr["ChunkGrowingPlantsData"] as byte[];
                            if (growingPlantsData != null)
                                chunk.DeSerializeGrowingPlants(growingPlantsData);
                            // Convert.ToString turns a NULL column into an empty string, which is
                            // what these two deserializers receive in that case.
                            chunk.DeSerializeBackgroundObjects(map, Convert.ToString(rdr["ChunkBackgroundObjectData"]));
                            chunk.DeSerializeGroundScatter(map, Convert.ToString(rdr["ChunkGroundScatterData"]));

                            // Prefabs and bushes are read on the same connection while the chunk
                            // reader is still open; the two calls take map and connection in
                            // different orders.
                            chunk.DeSerializePrefabsDB(cn, map);
                            chunk.DeSerializeBushesDB(map, cn);

                            numLoaded++;
                            MapLoadingState.SetLoadingTextLinePercent("loadingchunks", numLoaded * 100 / numChunks);
                        }
                    }
                }
            }

            // Set only on success, so a failed lookup leaves the previous map for the Apply...ID
            // methods.
            _map = map;
            return map;
        }

        /// <summary>
        /// Reads the items lying in each chunk, and those in the containers among them.
        /// </summary>
        public static void RetrieveWorldItems(Map map)
        {
            // One connection serves every chunk; it needs the ChunkId values RetrieveWorld set.
            using (SQLiteConnection cn = OpenMapDB(map))
            {
                foreach (Chunk chunk in map._chunks)
                {
                    chunk.DeSerializeInventoryItemsDB(cn);
                }
            }
        }

        public static List<LivingEntity> RetrieveLivingEntities(Map map, string universeName)
        {
            List<LivingEntity> livingEntities = new List<LivingEntity>();
            // The entities are gathered chunk by chunk in the order of map._chunks.
            using (SQLiteConnection cn = OpenMapDB(map))
            {
                foreach (Chunk chunk in map._chunks)
                {
                    livingEntities.AddRange(chunk.DeSerializeLivingEntitiesDB(cn));
                }
            }
            return livingEntities;
        }

        /// <summary>
        /// Reads the items stored in the container item, and in the containers among them, in the
        /// chunk the container item lies in.
        /// </summary>
        public static void RetrieveContainerContents(SQLiteConnection cn, ContainerItem containerItem)
        {
            // Items go into the container item's UI container, the same object its Contents are
            // read from on saving.
            Container container = containerItem.GetContainerUI();

            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                // Matching both the container's item id and its chunk fits how WriteItem stores
                // contents: under the container's ItemID, in the container's chunk.
                cmd.CommandText = "SELECT * FROM inventoryItems WHERE ContainerId=@containerId AND ChunkId=@chunkId;";
                cmd.Parameters.AddWithValue("@containerId", containerItem.ItemID);
                cmd.Parameters.AddWithValue("@chunkId", containerItem.CurChunk.ChunkId);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // A row that does not deserialize is skipped, and so is anything stored
                        // inside it.
                        InventoryItem item = InventoryItemHandler.DeSerializeInventoryItemDB(rdr);
                        if (item == null)
                            continue;

                        // Each stored item takes the container's chunk, so it is saved with it
                        // later.
                        item.CurChunk = containerItem.CurChunk;
                        container.AddItemClean(item);
                        // The item is registered with both the server's and the client's
                        // dictionaries.
                        SpaceGame._server.AddInventoryItemToDictionary(item);
                        SpaceGame._client.AddInventoryItemToDictionary(item);

                        if (item is ContainerItem)
                        {
                            // Nested containers are read depth-first on the same connection; their
                            // rows are found by the nested item's ItemID.
                            RetrieveContainerContents(cn, (ContainerItem)item);
                        }
                    }
                }
            }
        }

        #endregion

        #region Players

        /// <summary>
        /// Returns null when no player has that id.
        /// </summary>
        public static PlayerEntity RetrievePlayerEntity(int playerId)
        {
            using (SQLiteConnection cn = OpenPlayersDB())
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM players WHERE ID=@id;";
                    cmd.Parameters.AddWithValue("@id", playerId);
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is used; with none, the method falls through
                        // to null.
                        if (rdr.Read())
                            return PlayerEntity.DeSerialize(rdr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes SpaceGame._bank and fills it from the bank table; it is placed when opened.
        /// </summary>
        public static void RetrieveLocalBank()
        {
            // Any earlier bank object is replaced, not merged, before its contents are read.
            SpaceGame._bank = new CargoHoldContainer(0, 0);
            using (SQLiteConnection cn = OpenPlayersDB())
            {
                // -1 selects the bank's top-level items, the container id WriteBankItem gives
                // them.
                RetrieveBankContents(cn, SpaceGame._bank, -1);
            }
        }

        private static void RetrieveBankContents(SQLiteConnection cn, Container container, int containerId)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM bank WHERE ContainerId=@containerId;";
                cmd.Parameters.AddWithValue("@containerId", containerId);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        InventoryItem item = InventoryItemHandler.DeSerializeInventoryItemDB(rdr);
                        if (item == null)
                            continue;

                        container.AddItemClean(item);
                        if (item is ContainerItem)
                        {
                            // A stored container's contents are the rows whose ContainerId is that
                            // container's ItemID, read into its UI container.
                            RetrieveBankContents(cn, ((ContainerItem)item).GetContainerUI(), item.ItemID);
                        }
                    }
                }
            }
        }

        #endregion

        #region Inserting and removing

        public static void InsertLivingEntity(LivingEntity livingEntity)
        {
            // The database is chosen from the entity's current chunk, so CurChunk must be set
            // before the call.
            using (SQLiteConnection cn = OpenMapDB(livingEntity.CurChunk._map))
            {
                livingEntity.SerializeInsert(cn);
            }
        }

        public static void RemoveLivingEntity(LivingEntity livingEntity)
        {
            using (SQLiteConnection cn = OpenMapDB(livingEntity.CurChunk._map))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Living entity ids are counted per world (see RetrieveHighestLivingEntityID),
                    // so the row is matched on both id and world.
                    cmd.CommandText = "DELETE FROM livingEntities WHERE LivingEntityID=@livingEntityId AND WorldId=@worldId;";
                    cmd.Parameters.AddWithValue("@livingEntityId", livingEntity.LivingEntityID);
                    cmd.Parameters.AddWithValue("@worldId", livingEntity.CurChunk.MapId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void InsertNewStaticPrefab(StaticPrefab staticPrefab)
        {
            using (SQLiteConnection cn = OpenMapDB(staticPrefab.CurChunk._map))
            {
                staticPrefab.SerializeInsert(cn);
            }
        }

        public static void RemoveStaticPrefab(StaticPrefab staticPrefab)
        {
            using (SQLiteConnection cn = OpenMapDB(staticPrefab.CurChunk._map))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Static prefab ids are counted over all the world's chunks, so the id alone
                    // is the key here.
                    cmd.CommandText = "DELETE FROM staticPrefabs WHERE ID=@id;";
                    cmd.Parameters.AddWithValue("@id", staticPrefab.ID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the bush, its trunk and its leaf clusters, which are keyed by the bush's id.
        /// </summary>
        public static void InsertNewBush(Bush bush)
        {
            Chunk chunk = bush.CurChunk;
            using (SQLiteConnection cn = OpenMapDB(chunk._map))
            {
                // The bush, its trunk and its leaf clusters commit together or not at all.
                using (SQLiteTransaction trans = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO bushes (BushID, WorldID, ChunkID, BaseCenterX, BaseCenterY) VALUES (@bushId, @worldId, @chunkId, @baseCenterX, @baseCenterY);";
                        cmd.Parameters.AddWithValue("@bushId", bush.ID);
                        cmd.Parameters.AddWithValue("@worldId", chunk.MapId);
                        cmd.Parameters.AddWithValue("@chunkId", chunk.ChunkId);
                        cmd.Parameters.AddWithValue("@baseCenterX", bush.BaseCenter.X);
                        cmd.Parameters.AddWithValue("@baseCenterY", bush.BaseCenter.Y);
                        cmd.ExecuteNonQuery();
                    }

                    BushTrunk trunk = bush.Trunk;
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO trunks (TrunkID, BushID, BushTrunkDataID, LastX, LastY, Flipped) VALUES (@trunkId, @bushId, @bushTrunkDataId, @lastX, @lastY, @flipped);";
                        cmd.Parameters.AddWithValue("@trunkId", trunk.ID);
                        cmd.Parameters.AddWithValue("@bushId", bush.ID);
                        cmd.Parameters.AddWithValue("@bushTrunkDataId", trunk.BushTrunkData.ID);
                        cmd.Parameters.AddWithValue("@lastX", trunk.Position.X);
                        cmd.Parameters.AddWithValue("@lastY", trunk.Position.Y);
                        // Flipped is stored as 1 or 0.
                        cmd.Parameters.AddWithValue("@flipped", trunk.Flipped ? 1 : 0);
                        cmd.ExecuteNonQuery();
                    }

                    foreach (BushLeafCluster blc in bush.LeafClusters)
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO leafClusters (LeafClusterID, BushID, BushLeafClusterDataID, LastX, LastY, Flipped, Scale, Rotation) VALUES (@leafClusterId, @bushId, @bushLeafClusterDataId, @lastX, @lastY, @flipped, @scale, @rotation);";
                            cmd.Parameters.AddWithValue("@leafClusterId", blc.ID);
                            cmd.Parameters.AddWithValue("@bushId", bush.ID);
                            cmd.Parameters.AddWithValue("@bushLeafClusterDataId", blc.BushLeafClusterData.ID);
                            cmd.Parameters.AddWithValue("@lastX", blc.Position.X);
                            cmd.Parameters.AddWithValue("@lastY", blc.Position.Y);
                            cmd.Parameters.AddWithValue("@flipped", blc.Flipped ? 1 : 0);
                            cmd.Parameters.AddWithValue("@scale", blc.Scale);
                            cmd.Parameters.AddWithValue("@rotation", blc.Rotation);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
            }
        }

        public static void RemoveBush(Bush bush)
        {
            using (SQLiteConnection cn = OpenMapDB(bush.CurChunk._map))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Three DELETE statements run in one command and share @bushId; they run
                    // without a transaction.
                    cmd.CommandText = "DELETE FROM bushes WHERE BushID=@bushId AND WorldID=@worldId; " +
                        "DELETE FROM trunks WHERE BushID=@bushId; " +
                        "DELETE FROM leafClusters WHERE BushID=@bushId;";
                    cmd.Parameters.AddWithValue("@bushId", bush.ID);
                    cmd.Parameters.AddWithValue("@worldId", bush.CurChunk.MapId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the item's rows and those of everything stored in it.
        /// </summary>
        public static void RemoveItem(InventoryItem item)
        {
            using (SQLiteConnection cn = OpenMapDB(item.CurChunk._map))
            {
                // The world id comes from the item's current chunk.
                DeleteItemRows(cn, item, item.CurChunk.MapId);
            }
        }

        /// <summary>
        /// Walks the container's contents as they are in memory, deleting each one's row in this
        /// world before moving on to its own contents.
        /// </summary>
        private static void DeleteItemRows(SQLiteConnection cn, InventoryItem item, int worldId)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM inventoryItems WHERE ItemID=@itemId AND WorldId=@worldId;";
                cmd.Parameters.AddWithValue("@itemId", item.ItemID);
                cmd.Parameters.AddWithValue("@worldId", worldId);
                cmd.ExecuteNonQuery();
            }
            if (item is ContainerItem)
            {
                foreach (InventoryItem content in ((ContainerItem)item).GetContainerUI().Contents)
                {
                    DeleteItemRows(cn, content, worldId);
                }
            }
        }

        #endregion

        #region Saving changed chunks

        /// <summary>
        /// Queues the chunk's tiles, plants, background objects and ground scatter for SyncSave.
        /// </summary>
        public static void AddChunkToUpdate(Chunk chunk)
        {
            // A linear Contains check keeps a chunk queued once, however often it changes.
            if (!_changedChunks.Contains(chunk))
                _changedChunks.Add(chunk);
        }

        /// <summary>
        /// Queues the whole chunk for SyncSave: its tiles as well as the items and living entities
        /// in it, as it stood when it left play.
        /// </summary>
        public static void AddChunkToUpdateContents(Chunk chunk)
        {
            // Adding to _changedChunks first keeps every contents chunk in the tile list as well.
            AddChunkToUpdate(chunk);
            if (!_changedChunkContents.Contains(chunk))
                _changedChunkContents.Add(chunk);
        }

        public static void ClearQueuedChangedChunks()
        {
            _changedChunks.Clear();
            _changedChunkContents.Clear();
        }

        /// <summary>
        /// Writes the map's time and rotation, the queued chunks and the chunks still active, then
        /// the map's players and the bank to Players.s3db, and empties the queue.
        /// </summary>
        public static void SyncSave(Map map)
        {
            // The flag is set before any write and cleared in finally, so an exception never
            // leaves IOHandler.UpdateSettings postponed for good.
            _dbActive = true;
            try
            {
                // Active chunks are saved in full on every sync, on top of those queued as they
                // left play.
                foreach (Chunk chunk in map.ActiveChunks)
                {
                    AddChunkToUpdateContents(chunk);
                }

                using (SQLiteConnection cn = OpenMapDB(map))
                {
                    // The world row, the chunk rows and the chunk contents share one transaction
                    // on the map database.
                    using (SQLiteTransaction trans = cn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "UPDATE " + GetWorldsTable(map.UniverseName) + " SET TimeMS=@timeMS, WorldRotationDeg=@worldRotationDeg WHERE ID=@id;";
                            cmd.Parameters.AddWithValue("@timeMS", map.TimeMS);
                            cmd.Parameters.AddWithValue("@worldRotationDeg", map.WorldRotationDeg);
                            cmd.Parameters.AddWithValue("@id", map.MapId);
                            cmd.ExecuteNonQuery();
                        }

                        // Each queued chunk's row is overwritten in full with its current encoded
                        // data.
                        foreach (Chunk chunk in _changedChunks)
                        {
                            using (SQLiteCommand cmd = cn.CreateCommand())
                            {
                                cmd.CommandText = "UPDATE chunks SET ChunkForegroundData=@foregroundData, ChunkGrowingPlantsData=@growingPlantsData, " +
                                    "ChunkBackgroundObjectData=@backgroundObjectData, ChunkGroundScatterData=@groundScatterData WHERE ID=@id;";
                                AddChunkDataParameters(cmd, chunk);
                                cmd.Parameters.AddWithValue("@id", chunk.ChunkId);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Contents are written after the tile rows, still inside the transaction.
                        foreach (Chunk chunk in _changedChunkContents)
                        {
                            WriteChunkContents(cn, chunk);
                        }
                        trans.Commit();
                    }
                }

                // Players go to a separate database once the map transaction has committed.
                SavePlayers(map, map.Players);

                // The queue is cleared only after everything before it succeeded; if a write
                // throws, the chunks stay queued for the next SyncSave.
                ClearQueuedChangedChunks();
            }
            finally
            {
                _dbActive = false;
            }
        }

        /// <summary>
        /// The players' rows, by machine name, and the bank, which is the local player's. A joined
        /// player's game saves its own player alone: the world and the others are the host's.
        /// </summary>
        public static void SavePlayers(Map map, List<PlayerEntity> players)
        {
            // With no players, no connection is opened and the bank is not written either.
            if (players.Count > 0)
            {
                using (SQLiteConnection cn = OpenPlayersDB())
                {
                    foreach (PlayerEntity player in players)
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            // SerializeUpdate fills in the command text and parameters; the
                            // command is executed here.
                            player.SerializeUpdate(cmd);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // The bank is the local player's.
                    if (SpaceGame._bank != null && players.Contains(SpaceGame._playerEntity))
                    {
                        // The bank table is emptied and written again from SpaceGame._bank's
                        // current contents, without a transaction around the two steps.
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM bank;";
                            cmd.ExecuteNonQuery();
                        }
                        foreach (InventoryItem item in SpaceGame._bank.Contents)
                        {
                            // Top-level bank items take container id -1, the id RetrieveLocalBank
                            // reads.
                            WriteBankItem(cn, map.GetChunk(0, 0), item, -1);
                        }
                    }
                }
            }
        }

        private static void AddChunkDataParameters(SQLiteCommand cmd, Chunk chunk)
        {
            // These four parameter names serve both the INSERT in InsertNewWorld and the UPDATE in
            // SyncSave, so both statements have to use them.
            cmd.Parameters.AddWithValue("@foregroundData", chunk.EncodeCompressed());
            cmd.Parameters.AddWithValue("@growingPlantsData", chunk.SerializeGrowingPlants());
            cmd.Parameters.AddWithValue("@backgroundObjectData", chunk.SerializeBackgroundObjects());
            cmd.Parameters.AddWithValue("@groundScatterData", chunk.SerializeGroundScatter());
        }

        /// <summary>
        /// The chunk's item rows are written again from what it holds now, including items queued
        /// to join it; an item's rows elsewhere in the world go first, so a moved item is stored
        /// once. The living entities and prefabs in it have their rows updated.
        /// </summary>
        private static void WriteChunkContents(SQLiteConnection cn, Chunk chunk)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                // All of the chunk's item rows are dropped first, so items that have left the
                // chunk lose their rows here.
                cmd.CommandText = "DELETE FROM inventoryItems WHERE ChunkId=@chunkId;";
                cmd.Parameters.AddWithValue("@chunkId", chunk.ChunkId);
                cmd.ExecuteNonQuery();
            }

            // A copy of the chunk's items plus those in _newItems that it does not already hold;
            // an item in both is written once.
            List<InventoryItem> items = new List<InventoryItem>(chunk.InventoryItems);
            foreach (InventoryItem item in chunk._newItems)
            {
                if (!items.Contains(item))
                    items.Add(item);
            }
            foreach (InventoryItem item in items)
            {
                // -1 marks an item that lies in the chunk itself, not in a container.
                WriteItem(cn, chunk, item, -1);
            }

            foreach (LivingEntity livingEntity in chunk.Mobs)
            {
                // Living entity rows are updated, not deleted and reinserted.
                livingEntity.SerializeUpdate(cn);
            }

            foreach (StaticPrefab staticPrefab in chunk.StaticPrefabs)
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Only State is updated; the rest of a prefab's row is written at insertion.
                    cmd.CommandText = "UPDATE staticPrefabs SET State=@state WHERE ID=@id;";
                    cmd.Parameters.AddWithValue("@state", staticPrefab.State);
                    cmd.Parameters.AddWithValue("@id", staticPrefab.ID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Items stored in a container are kept under the container's item id, in its chunk.
        /// </summary>
        private static void WriteItem(SQLiteConnection cn, Chunk chunk, InventoryItem item, int containerId)
        {
            // Deleting by world, not by chunk, removes the item's old row wherever it was: if item
            // 12 moved from chunk A to chunk B, writing B deletes the row in A before inserting it
            // under B.
            DeleteItemRows(cn, item, chunk.MapId);
            // The chunk is set before SerializeInsert, which writes the item's rows as belonging
            // to its chunk.
            item.CurChunk = chunk;
            item.SerializeInsert(cn, containerId, "inventoryItems");
            if (item is ContainerItem)
            {
                foreach (InventoryItem content in ((ContainerItem)item).GetContainerUI().Contents)
                {
                    // Contents are stored under the container's ItemID, which
                    // RetrieveContainerContents matches on.
                    WriteItem(cn, chunk, content, item.ItemID);
                }
            }
        }

        /// <summary>
        /// The items write their bank rows as they write their rows in a chunk, so they are given
        /// the world's first chunk (the player may be above the world, in none), whose ids the
        /// bank does not read back.
        /// </summary>
        private static void WriteBankItem(SQLiteConnection cn, Chunk chunk, InventoryItem item, int containerId)
        {
            item.CurChunk = chunk;
            // No delete comes first here: SavePlayers has already emptied the bank table.
            item.SerializeInsert(cn, containerId, "bank");
            if (item is ContainerItem)
            {
                foreach (InventoryItem content in ((ContainerItem)item).GetContainerUI().Contents)
                {
                    WriteBankItem(cn, chunk, content, item.ItemID);
                }
            }
        }

        #endregion

        #region IDs

        public static int RetrieveHighestItemID(Map map)
        {
            // Each of these queries funnels through RetrieveHighestID, which binds @worldId to the
            // map's id.
            return RetrieveHighestID(map, "SELECT MAX(ItemID) FROM inventoryItems WHERE WorldId=@worldId;");
        }

        public static int RetrieveHighestLivingEntityID(Map map)
        {
            return RetrieveHighestID(map, "SELECT MAX(LivingEntityID) FROM livingEntities WHERE WorldId=@worldId;");
        }

        public static int RetrieveHighestDynamicEntityID(Map map)
        {
            return RetrieveHighestID(map, "SELECT MAX(DynamicEntityID) FROM dynamicEntities WHERE WorldId=@worldId;");
        }

        public static int RetrieveHighestStaticPrefabID(Map map)
        {
            // The static prefab query reaches the world through the chunks table instead of a
            // world column of its own.
            return RetrieveHighestID(map, "SELECT MAX(ID) FROM staticPrefabs WHERE ChunkId IN (SELECT ID FROM chunks WHERE WorldId=@worldId);");
        }

        public static int RetrieveHighestBushID(Map map)
        {
            return RetrieveHighestID(map, "SELECT MAX(BushID) FROM bushes WHERE WorldID=@worldId;");
        }

        public static int RetrieveHighestBushTrunkID(Map map)
        {
            // Trunks and leaf clusters reach the world through their bush's row.
            return RetrieveHighestID(map, "SELECT MAX(TrunkID) FROM trunks WHERE BushID IN (SELECT BushID FROM bushes WHERE WorldID=@worldId);");
        }

        public static int RetrieveHighestBushLeafClusterID(Map map)
        {
            return RetrieveHighestID(map, "SELECT MAX(LeafClusterID) FROM leafClusters WHERE BushID IN (SELECT BushID FROM bushes WHERE WorldID=@worldId);");
        }

        /// <summary>
        /// 0 when the world stores none.
        /// </summary>
        private static int RetrieveHighestID(Map map, string query)
        {
            using (SQLiteConnection cn = OpenMapDB(map))
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.Parameters.AddWithValue("@worldId", map.MapId);
                    object highestID = cmd.ExecuteScalar();
                    // MAX over no rows gives NULL, which comes back as DBNull and is returned as
                    // 0.
                    if (highestID == null || highestID is DBNull)
                        return 0;
                    return Convert.ToInt32(highestID);
                }
            }
        }

        /// <summary>
        /// Local ids go on from the highest item id in the bank.
        /// </summary>
        public static int RetrieveHighestLocalItemID()
        {
            using (SQLiteConnection cn = OpenPlayersDB())
            {
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT MAX(ItemID) FROM bank;";
                    object highestID = cmd.ExecuteScalar();
                    // An empty bank gives NULL and the counter starts from 0; the value is also
                    // stored for ApplyLocalItemIDRecursively.
                    _highestLocalItemID = (highestID == null || highestID is DBNull) ? 0 : Convert.ToInt32(highestID);
                }
            }
            return _highestLocalItemID;
        }

        public static void ApplyLocalItemIDRecursively(InventoryItem item)
        {
            // Incremented before the assignment, so ids follow the highest one found without
            // reusing it.
            _highestLocalItemID++;
            item.ItemID = _highestLocalItemID;
            if (item is ContainerItem)
            {
                foreach (InventoryItem content in ((ContainerItem)item).GetContainerUI().Contents)
                {
                    // Depth-first: a container gets its id before its contents, so it has a lower
                    // id than anything inside it.
                    ApplyLocalItemIDRecursively(content);
                }
            }
        }

        public static void ApplyItemIDRecursively(Map map, InventoryItem item)
        {
            // World items take ids from the map's counter, not from the local counter.
            item.ItemID = map.GetNextItemID();
            if (item is ContainerItem)
            {
                foreach (InventoryItem content in ((ContainerItem)item).GetContainerUI().Contents)
                {
                    ApplyItemIDRecursively(map, content);
                }
            }
        }

        public static void ApplyLivingEntityID(LivingEntity livingEntity)
        {
            // _map is the map last inserted or retrieved; before either call it is null.
            livingEntity.LivingEntityID = _map.GetNextLivingEntityID();
        }

        public static void ApplyStaticPrefabID(StaticPrefab staticPrefab)
        {
            staticPrefab.ID = _map.GetNextStaticPrefabID();
        }

        public static void ApplyBushID(Bush bush)
        {
            bush.ID = _map.GetNextBushID();
        }

        public static void ApplyBushTrunkID(BushTrunk bushTrunk)
        {
            bushTrunk.ID = _map.GetNextBushTrunkID();
        }

        public static void ApplyBushLeafClusterID(BushLeafCluster bushLeafCluster)
        {
            bushLeafCluster.ID = _map.GetNextBushLeafClusterID();
        }

        #endregion
    }
}
