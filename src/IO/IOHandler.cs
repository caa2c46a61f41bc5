/*
 * Keeps the save folder under the user's documents and the SQLite universe, map, player and
 * settings files in it. Initialize must run first: it creates the folder chain, picks or creates a
 * universe through NewSaveHandler, lists map and player names and loads the settings row into
 * Settings. Tables are kept current by VerifyAndUpdateTable, which creates a missing table and
 * adds any listed column an older file lacks. Writes that may clash with NewSaveHandler are
 * deferred: UpdateSettings checks the shared _dbActive flag and Update retries it. Update also
 * deletes queued map files, keeping any whose deletion throws for the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using System.Data;
using System.Data.SQLite;
using SpaceGame.Maps;
using SpaceGame.Entities;

namespace SpaceGame.IO
{
    internal class IOHandler
    {
        /// <summary>
        /// Every path below is built by appending "/" segments to the user's documents folder,
        /// giving Documents/My Games/Signs of Life/Saves.
        /// </summary>
        private static string _myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private static string _myGamesPath = _myDocumentsPath + "/My Games";
        private static string _rootDocumentsFolder = _myGamesPath + "/Signs of Life";
        private static string _fullSavePath = _rootDocumentsFolder + "/Saves";
        /// <summary>
        /// Follows _saveDirectoryPath, where NewSaveHandler also opens Players.s3db.
        /// </summary>
        private static string _fullPlayersDBPath { get { return _saveDirectoryPath + "/Players.s3db"; } }
        private static string _fullSettingsDBPath = _fullSavePath + "/Settings.s3db";

        /// <summary>
        /// Keeps the "-Universe" suffix, just like names read back from files, because
        /// GetFileNameWithoutExtension strips only ".s3db".
        /// </summary>
        private static string _defaultUniverseName = "The_Universe-Universe";

        /// <summary>
        /// Settings, universe and Players.s3db paths (through _fullPlayersDBPath) are built from
        /// this field. HandlePlayers and GetExistingPlayersData use _fullSavePath directly, so they
        /// open the same file only while this keeps its starting value.
        /// </summary>
        public static string _saveDirectoryPath = _fullSavePath;

        private static string _defaultMapDirectory = "Planets";
        /// <summary>
        /// Fixed once at type initialization from _fullSavePath, so later changes to
        /// _saveDirectoryPath do not move it.
        /// </summary>
        public static string _mapDirectoryPath = _fullSavePath + "/" + _defaultMapDirectory;

        /// <summary>
        /// These three name lists are only appended to during Initialize; nothing clears them.
        /// </summary>
        private static List<string> _universeNames = new List<string>();
        private static List<string> _mapNames = new List<string>();
        private static List<string> _playerNames = new List<string>();

        /// <summary>
        /// Map files waiting for deletion; Update removes an entry only after File.Delete returns
        /// without throwing.
        /// </summary>
        private static List<string> _deletePaths = new List<string>();

        /// <summary>
        /// Set when UpdateSettings finds NewSaveHandler._dbActive set, so Update can retry the
        /// write on a later call.
        /// </summary>
        private static bool _delayedUpdateSettings = false;

        public static void Initialize()
        {
            // Each level is checked and created in turn, parent first, ending with the Planets
            // folder that HandleMaps searches.
            if (!Directory.Exists(_myGamesPath))
                Directory.CreateDirectory(_myGamesPath);

            if (!Directory.Exists(_rootDocumentsFolder))
                Directory.CreateDirectory(_rootDocumentsFolder);

            if (!Directory.Exists(_fullSavePath))
                Directory.CreateDirectory(_fullSavePath);

            if (!Directory.Exists(_mapDirectoryPath))
                Directory.CreateDirectory(_mapDirectoryPath);

            // HandlePlayers and HandleSettings each verify their table before reading it, so a
            // fresh save folder gets its databases here.
            HandleUniverses();
            HandleMaps();
            HandlePlayers();

            HandleSettings();
        }

        public static void Update(GameTime gameTime)
        {
            // A deferred settings write is retried every Update until UpdateSettings finds the
            // database free.
            if(_delayedUpdateSettings)
                UpdateSettings();

            if(_deletePaths.Count > 0)
            {
                int deletePathsCount = _deletePaths.Count;
                // Walking backwards means removing entry i leaves every lower index unvisited and
                // unshifted. DeleteMap never queues a path twice, so Remove(path) always removes
                // entry i itself.
                for(int i=deletePathsCount-1; i >= 0; i--)
                {
                    string path = _deletePaths[i];
                    try
                    {
                        File.Delete(path);
                        // Reached only if File.Delete did not throw. A file that is already gone
                        // does not throw, so its entry is dropped too.
                        _deletePaths.Remove(path);
                    }catch(Exception e)
                    {
                        Console.WriteLine("Nope");
                    }
                }
            }
        }

        public static void DeleteMap(MapData mapData)
        {
            // Forcing a collection can let unreferenced SQLite objects be finalized and close
            // their handles on the map file before Update tries to delete it.
            GC.Collect();
            // A map named Terra maps to .../Saves/Planets/Terra-Map.s3db; the file is only queued
            // here and deleted on a later Update.
            string path = _mapDirectoryPath + "/" + mapData._mapName + "-Map.s3db";
            if (!_deletePaths.Contains(path))
                _deletePaths.Add(path);
        }

        private static void HandleUniverses()
        {
            string[] universeFiles = Directory.GetFiles(_fullSavePath, "*-Universe.s3db");

            foreach(string universePath in universeFiles)
            {
                // "Alpha-Universe.s3db" yields "Alpha-Universe"; the suffix stays in the stored
                // name.
                string universeName = Path.GetFileNameWithoutExtension(universePath);
                _universeNames.Add(universeName);
            }

            if(_universeNames.Count > 0)
            {
                // The first file returned becomes the active universe; Directory.GetFiles does not
                // promise any order.
                NewSaveHandler.UniverseName = _universeNames[0];
            }
            else
            {
                // Only when no universe file exists is a default one created, so a first run
                // always ends with a universe selected.
                NewSaveHandler.CreateUniverseDatabase(_defaultUniverseName);
                NewSaveHandler.UniverseName = _defaultUniverseName;
            }
        }

        private static void HandleMaps()
        {
            string[] mapFiles = Directory.GetFiles(_mapDirectoryPath, "*-Map.s3db");

            foreach(string mapPath in mapFiles)
            {
                // Stored names keep the "-Map" suffix.
                string mapName = Path.GetFileNameWithoutExtension(mapPath);
                _mapNames.Add(mapName);
            }
        }

        private static void HandlePlayers()
        {
            // Creating or upgrading the players table first means the SELECT below also works on a
            // brand-new, empty Players.s3db.
            VerifyAndUpdatePlayerDB();

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _fullSavePath + "/Players.s3db"))
            {
                conn.Open();
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT MachineName FROM players;";

                        SQLiteDataReader rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                        while (rdr.Read())
                        {
                            string machineName = Convert.ToString(rdr["MachineName"]);
                            _playerNames.Add(machineName);
                        }
                        rdr.Close();
                    }
                    trans.Commit();
                }
                conn.Close();
            }
        }

        private static void HandleSettings()
        {
            VerifyAndUpdateSettingsDB();

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _saveDirectoryPath + "/Settings.s3db"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM settings;";
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first row is read; VerifyAndUpdateSettingsDB inserts a single
                        // row when it first creates the table.
                        if (rdr.Read())
                        {
                            int lastPlayerID = Convert.ToInt32(rdr["LastPlayerID"]);

                            Settings.LastPlayerID = lastPlayerID;
                            Settings.ResolutionX = Convert.ToInt32(rdr["ResolutionX"]);
                            Settings.ResolutionY = Convert.ToInt32(rdr["ResolutionY"]);
                            // Volume columns missing from older files are added by ALTER TABLE,
                            // which leaves existing rows NULL. Convert.ToInt32 of DBNull throws,
                            // so both volumes fall back to 5. The other columns have no fallback.
                            try
                            {
                                Settings.MusicVolume = Convert.ToInt32(rdr["MusicVolume"]);
                                Settings.SoundFXVolume = Convert.ToInt32(rdr["SoundFXVolume"]);
                            }catch
                            {
                                Settings.MusicVolume = 5;
                                Settings.SoundFXVolume = 5;
                            }
                            Settings.AntiAliasingIndex = Convert.ToInt32(rdr["AntiAliasingIndex"]);
                            Settings.ShadowQualityIndex = Convert.ToInt32(rdr["ShadowQualityIndex"]);

                            int screenModeIndex = Convert.ToInt32(rdr["ScreenModeIndex"]);

                            Settings.ScreenModeIndex = screenModeIndex;

                        }
                    }
                }
                conn.Close();
            }
        }

        public static PlayerEntity RetrieveLastPlayer()
        {
            // -1 means no player, the value VerifyAndUpdateSettingsDB writes into a new settings
            // row.
            if(Settings.LastPlayerID != -1)
                return NewSaveHandler.RetrievePlayerEntity(Settings.LastPlayerID);
            return null;
        }

        public static void SetLastPlayerID(int lastPlayerID)
        {
            // Memory is updated before the write, so Settings holds the new ID even if the
            // database update throws.
            Settings.LastPlayerID = lastPlayerID;

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _saveDirectoryPath + "/Settings.s3db"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // With no WHERE clause every row is updated, which here is the single settings
                    // row.
                    cmd.CommandText = "UPDATE settings SET LastPlayerID=@LastPlayerID;";
                    cmd.Parameters.AddWithValue("@LastPlayerID", lastPlayerID);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        public static void UpdateSettings()
        {
            // _dbActive is shared with NewSaveHandler as a busy marker. It is set for the duration
            // of the write, and when it is already set the write is deferred to Update.
            if(!NewSaveHandler._dbActive)
            {
                NewSaveHandler._dbActive = true;
                // Cleared before writing so a deferred request is not repeated once this attempt
                // runs.
                _delayedUpdateSettings = false;
                try
                {
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _saveDirectoryPath + "/Settings.s3db"))
                    {
                        conn.Open();
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "UPDATE settings SET " +
                                "ResolutionX=@ResolutionX" +
                                ", ResolutionY=@ResolutionY" +
                                ", AntiAliasingIndex=@AntiAliasingIndex" +
                                ", ShadowQualityIndex=@ShadowQualityIndex" +
                                ", ScreenModeIndex=@ScreenModeIndex" +
                                ", MusicVolume=@MusicVolume" +
                                ", SoundFXVolume=@SoundFXVolume" +
                                ";";
                            cmd.Parameters.AddWithValue("@ResolutionX", Settings.ResolutionX);
                            cmd.Parameters.AddWithValue("@ResolutionY", Settings.ResolutionY);
                            cmd.Parameters.AddWithValue("@AntiAliasingIndex", Settings.AntiAliasingIndex);
                            cmd.Parameters.AddWithValue("@ShadowQualityIndex", Settings.ShadowQualityIndex);
                            cmd.Parameters.AddWithValue("@ScreenModeIndex", Settings.ScreenModeIndex);
                            cmd.Parameters.AddWithValue("@MusicVolume", Settings.MusicVolume);
                            cmd.Parameters.AddWithValue("@SoundFXVolume", Settings.SoundFXVolume);
                            cmd.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }catch(Exception e)
                {
                    GC.Collect();
                    // On any failure the settings file is deleted and HandleSettings rebuilds and
                    // reloads it. Settings are then reloaded from whatever row the new file holds,
                    // not from the values this call tried to save.
                    File.Delete(_saveDirectoryPath + "/Settings.s3db");
                    HandleSettings();
                }
                NewSaveHandler._dbActive = false;
            }
            else
            {
                _delayedUpdateSettings = true;
            }
        }

        public static List<MapData> GetExistingMapsData()
        {
            List<MapData> mapsData = new List<MapData>();

            //retrieve universe names from files
            string[] universeFiles = Directory.GetFiles(_fullSavePath, "*-Universe.s3db");
            List<string> universeNames = new List<string>();
            foreach (string universePath in universeFiles)
            {
                string universeName = Path.GetFileNameWithoutExtension(universePath);
                universeNames.Add(universeName);
            }

            foreach (string universeName in universeNames)
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _saveDirectoryPath + "/" + universeName + ".s3db"))
                {
                    conn.Open();
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        SQLiteCommand cmd = conn.CreateCommand();
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "SELECT * FROM worlds;";

                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        // A universe file contributes one MapData per row of its worlds table.
                        while (rdr.Read())
                        {
                            MapData mapData = DBReadMapData(rdr, universeName);
                            mapsData.Add(mapData);
                        }
                        rdr.Close();
                        trans.Commit();
                    }
                    conn.Close();
                }
            }
            //retrieve info from database for each saved world
            List<string> planetNames = new List<string>();
            // Same folder as the starting value of _mapDirectoryPath. Each sandbox map file
            // contributes at most its first MAP_INFO row, tagged with the universe name "sandbox".
            string mapDirectory = _fullSavePath + "/" + _defaultMapDirectory;
            string[] mapFiles = Directory.GetFiles(mapDirectory, "*-Map.s3db");
            foreach(string mapPath in mapFiles)
            {
                string mapName = Path.GetFileNameWithoutExtension(mapPath);
                planetNames.Add(mapName);
            }
            foreach (string mapName in planetNames)
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + mapDirectory + "/" + mapName + ".s3db"))
                {
                    conn.Open();
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "SELECT * FROM MAP_INFO;";

                            SQLiteDataReader rdr = cmd.ExecuteReader();
                            if (rdr.Read())
                            {
                                MapData mapData = DBReadMapData(rdr, "sandbox");
                                mapsData.Add(mapData);
                            }
                            rdr.Close();
                            trans.Commit();
                        }
                    }
                    conn.Close();
                }
            }

            return mapsData;
        }

        /// <summary>
        /// The reader must sit on a row holding WorldGenType, ChunksWidth, ChunksHeight and
        /// WorldName, as rows of both worlds and MAP_INFO do.
        /// </summary>
        public static MapData DBReadMapData(SQLiteDataReader reader, string universeName)
        {
            MapGenType mapGenType = (MapGenType)Convert.ToInt32(reader["WorldGenType"]);
            int chunksWidth = Convert.ToInt32(reader["ChunksWidth"]);
            int chunksHeight = Convert.ToInt32(reader["ChunksHeight"]);

            MapSize curSize = MapSize.NULL;

            // Size comes from the width in chunks alone: 16 is SMALL, 32 MEDIUM, 64 LARGE, and any
            // other width stays MapSize.NULL.
            if (chunksWidth == 16)
            {
                curSize = MapSize.SMALL;
            }
            else if (chunksWidth == 32)
            {
                curSize = MapSize.MEDIUM;
            }
            else if (chunksWidth == 64)
            {
                curSize = MapSize.LARGE;
            }

            string mapName = Convert.ToString(reader["WorldName"]);

            MapData mapData = new MapData(mapGenType, curSize, universeName, mapName);

            return mapData;
        }

        public static List<PlayerData> GetExistingPlayersData()
        {
            List<PlayerData> playersData = new List<PlayerData>();

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _fullSavePath + "/Players.s3db"))
            {
                conn.Open();
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT * FROM players;";

                        SQLiteDataReader rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                        while (rdr.Read())
                        {
                            // Every row becomes a PlayerData pairing the name with the row's ID.
                            string machineName = Convert.ToString(rdr["MachineName"]);
                            int id = Convert.ToInt32(rdr["ID"]);

                            playersData.Add(new PlayerData(machineName, id));
                        }
                        rdr.Close();
                    }
                    trans.Commit();
                }
                conn.Close();
            }

            return playersData;
        }

        /// <summary>
        /// Saves a new character as a new row of the players table. The row's ID becomes the
        /// player's ID and local ID, as when a saved player is read back.
        /// </summary>
        public static void InsertNewPlayer(PlayerEntity playerEntity)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _fullPlayersDBPath))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    playerEntity.SerializeInsert(cmd);
                    int id = Convert.ToInt32(cmd.ExecuteScalar());
                    playerEntity.PlayerId = id;
                    playerEntity.LocalPlayerId = id;
                }
                conn.Close();
            }
        }

        public static void VerifyAndUpdateTable(string path, string tableName, List<string> columnNames, List<string> columnDatas)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
            {
                conn.Open();
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Builds one statement from the parallel lists: DB_INFO with
                        // DBVersion/INTEGER gives "CREATE TABLE IF NOT EXISTS DB_INFO(DBVersion
                        // INTEGER);". Names and types enter the SQL text unquoted, at least one
                        // column is needed, and columnDatas must have an entry for every name.
                        cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + tableName + "(";
                        int columnLength = columnNames.Count;
                        for (int i = 0; i < columnLength; i++)
                        {
                            cmd.CommandText += columnNames[i] + " " + columnDatas[i];
                            if(i < columnLength-1)
                                cmd.CommandText += ",";
                        }
                        cmd.CommandText += ");";
                        cmd.ExecuteNonQuery();

                        // Each column is probed with a SELECT. On a table from an older file,
                        // SQLite rejects an unknown column, and the catch adds that column with
                        // its declared type. Existing rows get the column's default, or NULL.
                        for (int i = 0; i < columnLength; i++)
                        {
                            string columnName = columnNames[i];
                            string columnData = columnDatas[i];

                            cmd.CommandText = "SELECT "+columnName+" FROM "+tableName;
                            try
                            {
                                cmd.ExecuteScalar();
                            }catch(Exception e)
                            {
                                cmd.CommandText = "ALTER TABLE " + tableName + " ADD COLUMN " + columnName + " " + columnData + ";";
                                cmd.ExecuteNonQuery();

                                Logger.WriteLine("Altered table: " + cmd.CommandText);
                            }
                        }
                    }
                    // Creation and every ALTER share one transaction. An exception that escapes
                    // skips this commit, and disposing the transaction then rolls the changes
                    // back.
                    trans.Commit();
                }
                conn.Close();
            }
            Logger.WriteLine("Verified table: " + tableName);
        }

        /// <summary>
        /// Declares every table of a map file as index-aligned name and type lists. To add a
        /// column, append it to both lists at the same position, and existing files gain it on the
        /// next verify.
        /// </summary>
        public static void VerifyAndUpdateMapDB(string path)
        {
            List<string> columnHeaders = new List<string>() {
                "DBVersion"
            };
            List<string> dataTypes = new List<string>() {
                "INTEGER"
            };
            VerifyAndUpdateTable(path, "DB_INFO", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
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
            dataTypes = new List<string>() {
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
            VerifyAndUpdateTable(path, "MAP_INFO", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "LeafClusterID", "BushID", "BushLeafClusterDataID", "LastX",
                "LastY", "Flipped", "Scale", "Rotation"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int", "int", "int", "real",
                "real", "int", "real", "real"
            };
            VerifyAndUpdateTable(path, "leafClusters", columnHeaders, dataTypes);


            columnHeaders = new List<string>() {
                "ID",
                "LastX",
                "LastY",
                "ChunkID",
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "real",
                "real",
                "int",
            };
            VerifyAndUpdateTable(path, "groundScatters", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "WorldId", "ChunkX", "ChunkY", "Version",
                "ChunkForegroundData", "ChunkGrowingPlantsData", "ChunkItems",
                "ChunkBackgroundObjectData", "ChunkGroundScatterData"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int", "int", "int", "int",
                "blob", "blob", "blob",
                "varchar(2000)", "TEXT"
            };
            VerifyAndUpdateTable(path, "chunks", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "InventoryItemTypeID",
                "ItemID",
                "InventoryItemType",
                "SecondType",
                "ThirdType", "FourthType", "WorldId",
                "ChunkId", "ContainerId", "LastX",
                "LastY", "LastVelX", "LastVelY",
                "LastLocalX", "LastLocalY", "Amount",
                "Val", "Val2", "Rotation",
                "Flipped", "RotByte", "Floating",
                "AttachedBushID", "AttachedTreeID", "CustomName", "DisplayNameInInventory"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int",
                "int",
                "int",
                "int", "int", "int",
                "int", "int", "real",
                "real", "real", "real",
                "int", "int", "int",
                "int", "int", "real",
                "int", "int", "int",
                "int DEFAULT '-1'", "int DEFAULT '-1'", "TEXT", "INTEGER"
            };
            VerifyAndUpdateTable(path, "inventoryItems", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "LivingEntityID", "LivingEntityType", "WorldId",
                "ChunkId", "CurHealth", "LastX",
                "LastY", "LastVelX", "LastVelY"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int", "int", "int",
                "int", "real", "real",
                "real", "real", "real"
            };
            VerifyAndUpdateTable(path, "livingEntities", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "DynamicEntityID",
                "DynamicEntityType", "WorldId",
                "ChunkId", "LastX",
                "LastY", "LastVelX", "LastVelY"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int", "int",
                "int", "real",
                "real", "real", "real"
            };
            VerifyAndUpdateTable(path, "dynamicEntities", columnHeaders, dataTypes);

            columnHeaders = new List<string> {
                "ID",
                "ChunkId",
                "Name",
                "StartTileX", "StartTileY",
                "State"
            };
            dataTypes = new List<string> {
                "INTEGER PRIMARY KEY",
                "int",
                "varchar(200)",
                "int", "int",
                "varchar(200)"
            };
            VerifyAndUpdateTable(path, "staticPrefabs", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "BushID",
                "WorldID",
                "ChunkID",
                "BaseCenterX",
                "BaseCenterY"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int",
                "int",
                "real",
                "real"
            };
            VerifyAndUpdateTable(path, "bushes", columnHeaders, dataTypes);

            columnHeaders = new List<string>() {
                "ID",
                "TrunkID",
                "BushID",
                "BushTrunkDataID",
                "LastX",
                "LastY",
                "Flipped"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int",
                "int",
                "real",
                "real",
                "int"
            };
            VerifyAndUpdateTable(path, "trunks", columnHeaders, dataTypes);
        }

        /// <summary>
        /// Players.s3db holds the players table and a bank table shaped like the map files'
        /// inventoryItems. Both are verified at _fullPlayersDBPath.
        /// </summary>
        public static void VerifyAndUpdatePlayerDB()
        {
            string path = _fullPlayersDBPath;
            List<string> columnHeaders = new List<string>() {
                "ID", "RespawnID",
                "MachineName", "LastMapName",
                "LastX", "LastY",
                "LastHealth", "LastEnergy", "PlayerFace", "PlayerHair", "PlayerFacialHair",
                "SkinColor", "HairColor",
                "InventoryData", "EquipmentData", "MEGGUMPData", "CraftingGUMPData", "BuildGUMPData" };
            List<string> dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int", "varchar(200)",
                "varchar(200)",
                "real", "real",
                "real", "real", "varchar(200)", "varchar(200)", "varchar(200)",
                "int", "int",
                "blob", "blob", "blob", "blob", "blob" };
            VerifyAndUpdateTable(path, "players", columnHeaders, dataTypes);


            //bank
            columnHeaders = new List<string>() {
                "ID",
                "InventoryItemTypeID",
                "ItemID",
                "InventoryItemType",
                "SecondType",
                "ThirdType", "FourthType", "WorldId",
                "ChunkId", "ContainerId", "LastX",
                "LastY", "LastVelX", "LastVelY",
                "LastLocalX", "LastLocalY", "Amount",
                "Val", "Val2", "Rotation",
                "Flipped", "RotByte", "Floating",
                "AttachedBushID", "AttachedTreeID", "CustomName", "DisplayNameInInventory"
            };
            dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int",
                "int",
                "int",
                "int", "int", "int",
                "int", "int", "real",
                "real", "real", "real",
                "int", "int", "int",
                "int", "int", "real",
                "int", "int", "int",
                "int", "int DEFAULT '-1'", "TEXT", "INTEGER"
            };
            VerifyAndUpdateTable(path, "bank", columnHeaders, dataTypes);
        }

        public static void VerifyAndUpdateSettingsDB()
        {
            string path = _fullSettingsDBPath;
            bool noSettingsCreatedBefore = false;
            // Existence is checked before verifying, because VerifyAndUpdateTable always leaves
            // the table in place and this flag decides whether a default row is needed.
            if (!NewSaveHandler.DoesTableExist("Settings", "settings"))
                noSettingsCreatedBefore = true;

            List<string> columnHeaders = new List<string>() {
                "ID",
                "LastPlayerID",
                "ResolutionX", "ResolutionY",
                "ScreenModeIndex",
                "AntiAliasingIndex", "ShadowQualityIndex",
                "MusicVolume", "SoundFXVolume"  };
            List<string> dataTypes = new List<string>() {
                "INTEGER PRIMARY KEY",
                "int",
                "int", "int",
                "int",
                "int", "int",
                "int", "int"
            };
            VerifyAndUpdateTable(path, "settings", columnHeaders, dataTypes);

            if (noSettingsCreatedBefore)
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _fullSettingsDBPath))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The default row: no last player (-1), 1280×720, screen mode 0,
                        // anti-aliasing and shadow indexes 1, and both volumes 5, the same volume
                        // fallback HandleSettings uses.
                        cmd.CommandText = "INSERT INTO settings (LastPlayerID, ResolutionX, ResolutionY, ScreenModeIndex, AntiAliasingIndex, ShadowQualityIndex, MusicVolume, SoundFXVolume) VALUES " +
                                            "(" +
                                            "-1" + ", " +
                                            1280 + ", " +
                                            720 + ", " +
                                            0 + ", " +
                                            1 + ", " +
                                            1 + ", " +
                                            5 + ", " +
                                            5 + ");";
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
        }
    }
}
