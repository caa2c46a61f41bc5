/*
 * Tests that worlds, players and ids survive a save and a load, each test run against its own
 * temporary save folder. SaveFolder points IOHandler's save and map paths at a fresh folder when a
 * test class is built, and Dispose puts the old paths back and deletes the folder. SaveTests works
 * on the players and universe databases alone. SaveWorldTests runs inside the started game: it
 * creates a world with CreateNewMap, changes it, writes it with SyncSave and reads it back through
 * the Retrieve methods. Execute and CountRows read or seed the SQLite files directly, bypassing
 * the save handler.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Microsoft.Xna.Framework;
using SignsOfLife.XML;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Flora;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.Utils;
using SpaceGame.XML;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    /// <summary>
    /// Saves go to a temporary folder: IOHandler's save and map folders point there.
    /// </summary>
    public abstract class SaveFolder : IDisposable
    {
        /// <summary>
        /// Each instance gets a new GUID in its name, so no two tests share a folder or a database
        /// file.
        /// </summary>
        protected readonly string _dir;
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the paths in force
        /// before the constructor overwrites them.
        /// </summary>
        private readonly string _oldSaveDirectoryPath = IOHandler._saveDirectoryPath;
        private readonly string _oldMapDirectoryPath = IOHandler._mapDirectoryPath;

        protected SaveFolder()
        {
            _dir = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
            // CreateDirectory also creates any missing parents, so this one call makes both _dir
            // and its Planets folder.
            Directory.CreateDirectory(_dir + "/Planets");
            IOHandler._saveDirectoryPath = _dir;
            IOHandler._mapDirectoryPath = _dir + "/Planets";
        }

        public void Dispose()
        {
            // The queue is reached through a static call, so it outlives this instance; clearing
            // it stops one test's queued chunks from being written during the next.
            NewSaveHandler.ClearQueuedChangedChunks();
            IOHandler._saveDirectoryPath = _oldSaveDirectoryPath;
            IOHandler._mapDirectoryPath = _oldMapDirectoryPath;
            // Pooled SQLite connections can keep the .s3db files open, and an open file would make
            // the delete below fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        protected static int Execute(string path, string sql, params object[] values)
        {
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + path))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    // A statement with no result set, such as an INSERT, gives null, which becomes
                    // 0.
                    return Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
                }
            }
        }

        /// <summary>
        /// The table name is pasted into the SQL because parameters can only carry values. The file
        /// is the world's save path plus the .s3db extension.
        /// </summary>
        internal static int CountRows(Map world, string table)
        {
            return Execute(world.GetSavePath() + ".s3db", "SELECT COUNT(*) FROM " + table + ";");
        }
    }

    public class SaveTests : SaveFolder
    {
        [Fact]
        public void PlayersDataExistsOnlyOnceItsDatabaseIsCreated()
        {
            // The folder is new, so neither check can find an earlier players database.
            Assert.False(NewSaveHandler.DoesPlayersDataExist());
            Assert.False(File.Exists(_dir + "/Players.s3db"));

            NewSaveHandler.CreatePlayersDatabase();

            Assert.True(NewSaveHandler.DoesPlayersDataExist());
            // The worlds table belongs to the universe database, as the next test shows, and not
            // to the players one.
            Assert.False(NewSaveHandler.DoesTableExist("Players", "worlds"));
        }

        [Fact]
        public void ANewUniverseHasAWorldsTableAndNeedsNoUpgrade()
        {
            NewSaveHandler.CreateUniverseDatabase("Test-Universe");

            Assert.True(NewSaveHandler.DoesTableExist("Test-Universe", "worlds"));
            using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + _dir + "/Test-Universe.s3db"))
            {
                cn.Open();
                // Upgrading from version 0 would create DB_INFO again and throw.
                SQLiteHandler.UpdateDB(cn, DBType.UNIVERSE);
                // Equality with the current version shows that CreateUniverseDatabase records the
                // newest version, so UpdateDB finds nothing to do.
                Assert.Equal(SQLiteHandler.DB_VERSION_UNIVERSE, SQLiteHandler.GetDBVersion(cn));
            }
        }

        [Fact]
        public void LocalItemIdsGoOnFromTheHighestInTheBank()
        {
            NewSaveHandler.CreatePlayersDatabase();
            // An empty bank gives 0.
            Assert.Equal(0, NewSaveHandler.RetrieveHighestLocalItemID());

            // The ids go in with the larger one first, so a result of 9 shows that the maximum is
            // taken and not the last row inserted.
            Execute(_dir + "/Players.s3db", "INSERT INTO bank (ItemID, ContainerId) VALUES (@p0, -1), (@p1, -1);", 9, 4);

            Assert.Equal(9, NewSaveHandler.RetrieveHighestLocalItemID());
        }
    }

    /// <summary>
    /// Worlds made in the started game, whose Content/ their textures come from.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class SaveWorldTests : SaveFolder
    {
        /// <summary>
        /// xUnit passes in the shared fixture and builds a new instance for each test, so content
        /// and data files are loaded before every test. GetTileConfigData, used below, depends on
        /// the data files read here.
        /// </summary>
        public SaveWorldTests(StartedGame game)
        {
            ContentHandler.Initialize(game.Game.Services, "Content", game.Game.Content);
            Config.ReadDataFiles();
        }

        static Map NewWorld(string name)
        {
            // "sandbox" is the universe name that RetrieveWorld later takes as its first argument.
            return TheGame.CreateNewMap(name, MapSize.SMALL, MapGenType.HEPHAESTUS, "sandbox");
        }

        [Fact]
        public void ANewWorldComesBackWithItsSettings()
        {
            Map world = NewWorld("Terra");

            // The world is found without a SyncSave, so creating it already wrote it to the save.
            Map loaded = NewSaveHandler.RetrieveWorld("sandbox", "Terra");

            Assert.Equal(world.MapId, loaded.MapId);
            Assert.Equal(MapGenType.HEPHAESTUS, loaded.MapGenType);
            Assert.Equal(world.Seed, loaded.Seed);
            Assert.Equal(world.NumChunksWidth, loaded.NumChunksWidth);
            Assert.Equal(world.NumChunksHeight, loaded.NumChunksHeight);
            Assert.Equal(world.TimeMS, loaded.TimeMS);
            Assert.Equal(world.CloudDensity, loaded.CloudDensity);
            Assert.Equal(world.WorldRotationDeg, loaded.WorldRotationDeg);
            // Comparing one chunk by its id checks that the chunk grid came back in the same
            // positions.
            Assert.Equal(world._chunks[3, 2].ChunkId, loaded._chunks[3, 2].ChunkId);
            // A name that was never saved gives null rather than throwing.
            Assert.Null(NewSaveHandler.RetrieveWorld("sandbox", "Nowhere"));
        }

        [Fact]
        public void AChangedChunkQueuedAndSyncedComesBackWithItsTiles()
        {
            Map world = NewWorld("Terra");
            Chunk chunk = world.GetChunk(1, 1);
            // One chunk's width or height plus 2 places the tile just inside chunk (1, 1), the
            // chunk fetched above.
            int x = Map.CHUNK_TILE_WIDTH + 2;
            int y = Map.CHUNK_TILE_HEIGHT + 2;
            // A block that the generator never places.
            world.SetTileUnsafe(x, y, new Tile(Config.GetTileConfigData((int)TileTypeInt.TILE_ALIEN_BLOCK_3)));

            // The tile is set on the world directly, so the chunk is queued by hand before the
            // sync writes it.
            NewSaveHandler.AddChunkToUpdate(chunk);
            NewSaveHandler.SyncSave(world);

            Map loaded = NewSaveHandler.RetrieveWorld("sandbox", "Terra");
            Assert.Equal((int)TileTypeInt.TILE_ALIEN_BLOCK_3, loaded.GetTileUnsafe(x, y).TileID);
        }

        [Fact]
        public void AContainerAndAPlayerComeBackWithTheirItems()
        {
            Map world = NewWorld("Terra");
            Bag bag = new Bag();
            FlareGunShell shells = new FlareGunShell();
            shells.Amount = 5;
            bag.GetContainerUI().AddItemClean(shells);
            // Offsets of a chunk's size plus 10 put the bag in chunk (1, 1), which is where the
            // load looks for it.
            bag.X = Map.CHUNK_WIDTH + 10;
            bag.Y = Map.CHUNK_HEIGHT + 10;
            world.ForceAddItem(bag);

            NewSaveHandler.CreatePlayersDatabase();
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            player.MachineName = "Tester";
            // Inserting the player assigns the LocalPlayerId that the load below asks for.
            IOHandler.InsertNewPlayer(player);
            player.GetInventory().AddItemClean(new FlareGunShell());
            world.Players.Add(player);

            // Queueing the bag's chunk for its contents is what has the sync write the bag and the
            // shells inside it.
            NewSaveHandler.AddChunkToUpdateContents(bag.CurChunk);
            NewSaveHandler.SyncSave(world);

            Map loaded = NewSaveHandler.RetrieveWorld("sandbox", "Terra");
            // RetrieveWorld does not fill the chunks' items; this call loads them into each
            // chunk's _newItems.
            NewSaveHandler.RetrieveWorldItems(loaded);
            Bag loadedBag = Assert.IsType<Bag>(Assert.Single(loaded.GetChunk(1, 1)._newItems));
            Assert.Equal(bag.ItemID, loadedBag.ItemID);
            InventoryItem held = Assert.Single(loadedBag.GetContainerUI().Contents);
            Assert.IsType<FlareGunShell>(held);
            Assert.Equal(5, held.Amount);
            // Both the contained item and its container keep their ItemIDs through the save.
            Assert.Equal(shells.ItemID, held.ItemID);

            PlayerEntity loadedPlayer = NewSaveHandler.RetrievePlayerEntity(player.LocalPlayerId);
            Assert.IsType<FlareGunShell>(Assert.Single(loadedPlayer.GetInventory().Contents));
            // An id that no player has gives null.
            Assert.Null(NewSaveHandler.RetrievePlayerEntity(player.LocalPlayerId + 1));
        }

        [Fact]
        public void EachRetrieveHighestIDGivesTheHighestIDStoredInTheWorld()
        {
            Map world = NewWorld("Terra");
            string path = world.GetSavePath() + ".s3db";
            int chunkId = world.GetChunk(0, 0).ChunkId;
            // A freshly created world holds no item rows, so the highest id is 0.
            Assert.Equal(0, NewSaveHandler.RetrieveHighestItemID(world));

            // Item 99 belongs to another world id, so the expected 42 shows the query is limited
            // to this world.
            Execute(path, "INSERT INTO inventoryItems (ItemID, WorldId, ChunkId, ContainerId) VALUES (7, @p0, @p1, -1), (42, @p0, @p1, -1), (99, @p2, -1, -1);", world.MapId, chunkId, world.MapId + 1);
            Execute(path, "INSERT INTO livingEntities (LivingEntityID, WorldId) VALUES (3, @p0), (11, @p0);", world.MapId);
            Execute(path, "INSERT INTO dynamicEntities (DynamicEntityID, WorldId) VALUES (5, @p0), (2, @p0);", world.MapId);
            Execute(path, "INSERT INTO staticPrefabs (ID, ChunkId) VALUES (8, @p0), (6, @p0);", chunkId);
            Execute(path, "INSERT INTO bushes (BushID, WorldID) VALUES (4, @p0), (12, @p0);", world.MapId);
            // Trunks and leaf clusters name only their BushID. Leaf cluster 30 belongs to bush 4,
            // the lower bush, and is still the maximum at 224.
            Execute(path, "INSERT INTO trunks (TrunkID, BushID) VALUES (13, 12), (9, 4);");
            Execute(path, "INSERT INTO leafClusters (LeafClusterID, BushID) VALUES (21, 12), (30, 4);");

            Assert.Equal(42, NewSaveHandler.RetrieveHighestItemID(world));
            Assert.Equal(11, NewSaveHandler.RetrieveHighestLivingEntityID(world));
            Assert.Equal(5, NewSaveHandler.RetrieveHighestDynamicEntityID(world));
            Assert.Equal(8, NewSaveHandler.RetrieveHighestStaticPrefabID(world));
            Assert.Equal(12, NewSaveHandler.RetrieveHighestBushID(world));
            Assert.Equal(13, NewSaveHandler.RetrieveHighestBushTrunkID(world));
            Assert.Equal(30, NewSaveHandler.RetrieveHighestBushLeafClusterID(world));
        }

        [Fact]
        public void RemovingABushPrefabItemOrLivingEntityRemovesItsRows()
        {
            Map world = NewWorld("Terra");
            BushTrunkData trunkData = new BushTrunkData();
            trunkData.SpriteBounds = new Rectangle(0, 0, 40, 60);
            trunkData.RequiredLimbTips = new List<IntPoint> { new IntPoint(5, 10), new IntPoint(30, 12) };
            trunkData.OptionalLimbTips = new List<IntPoint>();
            trunkData.MinRequiredLeafClusters = 2;
            trunkData.MaxRequiredLeafClusters = 2;
            BushData bushData = new BushData(1, "test", new List<BushLeafClusterData> { new BushLeafClusterData() },
                new List<BushTrunkData> { trunkData }, null, null, 0, 0, 60, 120, 0, 0, 0);
            // The chunk-size offsets place the bush, campfire, chicken and bag in the same chunk
            // area as in the earlier tests.
            Bush bush = new Bush(world, new Vector2(Map.CHUNK_WIDTH + 40, Map.CHUNK_HEIGHT + 40), bushData, 0);
            world.AddBushToWorld(bush, true);
            StaticPrefab campfire = new SP_Campfire();
            world.AddStaticPrefab(campfire, new IntPoint(Map.CHUNK_TILE_WIDTH + 4, Map.CHUNK_TILE_HEIGHT + 4));
            Chicken chicken = new Chicken();
            chicken.X = Map.CHUNK_WIDTH + 60;
            chicken.Y = Map.CHUNK_HEIGHT + 60;
            world.AddMobToWorld(chicken, true);
            Bag bag = new Bag();
            bag.GetContainerUI().AddItemClean(new FlareGunShell());
            bag.X = Map.CHUNK_WIDTH + 10;
            bag.Y = Map.CHUNK_HEIGHT + 10;
            world.ForceAddItem(bag);
            NewSaveHandler.AddChunkToUpdateContents(bag.CurChunk);
            // One sync writes everything. Two leaf-cluster rows match the two limb tips and the
            // minimum and maximum of 2, and the two inventoryItems rows are the bag and its shell.
            NewSaveHandler.SyncSave(world);
            Assert.Equal(1, CountRows(world, "bushes"));
            Assert.Equal(1, CountRows(world, "trunks"));
            Assert.Equal(2, CountRows(world, "leafClusters"));
            Assert.Equal(1, CountRows(world, "staticPrefabs"));
            Assert.Equal(1, CountRows(world, "livingEntities"));
            Assert.Equal(2, CountRows(world, "inventoryItems"));

            // The host plays with its server running; a joined player's game saves no removal.
            Network.Server host = new Network.Server();
            host.Start(0);
            // Setting the game's server field marks this game as the host, whose removals are
            // written.
            TheGame._server = host;
            world.RemoveBush(bush);
            world.RemoveStaticPrefab(campfire);
            world.RemoveMob(chicken);
            // Removing the bag also removes the row of the shell it holds, since inventoryItems
            // drops to 0.
            NewSaveHandler.RemoveItem(bag);
            host.Stop();

            Assert.Equal(0, CountRows(world, "bushes"));
            Assert.Equal(0, CountRows(world, "trunks"));
            Assert.Equal(0, CountRows(world, "leafClusters"));
            Assert.Equal(0, CountRows(world, "staticPrefabs"));
            Assert.Equal(0, CountRows(world, "livingEntities"));
            Assert.Equal(0, CountRows(world, "inventoryItems"));
        }
    }
}
