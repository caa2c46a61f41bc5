/*
 * Holds one rectangular block of a Map's tiles together with the entities placed in it: mobs,
 * dropped inventory items, dynamic entities, static prefabs, bushes, growing plants, ground
 * scatter and light sources. Each call to Update runs server-side mob spawning and per-category
 * simulation, then applies any pending lighting array, and then either deactivates the chunk or
 * rebuilds its nearby-entity lists from the surrounding 3×3 chunks and merges queued items. New
 * items wait in the _newItems queue until that merge. Tiles are packed into a fixed binary record
 * and Zip-compressed for network transfer, and entities are rebuilt from string, binary and SQLite
 * save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Items;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Armor;
using System.IO;
using log4net.Repository.Hierarchy;
using SpaceGame.Types;
using SpaceGame.Utils;
using SpaceGame.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Vehicles;
using SpaceGame.Background;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using System.Data.SQLite;
using SpaceGame.Flora;

namespace SpaceGame
{
    /// <summary>
    /// X and Y are chunk coordinates; the first tile is at (X * Map.CHUNK_TILE_WIDTH, Y *
    /// Map.CHUNK_TILE_HEIGHT), and world-space positions use Map.CHUNK_WIDTH and Map.CHUNK_HEIGHT
    /// instead.
    /// </summary>
    class Chunk
    {
        #region Chunk Member Variables

        public static int DEACTIVATE_CHUNK_DELAY_MS = 5000;

        private int _chunkId;
        private int _mapId;
        public Map _map;
        private int _x;
        private int _y;

        private bool _active;
        /// <summary>
        /// Reduced by the elapsed milliseconds on each Update; once it reaches zero or below,
        /// Update deactivates the chunk instead of refreshing it.
        /// </summary>
        private int _deactivateDelay;

        // lighting data
        private bool _hasUpdatedLightingAvailable;
        /// <summary>
        /// Written by other code together with HasUpdatedLightingAvailable; HandleUpdatedLighting
        /// copies it into the map's static lighting array once, then clears the flag.
        /// </summary>
        public byte[,] _updatedLighting; // Note: this is an inverse lighting array (completely dark = 255)

        // queues for when a chunk is loaded
        private List<Entity> _staticEntities = new List<Entity>();
        private List<BackgroundObject> _groundScatterObjects = new List<BackgroundObject>();
        private List<GrowingPlant> _growingPlants = new List<GrowingPlant>();

        // entity containers
        private List<LivingEntity> _mobs = new List<LivingEntity>();
        /// <summary>
        /// The live item list that gets simulated and encoded; items added through
        /// AddItemWithoutUpdating first wait in _newItems and join this list on the next Update
        /// that does not deactivate the chunk.
        /// </summary>
        private List<InventoryItem> _inventoryItems = new List<InventoryItem>();
        private List<DynamicEntity> _dynamicEntities = new List<DynamicEntity>(); // stuff like pods and other static but interactable entities
        private List<StaticPrefab> _staticPrefabs = new List<StaticPrefab>();
        private List<Bush> _bushes = new List<Bush>();

        // list of nearby chunk references (server side)
        private List<Chunk> _nearbyChunks = new List<Chunk>();

        // lists of nearby entities
        private List<InventoryItem> _nearbyItems = new List<InventoryItem>();
        /// <summary>
        /// The Nearby lists are cleared and refilled by CalculateEntitiesInSurroundingChunks;
        /// because NearbyChunks includes this chunk, they hold this chunk's own entities as well.
        /// </summary>
        private List<LivingEntity> _nearbyMobs = new List<LivingEntity>();
        private List<DynamicEntity> _nearbyDynamicEntities = new List<DynamicEntity>();
        private List<StaticPrefab> _nearbyStaticPrefabs = new List<StaticPrefab>();
        private List<Bush> _nearbyBushes = new List<Bush>();
        private List<StaticLightSource> _nearbyStaticLightSources = new List<StaticLightSource>();

        // new items to add (queue)
        public List<InventoryItem> _newItems = new List<InventoryItem>();

        // hold other stuff
        private List<StaticLightSource> _staticLightSources = new List<StaticLightSource>();
        private List<TreeLineFlora> _treeLineFloras = new List<TreeLineFlora>();

        // spawning limits
        private int _lowerLimitMinorMobs = 4;
        /// <summary>
        /// Despawning starts only above the upper limit, at 6 or more mobs, and spawning only below
        /// the lower limit, at 3 or fewer, so a count of 4 or 5 triggers neither.
        /// </summary>
        private int _upperLimitMinorMobs = 5;
        /// <summary>
        /// Static, so a single countdown is shared by every chunk; each UpdateInventoryItems call
        /// on any chunk lowers it, and item gravity stays off everywhere until it reaches zero.
        /// </summary>
        private static int _physicsTicksRemaining = 50;

        // spawning timers
        private float _spawnRefreshTime = 600000;
        /// <summary>
        /// After each spawn try, _curTrySpawnTime is reset to a random value between these two
        /// bounds, in milliseconds.
        /// </summary>
        private float _minTrySpawnTime = 30000;
        private float _maxTrySpawnTime = 60000;
        private float _lastRefreshTime;
        /// <summary>
        /// Starts at 0, so the first update that qualifies for spawning makes a try straight away.
        /// </summary>
        private float _curTrySpawnTime;
        /// <summary>
        /// These fields are written when AttemptSpawnMob succeeds; the interval is drawn between
        /// 10000 and 100000.
        /// </summary>
        private double _minTimeBetweenMobSpawns = 10000;
        private double _maxTimeBetweenMobSpawns = 100000;
        private double _curTimeBetweenMobSpawns = 5000;
        private double _spawnMobTime = 5000;
        private bool _attemptToSpawnMobThisUpdate;

        //constants
        private int WATER_MULT = 8;

        #endregion

        /// <summary>
        /// Does not fill NearbyChunks; Initialize has to run afterwards, once the map can return
        /// the neighbouring chunks.
        /// </summary>
        public Chunk(Map map, int chunkX, int chunkY)
        {
            _map = map;
            _x = chunkX;
            _y = chunkY;
        }

        /// <summary>
        /// The neighbour list is captured once, from whatever _map.GetChunk returns at this moment,
        /// and is not refreshed unless NearbyChunks is reassigned.
        /// </summary>
        public void Initialize()
        {
            NearbyChunks = GetChunkAndSurroundingChunks();
        }

        #region Update Related Methods

        /// <summary>
        /// The order matters: spawning and simulation read the Nearby lists built on the previous
        /// frame, and items queued during this frame are merged only at the end.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // spawning
            HandleSpawning(gameTime);

            // mobs
            UpdateMobs(gameTime);

            // inventory items
            UpdateInventoryItems(gameTime);

            // dynamic entities
            UpdateDynamicEntities(gameTime);

            // static prefabes
            UpdateStaticPrefabs(gameTime);

            // bushes
            UpdateBushes(gameTime);

            // tree line floras
            UpdateTreeLineFloras(gameTime);

            // growing plants
            UpdateGrowingPlants(gameTime);

            // lighting updates
            if (_hasUpdatedLightingAvailable)
            {
                // This runs before the deactivation check, so a pending lighting array is applied
                // even on the frame the chunk deactivates.
                HandleUpdatedLighting();
            }

            // deactivate chunk delay
            _deactivateDelay -= gameTime.ElapsedGameTime.Milliseconds;
            
            // ElapsedGameTime.Milliseconds is the millisecond component of the frame time (0 to
            // 999), not the full total; for a 16 ms frame the delay drops by 16.
            if (_deactivateDelay <= 0)
            {
                // DeactivateChunk is called on every Update while the delay stays at or below
                // zero; the Nearby lists and the _newItems merge are skipped on those frames.
                DeactivateChunk();
            }
            else
            {
                // The lists are refreshed before the merge, so items merged here appear in the
                // neighbours' Nearby lists only from the next frame.
                CalculateEntitiesInSurroundingChunks();

                // add queued items

                foreach (InventoryItem item in _newItems)
                {
                    // This skips an item that is already live, for example one that was queued
                    // twice or re-added to the chunk it already belonged to.
                    if (!_inventoryItems.Contains(item))
                    {
                        _inventoryItems.Add(item);
                    }
                }
                _newItems.Clear();
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt on a dead plant does not shift the plants still to be
        /// visited.
        /// </summary>
        public void UpdateGrowingPlants(GameTime gameTime)
        {
            int numPlants = GrowingPlants.Count;
            for (int i = numPlants - 1; i >= 0; i--)
            {
                GrowingPlant growingPlant = GrowingPlants[i];
                growingPlant.Update(gameTime);
                if (growingPlant._isDead)
                {
                    GrowingPlants.RemoveAt(i);
                }
            }
        }

        private void UpdateTreeLineFloras(GameTime gameTime)
        {
            foreach (TreeLineFlora treeLineFlora in _treeLineFloras)
            {
                treeLineFlora.Update(gameTime);
            }
        }

        public void HandleUpdatedLighting()
        {
            // Converts the chunk origin into lighting pixels; with _lightingSubdivisions = 2,
            // chunk X = 3 starts at 3 * CHUNK_TILE_WIDTH * 2.
            int startPixelX = X * Map.CHUNK_TILE_WIDTH * Map._lightingSubdivisions;
            int startPixelY = Y * Map.CHUNK_TILE_HEIGHT * Map._lightingSubdivisions;

            // The loop bounds come from the array itself, so an array of any size is copied
            // starting at the chunk's pixel origin.
            int updatedLightingWidthPixels = _updatedLighting.GetLength(0);
            int updatedLightingHeightPixels = _updatedLighting.GetLength(1);

            // update static lighting
            for (int y = 0; y < updatedLightingHeightPixels; y++)
            {
                for (int x = 0; x < updatedLightingWidthPixels; x++)
                {
                    _map._staticLightingData[(startPixelY + x), (startPixelX + y)] = _updatedLighting[x, y];
                }
            }

            // Clearing the flag keeps the same array from being reapplied on later frames until
            // new data arrives.
            _hasUpdatedLightingAvailable = false;
        }

        /// <summary>
        /// This runs only while the local server is running; grass can grow on any map, while fungi
        /// are excluded from the HEPHAESTUS and STARTING_ASTEROID map types.
        /// </summary>
        public void UpdateTileActions(GameTime gameTime)
        {
            if (SpaceGame._server._serverRunning)
            {
                GrowGrass();

                if (_map.MapGenType != MapGenType.HEPHAESTUS && _map.MapGenType != MapGenType.STARTING_ASTEROID)
                {
                    GrowFungi();
                }
            }
        }

        /// <summary>
        /// The loop body runs once, so each call examines one random tile inside this chunk.
        /// </summary>
        private void GrowGrass()
        {
            for (int i = 0; i < 1; i++)
            {
                int startX = X * Map.CHUNK_TILE_WIDTH;
                int startY = Y * Map.CHUNK_TILE_HEIGHT;
                // Random.Next has an exclusive upper bound, so the chosen tile always falls inside
                // this chunk's tile rectangle.
                int randomX = MathUtils.random.Next(startX, startX + Map.CHUNK_TILE_WIDTH);
                int randomY = MathUtils.random.Next(startY, startY + Map.CHUNK_TILE_HEIGHT);

                int lightLevel = _map.GetLightLevelAtTile(randomX, randomY);
                Tile curTile = _map.GetTileUnsafe(randomX, randomY);
                // The tile must have ID 2, must not already be grass, and must have a row above it
                // inside the map.
                if (curTile != null && curTile.TileID == 2 && curTile.CoveringType != CoveringType.GRASS && (randomY - 1 >= 0))
                {
                    Tile aboveTile = _map.GetTileUnsafe(randomX, randomY - 1);
                    // Grass spreads only onto tiles with empty space above them and a light level
                    // above 128.
                    if (aboveTile == null && _map.GetLightLevelAtTile(randomX, randomY) > 128)
                    {
                        bool hasAdjacentGrass = false;
                        // This scans the 3×3 block centred on the tile and stops at the first
                        // grass neighbour; rows above the map are skipped, and the centre tile
                        // never counts because it was just checked to be non-grass.
                        for (int grassX = randomX - 1; grassX <= randomX + 1 && !hasAdjacentGrass; grassX++)
                        {
                            for (int grassY = randomY - 1; grassY <= randomY + 1 && !hasAdjacentGrass; grassY++)
                            {
                                if (grassY >= 0)
                                {
                                    Tile grassTile = _map.GetTileUnsafe(grassX, grassY);
                                    if (grassTile != null && grassTile.CoveringType == CoveringType.GRASS)
                                    {
                                        hasAdjacentGrass = true;
                                    }
                                }
                            }
                        }
                        if (hasAdjacentGrass)
                        {
                            curTile.CoveringType = CoveringType.GRASS;
                            // The tile object is modified in place and then passed back to SetTile
                            // so the map registers the change.
                            _map.SetTile(randomX, randomY, curTile, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The loop body runs once; it picks a random empty tile inside this chunk and may place
        /// one fungus on the ID 2 tile below it.
        /// </summary>
        private void GrowFungi()
        {
            for (int i = 0; i < 1; i++)
            {
                int startX = X * Map.CHUNK_TILE_WIDTH;
                int startY = Y * Map.CHUNK_TILE_HEIGHT;
                int randomX = MathUtils.random.Next(startX, startX + Map.CHUNK_TILE_WIDTH);
                int randomY = MathUtils.random.Next(startY, startY + Map.CHUNK_TILE_HEIGHT);

                int lightLevel = _map.GetLightLevelAtTile(randomX, randomY);
                Tile curTile = _map.GetTileUnsafe(randomX, randomY);
                // The cell itself must be empty, and the row below must exist in the map.
                if (curTile == null && (randomY + 1 < _map.GetNumRows()))
                {
                    Tile belowTile = _map.GetTileUnsafe(randomX, randomY + 1);
                    // Besides needing an ID 2 floor below, the cell must have a light level under
                    // 128 and a row index greater than GetHighestBlock for its column, and a 5%
                    // roll must pass.
                    if (belowTile != null && belowTile.TileID == 2 && _map.GetLightLevelAtTile(randomX, randomY) < 128 && randomY > _map.GetHighestBlock(randomX) && (MathUtils.random.NextDouble() < 0.05))
                    {
                        bool canGrow = true;
                        int numFungi = 0;
                        // NearbyItems covers the surrounding chunks; any fungus whose centre is
                        // within 20 of the target tile's centre blocks growth at once.
                        foreach (InventoryItem item in _nearbyItems)
                        {
                            if (item is Fungi)
                            {
                                numFungi++;
                                if (GeomUtils.isWithin(item.CurGlobalCenter.X, item.CurGlobalCenter.Y, randomX * Map.TILE_WIDTH + 16, randomY * Map.TILE_HEIGHT + 16, 20))
                                {
                                    canGrow = false;
                                    break;
                                }
                            }
                        }
                        // The count covers fungi seen before any early break; more than 24 fungi
                        // nearby blocks growth.
                        if (numFungi > 24)
                        {
                            canGrow = false;
                        }
                        if (canGrow)
                        {
                            Fungi fungi = null;
                            // Next(0, 7) returns 0 to 6; values 0 to 5 choose a type, and 6 falls
                            // to default, leaving fungi null, so about one roll in seven places
                            // nothing.
                            int choiceOfFungi = MathUtils.random.Next(0, 7);
                            switch(choiceOfFungi)
                            {
                                case 0:
                                    fungi = new FungiGreyMushroom();
                                    break;
                                case 1:
                                    fungi = new FungiShortMushroom();
                                    break;
                                case 2:
                                    fungi = new FungiTallMushroom();
                                    break;
                                case 3:
                                    fungi = new FungiWideMushroom();
                                    break;
                                case 4:
                                    fungi = new FungiSporepod();
                                    break;
                                case 5:
                                    fungi = new FungiTruffle();
                                    break;
                                default:
                                    break;
                            }
                            if (fungi != null)
                            {
                                // Centres the fungus horizontally on the tile and puts its bottom
                                // edge on the top of the tile below; for randomY = 10, its bottom
                                // sits at 11 * TILE_HEIGHT.
                                fungi.X = randomX * Map.TILE_WIDTH + 16 - (fungi.Width / 2);
                                fungi.Y = (randomY + 1) * Map.TILE_HEIGHT - fungi.Height;
                                // The item goes through the map rather than directly into this
                                // chunk's list, so the map decides which chunk receives it.
                                _map.AddNewItem(fungi.X, fungi.Y, fungi);
                            }
                        }
                    }
                }
            }
        }

        public void HandleSpawning(GameTime gameTime)
        {
            // this only allowed to run on the server
            // it also just does the minor mob spawning
            if (!SpaceGame._server._serverRunning)
                return;

            // only spawn mobs on certain maps
            if (_map.MapGenType == MapGenType.STARTING_ASTEROID || _map.MapGenType == MapGenType.HEPHAESTUS)
                return;

            // check for mobs off in the distance that we don't have to track anymore
            int numMobs = Mobs.Count;
            // At most one mob is despawned per call, and only when the count is above
            // _upperLimitMinorMobs.
            if (numMobs > _upperLimitMinorMobs)
            {
                // de-spawn an old mob because there are too many
                // find the oldest Mob
                LivingEntity oldestMob = null;
                // LastSeen values are compared against this to find the oldest candidate; it is
                // set from the first mob that qualifies.
                long mostOutdatedLastSeen = 0;
                foreach (LivingEntity curMob in Mobs)
                {
                    // Chickens whose current chunk has one of these four IDs are never candidates.
                    if (curMob is Chicken && (curMob.CurChunk.ChunkId == 60 || curMob.CurChunk.ChunkId == 61 || curMob.CurChunk.ChunkId == 62 || curMob.CurChunk.ChunkId == 59))
                    {
                        // chickens in the spawn zone should not be de-spawned
                        continue;
                    }

                    if (curMob is Spitter)
                    {
                        // we don't want to despawn quest spitters
                        continue;
                    }

                    if (curMob is Puncher)
                    {
                        // we don't want to despawn quest Punchers
                        continue;
                    }

                    // A mob is a candidate only if more than 100000000 units of SpaceGame._curTime
                    // have passed since its LastSeen; among candidates, the one with the smallest
                    // LastSeen wins.
                    if (oldestMob == null)
                    {
                        long delta = SpaceGame._curTime - curMob.LastSeen;
                        if (delta > 100000000) // only despawn mobs that haven't been seen for a long time
                        {
                            oldestMob = curMob;
                            mostOutdatedLastSeen = curMob.LastSeen;
                        }

                    }
                    else
                    {
                        long delta = SpaceGame._curTime - curMob.LastSeen;
                        if (delta > 100000000 && curMob.LastSeen < mostOutdatedLastSeen) // only despawn mobs that haven't been seen for a long time
                        {
                            oldestMob = curMob;
                            mostOutdatedLastSeen = curMob.LastSeen;
                        }

                    }
                }

                // If every mob was skipped or seen recently, nothing is despawned this call.
                if (oldestMob != null)
                {
                    _map.RemoveMob(oldestMob);
                }
            }

            // don't continue if spawning is disabled
            if (!_map.SpawningEnabled)
            {
                // The despawn pass above still runs when spawning is disabled; only new spawns are
                // stopped.
                return;
            }


            // numMobs was counted before any despawn, so a despawn in this call cannot itself lead
            // to a spawn in the same call.
            if (numMobs < _lowerLimitMinorMobs)
            {
                // should attempt to spawn a new mob
                _curTrySpawnTime -= (float)((float)gameTime.ElapsedGameTime.TotalMilliseconds);
                if (_curTrySpawnTime <= 0)
                {
                    // The timer resets whether or not a mob is chosen or placed, so the next try
                    // comes 30 to 60 seconds later.
                    _curTrySpawnTime = (float)MathUtils.random.NextDouble() * (_maxTrySpawnTime - _minTrySpawnTime) + _minTrySpawnTime;
                    // chance to spawn a certain type of mobs

                    LivingEntity livingEntity = null;

                    // random chance of determining mob
                    if (_map.IsDay())
                    {
                        // Next(8) returns 0 to 7, and cases cover 0 to 6, so a roll of 7 leaves
                        // livingEntity null and no spawn is tried.
                        int result = MathUtils.random.Next(8);
                        switch (result)
                        {
                            case 0:
                                livingEntity = new Sheep();
                                break;
                            case 1:
                                livingEntity = new Chicken();
                                break;
                            case 2:
                                livingEntity = new Kangit();
                                break;
                            case 3:
                                livingEntity = new Hog();
                                break;
                            case 4:
                                livingEntity = new Entities.Enemies.NewAnt();
                                break;
                            case 5:
                                livingEntity = new Springtail();
                                break;
                            case 6:
                                livingEntity = new Flyer();
                                break;
                        }
                    }
                    else if (_map.IsNight()) // only spawn crawlers during the night
                    {
                        // Next(1) always returns 0, so every night roll chooses a Crawler; when it
                        // is neither day nor night, no mob is chosen.
                        int result = MathUtils.random.Next(1);
                        switch (result)
                        {
                            case 0:
                                livingEntity = new Entities.Enemies.Crawler();
                                break;
                        }
                    }

                    if (livingEntity != null)
                    {
                        // The mob instance is reused across up to 6 position tries; if none
                        // succeeds, it is dropped without being added to the world.
                        AttemptSpawnMob(livingEntity, 6);
                    }
                }
            }
        }

        /// <summary>
        /// For each try, it picks a random position, checks that the entity fits, snaps ground mobs
        /// down onto a spawnable floor, rejects spots within a screen-sized box around any player,
        /// and on success adds the mob to the map and stops.
        /// </summary>
        private void AttemptSpawnMob(LivingEntity livingEntity, int attempts)
        {
            bool madeItInWorld = false;

            for (int i = 0; i < attempts && !madeItInWorld; i++)
            {
                // generate a random position
                float posX = X * Map.CHUNK_WIDTH + ((float)MathUtils.random.NextDouble() * Map.CHUNK_WIDTH - livingEntity.Width);
                float posY = Y * Map.CHUNK_HEIGHT + ((float)MathUtils.random.NextDouble() * Map.CHUNK_HEIGHT - livingEntity.Height);

                if (_map.CanEntityFitPrecise(livingEntity, new Vector2(posX, posY)))
                {
                    livingEntity.X = posX;
                    livingEntity.Y = posY;
                    // Flyers are not dropped to the ground; each tile they overlap must be inside
                    // the map and have a background that allows mob spawns.
                    if (livingEntity is Flyer)
                    {
                        bool isValid = true;

                        List<IntPoint> tileLocsTouching = _map.GetTileLocsEntityIsTouching(livingEntity);
                        foreach (IntPoint curPoint in tileLocsTouching)
                        {
                            // check in bounds
                            if (curPoint.X < 0 || curPoint.X >= _map.GetNumCols() || curPoint.Y < 0 || curPoint.Y >= _map.GetNumRows())
                            {
                                isValid = false;
                                break;
                            }

                            Tile tile = _map._modifiableBackgroundTiles[curPoint.Y, curPoint.X];
                            if (!_map.IsBackgroundTileAllowSpawnMob(curPoint.X, curPoint.Y))
                            {
                                isValid = false;
                                break;
                            }
                        }

                        // a valid position has to be determined
                        if (!isValid)
                            continue;
                    }
                    else
                    {
                        // get the tiles we would be touching if we were self
                        List<IntPoint> tileLocsTouchingAllFeet = _map.GetTileLocsEntityIsTouching(livingEntity);
                        // get the tile at our current position
                        IntPoint tileLocAtPoint = _map.GetTileLocAtPoint(livingEntity.Pos.X, livingEntity.Pos.Y);

                        // Scans downward one row at a time from the entity's top tile, shifting
                        // every touched tile by currentOffsetY; endY keeps the scan the entity's
                        // height in tiles above the bottom of the map.
                        int startY = tileLocAtPoint.Y;
                        int endY = _map.GetNumRows() - ((int)livingEntity.Height / Map.TILE_WIDTH);

                        bool foundIt = false;
                        int lowestPlatformTile = -1;
                        bool shouldFall = true;
                        int currentOffsetY = 0;
                        int curY;
                        int curX;
                        int curYOffset;

                        // move down by rows
                        for (curY = startY; curY < endY; curY++)
                        {
                            // stop checking if the entity is passed a walkable region
                            if (!shouldFall)
                                break;

                            // for each column
                            foreach (IntPoint tileLoc in tileLocsTouchingAllFeet)
                            {
                                curX = tileLoc.X;
                                curYOffset = tileLoc.Y + currentOffsetY;

                                if (curYOffset >= _map.GetNumRows())
                                    continue;

                                // check if walkable
                                if (!_map.IsTileWalkable(curX, curYOffset))
                                {
                                    // A solid tile that does not allow spawning on it ends the
                                    // search and rejects this try.
                                    if (!_map.IsTileAllowSpawnMobOn(curX, curYOffset))
                                    {
                                        shouldFall = false;
                                        break;
                                    }

                                    foundIt = true;
                                    // Among the solid tiles found in the first row that hits
                                    // ground, the one with the largest row index is kept as the
                                    // floor.
                                    if (lowestPlatformTile < curYOffset)
                                    {
                                        lowestPlatformTile = curYOffset;
                                    }
                                }
                            }

                            if (foundIt)
                            {
                                // The background check uses the original touched tiles, not the
                                // shifted ones; any out-of-bounds tile or disallowed background
                                // rejects the try.
                                foreach (IntPoint tileLoc in tileLocsTouchingAllFeet)
                                {
                                    // check in bounds
                                    if (tileLoc.X < 0 || tileLoc.X >= _map.GetNumCols() || tileLoc.Y < 0 || tileLoc.Y >= _map.GetNumRows())
                                    {
                                        shouldFall = false;
                                        break;
                                    }

                                    // check background tile walkable
                                    Tile backgroundTile = _map._modifiableBackgroundTiles[tileLoc.Y, tileLoc.X];
                                    if (!_map.IsBackgroundTileAllowSpawnMob(tileLoc.X, tileLoc.Y))
                                    {
                                        shouldFall = false;
                                        break;
                                    }
                                }
                                // The search stops at the first row that contains ground.
                                break;
                            }

                            currentOffsetY++;
                        }

                        // check should fall
                        if (!shouldFall)
                            continue;

                        // valid position has been determined
                        if (lowestPlatformTile != -1)
                        {
                            // fall until we hit that at most lowest tile
                            float newPosY = (lowestPlatformTile * Map.TILE_HEIGHT) - livingEntity.Height;
                            // Puts the feet on top of the floor row; for lowestPlatformTile = 40
                            // the mob's Y becomes 40 * TILE_HEIGHT - Height. If no floor was
                            // found, the random Y stays as it is.
                            livingEntity.Y = newPosY;
                        }
                    }

                    bool someoneClose = false;
                    foreach (PlayerEntity player in _map.Players)
                    {
                        // This is a rectangle overlap test between the mob and a SCREEN_WIDTH ×
                        // SCREEN_HEIGHT box centred on each player; any overlap marks the spot as
                        // visible.
                        if (livingEntity.X + livingEntity.Width > player.CurGlobalCenter.X - SpaceGame.SCREEN_WIDTH / 2 && livingEntity.X < player.CurGlobalCenter.X + SpaceGame.SCREEN_WIDTH / 2
                             && livingEntity.Y + livingEntity.Height > player.CurGlobalCenter.Y - SpaceGame.SCREEN_HEIGHT / 2 && livingEntity.Y < player.CurGlobalCenter.Y + SpaceGame.SCREEN_HEIGHT / 2)
                        {
                            someoneClose = true;
                            break;
                        }
                    }

                    if (!someoneClose) // we want to make sure that we aren't close to anyone
                    {
                        _attemptToSpawnMobThisUpdate = false;
                        _curTimeBetweenMobSpawns = _minTimeBetweenMobSpawns + MathUtils.random.NextDouble() * (_maxTimeBetweenMobSpawns - _minTimeBetweenMobSpawns);
                        _spawnMobTime = _curTimeBetweenMobSpawns;

                        // add the mob to the world
                        _map.AddMobToWorld(livingEntity, true);

                        madeItInWorld = true;
                        // Setting LastSeen to now keeps the new mob out of the despawn pass for
                        // the full threshold.
                        livingEntity.LastSeen = SpaceGame._curTime;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Marks the chunk inactive and hands it to NewSaveHandler; entity lists are left as they
        /// are.
        /// </summary>
        private void DeactivateChunk()
        {
            IsActive = false;

            // move the data for the active chunk to the non-active chunk
            NewSaveHandler.AddChunkToUpdateContents(this);
        }

        #region Adding stuff to chunk

        public void AddStaticLightSource(StaticLightSource staticLightSource)
        {
            _staticLightSources.Add(staticLightSource);
        }

        #endregion

        #region UpdateChunk

        /// <summary>
        /// Walks from the last index down, so removing the current mob during the pass does not
        /// shift the mobs still to be visited.
        /// </summary>
        private void UpdateMobs(GameTime gameTime)
        {
            int mobsCount = _mobs.Count();

            for (int i = mobsCount - 1; i >= 0; i--)
            {
                LivingEntity curMob = _mobs[i];

                // the model needs to have gravity on for the cooldown to start came back to life
                if (curMob.MovementState != 10006 || curMob.Dying || curMob.IsDead) // 10006: reviving
                {
                    // Gravity is skipped only for a mob that is reviving and neither dying nor
                    // dead; that same case gets 2D friction instead of normal friction after its
                    // update.
                    Physics.ApplyGravity(curMob);
                }

                curMob.Update(gameTime, _map);

                if (curMob.MovementState == 10006 && !curMob.Dying && !curMob.IsDead) // 10006: reviving
                {
                    Physics.Apply2DFriction(curMob);
                }
                else
                {
                    Physics.ApplyFriction(curMob);
                }

                if (curMob.IsDead)
                {
                    // CleanUp runs before the map removes the dead mob.
                    curMob.CleanUp();
                    _map.RemoveMob(curMob);
                }
            }
        }

        private void UpdateInventoryItems(GameTime gameTime)
        {
            // Gravity for items starts only after 50 calls in total, counted across all chunks
            // because the counter is static; with 5 active chunks that takes 10 frames.
            if (_physicsTicksRemaining > 0)
                _physicsTicksRemaining--;

            int itemsCount = _inventoryItems.Count();

            for (int i = itemsCount - 1; i >= 0; i--)
            {
                InventoryItem curItem = _inventoryItems[i];

                // An item flagged to ignore gravity skips it for this one update, and the flag is
                // cleared below so the skip does not carry over.
                if (!curItem._ignoreGravityThisUpdate && _physicsTicksRemaining <= 0)
                    Physics.ApplyGravity(curItem);

                curItem.Update(gameTime, _map);
                if (curItem.isOnGround())
                {
                    Physics.ApplyFriction(curItem);
                }

                curItem._ignoreGravityThisUpdate = false;

                // Dead items and items no longer in the world leave the live list; the server
                // reports the death, while a client only drops the item from its lookup.
                if (curItem.IsDead || !curItem.IsInWorld)
                {
                    _inventoryItems.Remove(curItem);

                    if(SpaceGame._server._serverRunning)
                        SpaceGame._server.ItemDied(curItem);
                    else
                        SpaceGame._client.RemoveInventoryItemFromDictionaryRecursively(curItem);
                }
            }
        }

        /// <summary>
        /// Only EscapePod entities get gravity, friction and Update here; other dynamic entities in
        /// the list are not advanced by this method.
        /// </summary>
        private void UpdateDynamicEntities(GameTime gameTime)
        {
            int dynamicEntityCount = DynamicEntities.Count();

            for (int i = dynamicEntityCount - 1; i >= 0; i--)
            {
                DynamicEntity curDynamicEntity = DynamicEntities[i];

                if (curDynamicEntity is EscapePod)
                {
                    Physics.ApplyGravity(curDynamicEntity);
                    if (curDynamicEntity.isOnGround())
                    {
                        Physics.ApplyFriction(curDynamicEntity);
                    }
                    curDynamicEntity.Update(gameTime, _map);
                }
            }
        }

        /// <summary>
        /// The list is walked with foreach, so the prefab updates must not add to or remove from
        /// StaticPrefabs during the loop; ServerUpdate runs in addition when the local server is
        /// running.
        /// </summary>
        private void UpdateStaticPrefabs(GameTime gameTime)
        {
            foreach (StaticPrefab staticPrefab in StaticPrefabs)
            {
                staticPrefab.Update(gameTime);
                if (SpaceGame._server._serverRunning)
                    staticPrefab.ServerUpdate(gameTime);
            }
        }

        private void UpdateBushes(GameTime gameTime)
        {
            foreach (Bush bush in _bushes)
            {
                bush.Update(gameTime);
            }
        }

        #endregion
        #region Functional Methods

        /// <summary>
        /// Adding is skipped if the mob is already present, so calling it twice leaves one entry.
        /// </summary>
        public void MoveMobToChunk(LivingEntity livingEntity)
        {
            // no need, mobs stay onto them
            if (!_mobs.Contains(livingEntity))
            {
                _mobs.Add(livingEntity);
            }

        }

        public void RemoveMobFromChunk(LivingEntity livingEntity)
        {
            // shouldn't be necessary
            if (_mobs.Contains(livingEntity))
            {
                _mobs.Remove(livingEntity);
            }
        }

        /// <summary>
        /// Local items are ignored; otherwise the item is queued and this chunk is marked for a
        /// server update.
        /// </summary>
        public void AddItem(InventoryItem item)
        {
            if (item.IsLocal)
                return;

            AddItemWithoutUpdating(item);
            SpaceGame._server.AddChunkToUpdate(this);
        }

        /// <summary>
        /// Order matters: the item is marked in world and told it was placed, detached from its old
        /// chunk (which marks that chunk for update), then queued here and given this chunk, the
        /// map and a fresh global centre. Moving an item within the same chunk removes it from the
        /// live list until the next merge.
        /// </summary>
        public void AddItemWithoutUpdating(InventoryItem item)
        {
            if (item.IsLocal)
                return;

            // make sure the sure is in the world
            item.IsInWorld = true;

            // run any additional things that need to go on when placing this item

            item.PlacedInWorld(_map);

            // remove it from it's current chunk
            if (item.CurChunk != null)
            {
                item.CurChunk.RemoveItem(item);
            }

            // set chunk and update 
            if (!_newItems.Contains(item))
            {
                _newItems.Add(item);
            }
            item.CurChunk = this;
            item._map = _map;
            item.GetGlobalCenter();


        }

        /// <summary>
        /// Closes any open container UI, removes the item from both the client and server lookups,
        /// detaches it from this chunk and closes its details panel.
        /// </summary>
        public void RemoveItemFromWorld(InventoryItem item)
        {
            if (item.IsLocal)
                return;

            if (item is ContainerItem)
            {
                ContainerItem theContainer = (ContainerItem)item;
                theContainer.GetContainerUI().Close(SpaceGame._hud);
            }

            SpaceGame._client.RemoveInventoryItemFromDictionaryRecursively(item);
            SpaceGame._server.RemoveInventoryItemFromDictionaryRecursively(item);

            item.IsInWorld = false;
            item.RemovedFromWorld(_map);
            RemoveItem(item);

            // close the details panel if it is currently selected
            SpaceGame._hud.CloseDetailsIfItemIdSelected(item.ItemID);

            // The item is also deleted from the save data, unlike RemoveItem, which only detaches
            // it from this chunk. Only the host saves the world; a joined player's map has no
            // database.
            if (SpaceGame._server._serverRunning)
            {
                NewSaveHandler.RemoveItem(item);
            }
        }

        /// <summary>
        /// Touches only the live list, so an item still waiting in _newItems is not affected.
        /// </summary>
        public void RemoveItem(InventoryItem item)
        {
            if (item.IsLocal)
                return;

            _inventoryItems.Remove(item);
            SpaceGame._server.AddChunkToUpdate(this);
        }
        
        /// <summary>
        /// Unlike items, dynamic entities go straight into the live list with no queue, and
        /// duplicates are skipped.
        /// </summary>
        public void AddDynamicEntity(DynamicEntity dynamicEntity)
        {
            AddDynamicEntityWithoutUpdating(dynamicEntity);
            SpaceGame._server.AddChunkToUpdate(this);
        }

        public void AddDynamicEntityWithoutUpdating(DynamicEntity dynamicEntity)
        {
            dynamicEntity.PlacedInWorld(_map);
            if (dynamicEntity.CurChunk != null)
            {
                dynamicEntity.CurChunk.RemoveDynamicEntity(dynamicEntity);
            }
            if (!_dynamicEntities.Contains(dynamicEntity))
                _dynamicEntities.Add(dynamicEntity);
            dynamicEntity.CurChunk = this;
            dynamicEntity._map = _map;
        }

        /// <summary>
        /// Tells the entity it left the world before detaching it and marking this chunk for
        /// update.
        /// </summary>
        public void RemoveDynamicEntityFromWorld(DynamicEntity dynamicEntity)
        {
            dynamicEntity.RemovedFromWorld(_map);
            RemoveDynamicEntity(dynamicEntity);
        }

        public void RemoveDynamicEntity(DynamicEntity dynamicEntity)
        {
            _dynamicEntities.Remove(dynamicEntity);
            SpaceGame._server.AddChunkToUpdate(this);
        }

        /// <summary>
        /// Static entities and ground scatter are added without duplicate checks and get this chunk
        /// and map assigned.
        /// </summary>
        public void AddStaticEntity(Entity entity)
        {
            _staticEntities.Add(entity);
            entity.CurChunk = this;
            entity._map = _map;
        }

        public void AddGroundScatter(BackgroundObject groundScatterObject)
        {
            _groundScatterObjects.Add(groundScatterObject);
            groundScatterObject.CurChunk = this;
            groundScatterObject._map = _map;
        }

        public void AddGrowingPlant(GrowingPlant growingPlant)
        {
            _growingPlants.Add(growingPlant);
        }

        /// <summary>
        /// Besides joining this chunk, the prefab is registered in the static ID lookup, and
        /// respawners are also reported to the map.
        /// </summary>
        public void AddStaticPrefab(StaticPrefab staticPrefab)
        {
            StaticPrefabs.Add(staticPrefab);
            staticPrefab.SetChunk(this);
            StaticPrefab._staticPrefabByIDDict.Add(staticPrefab.ID, staticPrefab);

            
            if (staticPrefab is SP_Respawner)
            {
                _map.AddedRespawnerToMap(staticPrefab);
            }
            
        }

        public void AddBush(Bush bush)
        {
            _bushes.Add(bush);
        }

        public void RemoveBush(Bush bush)
        {
            _bushes.Remove(bush);
        }

        /// <summary>
        /// This removes the prefab from this chunk's list only; the ID lookup entry and the map's
        /// respawner registration are not touched here.
        /// </summary>
        public void RemoveStaticPrefab(StaticPrefab staticPrefab)
        {
            _staticPrefabs.Remove(staticPrefab);
        }

        public void RemoveGroundScatter(BackgroundObject groundScatterObject)
        {
            _groundScatterObjects.Remove(groundScatterObject);
        }

        /// <summary>
        /// Linear search that returns the first scatter object on the given tile, or null if none
        /// is there.
        /// </summary>
        public BackgroundObject GetGroundScatterAtTile(int tileX, int tileY)
        {
            foreach (BackgroundObject curGrassObject in _groundScatterObjects)
            {
                if (curGrassObject.TileX == tileX && curGrassObject.TileY == tileY)
                {
                    return curGrassObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears all six Nearby lists and refills them from every chunk in NearbyChunks, including
        /// this one.
        /// </summary>
        public void CalculateEntitiesInSurroundingChunks()
        {
            NearbyItems.Clear();
            NearbyMobs.Clear();
            NearbyDynamicEntities.Clear();
            NearbyStaticPrefabs.Clear();
            NearbyBushes.Clear();
            NearbyStaticLightSources.Clear();

            foreach (Chunk chunk in NearbyChunks)
            {
                this.NearbyItems.AddRange(chunk.InventoryItems);
                // The whole accumulated list is reversed after each chunk; for chunks A, B, C the
                // result is reversed C, then reversed A, then B.
                this.NearbyItems.Reverse();
                this.NearbyMobs.AddRange(chunk.Mobs);
                this.NearbyDynamicEntities.AddRange(chunk.DynamicEntities);
                this.NearbyStaticPrefabs.AddRange(chunk.StaticPrefabs);
                this.NearbyBushes.AddRange(chunk.Bushes);
                this.NearbyStaticLightSources.AddRange(chunk.StaticLightSources);
            }
        }

        /// <summary>
        /// Returns up to a 3×3 block centred on this chunk, including this chunk itself; rows are
        /// clamped to the map, so the top or bottom row yields 6 chunks, while columns pass through
        /// MathUtils.LoopInt with the map width instead of being clamped.
        /// </summary>
        public List<Chunk> GetChunkAndSurroundingChunks()
        {
            List<Chunk> chunks = new List<Chunk>();
            int startX = (X - 1);
            int endX = X + 1;
            int startY = Y - 1;
            if (startY < 0)
            {
                startY = 0;
            }
            int endY = Y + 1;
            if (endY >= _map.NumChunksHeight)
            {
                endY = _map.NumChunksHeight - 1;
            }

            for (int i = startX; i <= endX; i++)
            {
                int x = MathUtils.LoopInt(_map.NumChunksWidth, i);
                for (int j = startY; j <= endY; j++)
                {
                    chunks.Add(_map.GetChunk(x, j));
                }
            }
            return chunks;
        }

        #endregion

        #region Chunk Encode

        /// <summary>
        /// Writes 128 × 128 Int32 values; Random.Next(0) returns 0, so the payload is 65536 zero
        /// bytes before Zip compression.
        /// </summary>
        public byte[] TestEncodeWaterCompressed()
        {
            byte[] compressedByteArray;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    // for x and y, write all the stuff to send
                    int tileStartX = X * Map.CHUNK_TILE_WIDTH * WATER_MULT;
                    int tileEndX = tileStartX + Map.CHUNK_TILE_WIDTH;
                    int tileStartY = Y * Map.CHUNK_TILE_HEIGHT * WATER_MULT;
                    int tileEndY = tileStartY + Map.CHUNK_TILE_HEIGHT;

                    for (byte x = 0; x <= (127); x++)
                    {
                        for (byte y = 0; y <= (127); y++)
                        {
                            
                            //blackness
                            writer.Write(MathUtils.random.Next(0));
                            
                        }
                    }
                    writer.Flush();

                }
                byte[] uncompressedByteArray = memoryStream.ToArray();
                compressedByteArray = Zip.Compress(uncompressedByteArray);
            }
            return compressedByteArray;
        }

        /// <summary>
        /// Each tile becomes an 18-byte record, written column by column (x outer, y inner):
        /// foreground ID (Int32), covering, overlay, flipped, rotation (8 bytes); modifiable
        /// background ID, flipped, rotation (6 bytes); permanent background ID (4 bytes). A 32×32
        /// chunk would be 18432 bytes before compression.
        /// </summary>
        public byte[] EncodeCompressed()
        {
            byte[] compressedByteArray;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    // for x and y, write all the stuff to send
                    int tileStartX = X * Map.CHUNK_TILE_WIDTH;
                    int tileStartY = Y * Map.CHUNK_TILE_HEIGHT;

                    for (int x = tileStartX; x < tileStartX + Map.CHUNK_TILE_WIDTH; x++)
                    {
                        for (int y = tileStartY; y < tileStartY + Map.CHUNK_TILE_HEIGHT; y++)
                        {
                            // Write out the ForegroundTile
                            Tile foregroundTile = _map.GetTileUnsafe(x, y);
                            if (foregroundTile != null)
                            {
                                writer.Write(foregroundTile.TileID);
                                writer.Write(foregroundTile.CoveringType.GetValue());
                                writer.Write(foregroundTile.OverlayType.GetValue());
                                writer.Write(foregroundTile._flipped);
                                writer.Write(foregroundTile._rotByte);
                            }
                            else
                            {
                                // An empty slot is written with the same field sizes as a real
                                // tile, ID 0 as Int32, so every record keeps its fixed length and
                                // the decoder stays aligned.
                                writer.Write(0);
                                writer.Write((byte)0);
                                writer.Write((byte)0);
                                writer.Write(false);
                                writer.Write((byte)0);
                            }

                            // Write out the ModifiableBackgroundTile
                            Tile modBackgroundTile = _map.GetModifiableBackgroundTileUnsafe(x, y);
                            if (modBackgroundTile != null)
                            {
                                writer.Write(modBackgroundTile.TileID);
                                writer.Write(modBackgroundTile._flipped);
                                writer.Write(modBackgroundTile._rotByte);
                            }
                            else
                            {
                                writer.Write(0);
                                writer.Write(false);
                                writer.Write((byte)0);
                            }

                            // Write out the NonModifiableBackgroundTile
                            Tile nonModBackgroundTile = _map.GetPermanentBackgroundTile(x, y);
                            if (nonModBackgroundTile != null)
                            {
                                writer.Write(nonModBackgroundTile.TileID);
                            }
                            else
                            {
                                writer.Write(0);
                            }
                        }
                    }
                    writer.Flush();

                }
                byte[] uncompressedByteArray = memoryStream.ToArray();
                compressedByteArray = Zip.Compress(uncompressedByteArray);
            }
            return compressedByteArray;
        }

        /// <summary>
        /// Must read fields in exactly the order and sizes EncodeCompressed writes them, with the
        /// same x-outer, y-inner loop; any change to one method needs the same change in the other.
        /// </summary>
        public void DecodeCompressed(byte[] compressedByteArray)
        {
            byte[] uncompressedByteArray = Zip.Decompress(compressedByteArray);
            using (MemoryStream memoryStream = new MemoryStream(uncompressedByteArray))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    // for x and y, write all the stuff to send
                    int tileStartX = X * Map.CHUNK_TILE_WIDTH;
                    int tileStartY = Y * Map.CHUNK_TILE_HEIGHT;

                    for (int x = tileStartX; x < tileStartX + Map.CHUNK_TILE_WIDTH; x++)
                    {
                        for (int y = tileStartY; y < tileStartY + Map.CHUNK_TILE_HEIGHT; y++)
                        {
                            // read in the ForegroundTile
                            int tileID = reader.ReadInt32();
                            byte coveringTypeByte = reader.ReadByte();
                            byte overlayTypeByte = reader.ReadByte();
                            bool flip = reader.ReadBoolean();
                            byte rot = reader.ReadByte();

                            // read in the ModifiableBackgroundTile
                            int modBackgroundTileId = reader.ReadInt32();
                            bool backgroundFlip = reader.ReadBoolean();
                            byte backgroundRot = reader.ReadByte();

                            // read in the NonModifiableBackgroundTile
                            int nonModBackgroundTileId = reader.ReadInt32();

                            // A slot is set to null whenever Config.GetTileConfigData returns null
                            // for its ID, which is how empty slots written as 0 are restored if
                            // that ID has no config.
                            TileData foregroundTileData = Config.GetTileConfigData(tileID);
                            if (foregroundTileData != null)
                            {
                                Tile foregroundTile;
                                // ID 999 uses the shared Map._dummyTile instead of a new Tile, so
                                // its covering, overlay, flip and rotation are overwritten on that
                                // shared instance by this record.
                                if(tileID==999)
                                {
                                    // use dummy tile
                                    foregroundTile = Map._dummyTile;
                                }
                                else
                                {
                                    foregroundTile = new Tile(foregroundTileData);
                                }
                                foregroundTile.CoveringType = CoveringType.GetMaterialTypeByID(coveringTypeByte);
                                foregroundTile.OverlayType = OverlayType.GetMaterialTypeByID(overlayTypeByte);
                                // HandleOverlay runs after the overlay type is set and before flip
                                // and rotation are assigned.
                                foregroundTile.HandleOverlay();
                                foregroundTile._flipped = flip;
                                foregroundTile._rotByte = rot;
                                _map.SetTileUnsafe(x, y, foregroundTile);
                            }
                            else
                            {
                                _map.SetTileUnsafe(x, y, null);
                            }

                            TileData backgroundTileData = Config.GetTileConfigData(modBackgroundTileId);
                            if (backgroundTileData != null)
                            {
                                Tile modBackgroundTile = new Tile(backgroundTileData);
                                modBackgroundTile._flipped = backgroundFlip;
                                modBackgroundTile._rotByte = backgroundRot;
                                _map.SetModifiableBackgroundTileUnsafe(x, y, modBackgroundTile);
                            }
                            else
                            {
                                _map.SetModifiableBackgroundTileUnsafe(x, y, null);
                            }

                            TileData nonModBackgroundTileData = Config.GetTileConfigData(nonModBackgroundTileId);
                            if (nonModBackgroundTileData != null)
                            {
                                Tile nonModBackgroundTile = new Tile(nonModBackgroundTileData);
                                _map.SetPermanentBackgroundTileUnsafe(x, y, nonModBackgroundTile);
                            }
                            else
                            {
                                _map.SetPermanentBackgroundTileUnsafe(x, y, null);
                            }
                        }
                        // after each column, recalculate the highest block for the column
                        _map.CalculateHighestBlock(x);
                        _map.CalculateHighestPermanentBlock(x);
                    }
                }
            }
        }

        public NetOutgoingMessage NetworkEncode(NetOutgoingMessage outmsg)
        {
            // NetworkDecode reads every remaining byte of the message, so this chunk data must be
            // the last thing written to it.
            outmsg.Write(EncodeCompressed());
            return outmsg;
        }

        /// <summary>
        /// Whatever remains after the current read position is treated as one compressed chunk
        /// payload.
        /// </summary>
        public void NetworkDecode(NetIncomingMessage inmsg)
        {
            // read in the remainder of the data
            int remainingBytes = inmsg.LengthBytes - inmsg.PositionInBytes;
            byte[] remainder = inmsg.ReadBytes(remainingBytes);
            DecodeCompressed(remainder);
        }

        /// <summary>
        /// Writes ItemID, X and Y for each live item, with no count or header, then compresses the
        /// result; items still waiting in _newItems are not included.
        /// </summary>
        public byte[] NetworkEncodeItemsSpatialState()
        {
            byte[] compressedByteArray;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    foreach (InventoryItem curItem in _inventoryItems)
                    {
                        writer.Write(curItem.ItemID);
                        writer.Write(curItem.X);
                        writer.Write(curItem.Y);
                    }

                    writer.Flush();
                }
                byte[] uncompressedByteArray = memoryStream.ToArray();
                compressedByteArray = Zip.Compress(uncompressedByteArray);
            }
            return compressedByteArray;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Each static entity is cast to BackgroundObject, and the results are joined with '#', so
        /// an empty list gives "" and a serialized object must not contain '#'.
        /// </summary>
        public string SerializeBackgroundObjects()
        {
            StringBuilder sb = new StringBuilder();
            int noStaticEntities = StaticEntities.Count();
            int i = 0;
            foreach (Entity staticEntity in StaticEntities)
            {
                BackgroundObject backgroundObject = ((BackgroundObject)staticEntity);
                sb.Append(backgroundObject.Serialize());
                if (i < noStaticEntities - 1)
                {
                    sb.Append("#");
                }
                i++;
            }
            return sb.ToString();
        }

        public string SerializeGroundScatter()
        {
            StringBuilder sb = new StringBuilder();
            int noGroundScatter = GroundScatter.Count();
            int i = 0;
            foreach (BackgroundObject backgroundObject in GroundScatter)
            {
                sb.Append(backgroundObject.Serialize());
                if (i < noGroundScatter - 1)
                {
                    sb.Append("#");
                }
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits on '#' and skips empty pieces, so "" adds nothing; each parsed object goes
        /// through AddStaticEntity to get this chunk and map.
        /// </summary>
        public void DeSerializeBackgroundObjects(Map map, string data)
        {
            string[] splitOnBackgroundObjects = data.Split('#');
            foreach (string backgroundObjectString in splitOnBackgroundObjects)
            {
                if (backgroundObjectString != "")
                {
                    BackgroundObject backgroundObject = BackgroundObject.DeSerialize(map, backgroundObjectString);
                    AddStaticEntity(backgroundObject);
                }
            }
        }

        public void DeSerializeGroundScatter(Map map, string data)
        {
            string[] splitOnGroundScatterObjects = data.Split('#');
            foreach (string staticEntityString in splitOnGroundScatterObjects)
            {
                if (staticEntityString != "")
                {
                    BackgroundObject backgroundObject = BackgroundObject.DeSerialize(map, staticEntityString);
                    AddGroundScatter(backgroundObject);
                }
            }
        }

        /// <summary>
        /// Concatenates each plant's own binary form with no count or separators; an empty list
        /// yields an empty array.
        /// </summary>
        public byte[] SerializeGrowingPlants()
        {
            byte[] data = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    foreach (GrowingPlant growingPlant in GrowingPlants)
                    {
                        growingPlant.Serialize(writer);
                    }

                    writer.Flush();
                    data = memoryStream.ToArray();
                }
            }
            return data;
        }

        /// <summary>
        /// Every record is read back as a Tree, using the byte count DeSerialize returns to know
        /// when the stream ends; on any exception, the trees already added stay in the list and the
        /// rest are dropped after a log line.
        /// </summary>
        public void DeSerializeGrowingPlants(byte[] byteArray)
        {
            using (MemoryStream ms = new MemoryStream(byteArray))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    try
                    {
                        int curPos = 0;
                        int byteArrayLen = (int)br.BaseStream.Length;
                        while (curPos < byteArrayLen)
                        {
                            Tree tree = new Tree();
                            int numBytesRead = tree.DeSerialize(br);
                            curPos += numBytesRead;
                            tree._map = _map;
                            GrowingPlants.Add(tree);
                        }
                    }
                    catch (Exception)
                    {
                        Logger.WriteLine("#Error - tree deserialization failed");
                    }
                }
            }
        }

        /// <summary>
        /// Loads only items not inside a container (ContainerId -1); container contents are loaded
        /// through NewSaveHandler.RetrieveContainerContents.
        /// </summary>
        public void DeSerializeInventoryItemsDB(SQLiteConnection cn)
        {
            SQLiteCommand cmd = cn.CreateCommand();

            // retrieve all items that are not in a container
            cmd.CommandText = "SELECT * FROM inventoryItems WHERE ChunkId=@chunkId AND ContainerId=-1;";
            cmd.Parameters.AddWithValue("@chunkId", ChunkId);

            SQLiteDataReader rdr = cmd.ExecuteReader();

            while (rdr.Read())
            {
                InventoryItem curItem = InventoryItemHandler.DeSerializeInventoryItemDB(rdr);
                if (curItem == null)
                {
                    Console.WriteLine("##NULL INVENTORY ITEM RETRIEVED##");
                    continue;
                }

                // Each item is registered in both the server and client lookups before being
                // queued, so it appears in InventoryItems only after the next merge in Update.
                SpaceGame._server.AddInventoryItemToDictionary(curItem);
                SpaceGame._client.AddInventoryItemToDictionary(curItem);

                if (curItem != null)
                {
                    AddItemWithoutUpdating(curItem);

                    if (curItem is ContainerItem)
                    {
                        ContainerItem containerItem = (ContainerItem)curItem;
                        NewSaveHandler.RetrieveContainerContents(cn, containerItem); // recursive call
                    }
                }
            }
            rdr.Close();
            cmd.Dispose();
        }

        /// <summary>
        /// Rows that deserialize to null are skipped; the rest go through AddStaticPrefab, which
        /// also registers their IDs and respawners.
        /// </summary>
        public void DeSerializePrefabsDB(SQLiteConnection cn, Map map)
        {
            SQLiteCommand cmd = cn.CreateCommand();

            // retrieve all static prefabs of this chunk
            cmd.CommandText = "SELECT * FROM staticPrefabs WHERE ChunkId=@chunkId;";
            cmd.Parameters.AddWithValue("@chunkId", ChunkId);

            SQLiteDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                StaticPrefab curPrefab = StaticPrefab.DeSerializeDB(rdr, map);
                if (curPrefab != null)
                {
                    AddStaticPrefab(curPrefab);
                }
            }
            rdr.Close();
            cmd.Dispose();
        }

        /// <summary>
        /// The entities are returned without being added to this chunk or map, so the caller has to
        /// place them.
        /// </summary>
        public List<LivingEntity> DeSerializeLivingEntitiesDB(SQLiteConnection cn)
        {
            SQLiteCommand cmd = cn.CreateCommand();

            // retrieve all living entities of this chunk
            cmd.CommandText = "SELECT * FROM livingEntities WHERE ChunkId=@chunkId;";
            cmd.Parameters.AddWithValue("@chunkId", ChunkId);

            SQLiteDataReader rdr = cmd.ExecuteReader();

            List<LivingEntity> livingEntities = new List<LivingEntity>();
            while (rdr.Read())
            {
                LivingEntity curEntity = LivingEntity.DeSerializeDB(rdr);

                livingEntities.Add(curEntity);
            }
            rdr.Close();
            cmd.Dispose();
            return livingEntities;
        }

        /// <summary>
        /// Bushes go straight into the list with this chunk set as their CurChunk, with no
        /// duplicate check.
        /// </summary>
        public void DeSerializeBushesDB(Map map, SQLiteConnection cn)
        {
            SQLiteCommand cmd = cn.CreateCommand();

            // retrieve all bushes of this chunk
            cmd.CommandText = "SELECT * FROM bushes WHERE ChunkId=@chunkId;";
            cmd.Parameters.AddWithValue("@chunkId", ChunkId);

            SQLiteDataReader rdr = cmd.ExecuteReader();

            while (rdr.Read())
            {
                Bush curBush = Bush.DeSerializeDB(map,cn,rdr);

                _bushes.Add(curBush);
                curBush.CurChunk = this;
            }
            rdr.Close();
            cmd.Dispose();
        }

        #endregion

        #region Member Getters and Setters

        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public int ChunkId
        {
            get { return _chunkId; }
            set { _chunkId = value; }
        }

        public int MapId
        {
            get { return _mapId; }
            set { _mapId = value; }
        }

        public bool IsActive
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// Update counts this down; assigning it a positive value postpones deactivation by that
        /// many milliseconds.
        /// </summary>
        public int DeactivateDelay
        {
            get { return _deactivateDelay; }
            set { _deactivateDelay = value; }
        }

        public List<Entity> StaticEntities
        {
            get { return _staticEntities; }
            set { _staticEntities = value; }
        }

        public List<TreeLineFlora> TreeLineFloras
        {
            get { return _treeLineFloras; }
            set { _treeLineFloras = value; }
        }

        public List<BackgroundObject> GroundScatter
        {
            get { return _groundScatterObjects; }
            set { _groundScatterObjects = value; }
        }

        public List<GrowingPlant> GrowingPlants
        {
            get { return _growingPlants; }
            set { _growingPlants = value; }
        }

        /// <summary>
        /// The list setters swap the whole list; Nearby lists built earlier still hold the old
        /// contents until the next rebuild.
        /// </summary>
        public List<LivingEntity> Mobs
        {
            get { return _mobs; }
            set { _mobs = value; }
        }

        public List<InventoryItem> InventoryItems
        {
            get { return _inventoryItems; }
            set { _inventoryItems = value; }
        }

        public List<DynamicEntity> DynamicEntities
        {
            get { return _dynamicEntities; }
            set { _dynamicEntities = value; }
        }

        public List<StaticPrefab> StaticPrefabs
        {
            get { return _staticPrefabs; }
            set { _staticPrefabs = value; }
        }

        public List<Bush> Bushes
        {
            get { return _bushes; }
            set { _bushes = value; }
        }

        public List<StaticLightSource> StaticLightSources
        {
            get { return _staticLightSources; }
            set { _staticLightSources = value; }
        }

        public List<InventoryItem> NearbyItems
        {
            get { return _nearbyItems; }
            set { _nearbyItems = value; }
        }

        public bool HasUpdatedLightingAvailable
        {
            get { return _hasUpdatedLightingAvailable; }
            set { _hasUpdatedLightingAvailable = value; }
        }

        public List<LivingEntity> NearbyMobs
        {
            get { return _nearbyMobs; }
            set { _nearbyMobs = value; }
        }

        public List<DynamicEntity> NearbyDynamicEntities
        {
            get { return _nearbyDynamicEntities; }
            set { _nearbyDynamicEntities = value; }
        }

        /// <summary>
        /// Holds this chunk as well as its neighbours, as built by GetChunkAndSurroundingChunks.
        /// </summary>
        public List<Chunk> NearbyChunks
        {
            get { return _nearbyChunks; }
            set { _nearbyChunks = value; }
        }

        public List<StaticPrefab> NearbyStaticPrefabs
        {
            get { return _nearbyStaticPrefabs; }
            set { _nearbyStaticPrefabs = value; }
        }

        public List<Bush> NearbyBushes
        {
            get { return _nearbyBushes; }
            set { _nearbyBushes = value; }
        }

        public List<StaticLightSource> NearbyStaticLightSources
        {
            get { return _nearbyStaticLightSources; }
            set { _nearbyStaticLightSources = value; }
        }

        #endregion
    }
}
