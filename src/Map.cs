/*
 * Holds the state of a tile world that wraps horizontally and builds it. The world has foreground,
 * modifiable-background and permanent-background tile layers, per-column surface heights, lighting
 * grids, a grid of chunks, day-phase timing and entity registries. The constructor loads textures
 * and creates a placeholder chunk. Prepare then sizes every array from the chunk counts. Generate
 * fills the tiles for the chosen map type, computes surface heights, builds the chunk grid and
 * randomizes sky settings. GeneratePostInsert and Initialize follow to spawn biome flora, reset
 * lighting and attach the fluid and parallax systems. Lookups by world point or tile wrap the X
 * axis but not the Y axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lidgren.Network;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Background;
using SpaceGame.Background.ParallaxMaps;
using SpaceGame.Entities;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.Utils;
using SpaceGame.Generators.Terrain;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items.HeldItems;
using SpaceGame.Entities.Items.HeldItems.SweetItems;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Particles;
using SpaceGame.Dialogue;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using log4net;
using SpaceGame.States;
using System.Collections.Concurrent;
using SpaceGame.UI;
using SpaceGame.Effects;

namespace SpaceGame
{
    partial class Map
    {
        #region Private Vars
        public Vector2 _screenGameFieldPosition = new Vector2(0, 0);
        public Vector2 _floatScreenGameFieldPosition = new Vector2(0, 0);

        /// <summary>
        /// Tile layers are indexed [row, column], that is [y, x], and are sized in Prepare. A null
        /// entry is treated as no tile: SetTileSafe clears with null and Explosion skips nulls.
        /// </summary>
        private Tile[,] _foregroundTiles;
        /// <summary>
        /// The permanent layer below is replaced wholesale by the terrain generator's output on New
        /// Earth maps, so the array Prepare allocates there is discarded.
        /// </summary>
        public Tile[,] _modifiableBackgroundTiles;
        public Tile[,] _permanentBackgroundTiles;

        #region Lighting Data
        private int _startingLightLevel = 255;
        /// <summary>
        /// The byte grids are allocated only when colored lighting is off, and the Color grids
        /// below only when it is on, so one pair always stays null. Both use _lightingSubdivisions
        /// cells per tile on each axis; 100 rows at 4 subdivisions gives 400 lighting rows.
        /// </summary>
        private byte[,] _lightingData;
        public byte[,] _staticLightingData;

        // Color Lighting Data
        private Color[,] _colorLightingData;
        private Color[,] _colorLightingDataStatic;
        #endregion Lighting Data

        private string _name;
        private string _universeName;
        /// <summary>
        /// Indexed [chunkRow, chunkColumn]. The grid is built by CalculateChunks and must exist
        /// before background objects are distributed or chunks are looked up.
        /// </summary>
        public Chunk[,] _chunks;
        /// <summary>
        /// Pixel-space bounds set in Prepare. Its width is the wrap length GetChunkAtPoint uses for
        /// X.
        /// </summary>
        private Rectangle _worldBounds;
        public Biome _biome;

        // Clouds
        private float _cloudDensity = 1f;

        // Seeds
        private int _seed;

        // Networking
        private int _mapId;

        /// <summary>
        /// Recorded by the seedless Generate overload; the seeded overload only reads its
        /// parameter.
        /// </summary>
        private MapGenType _worldGenType;

        /// <summary>
        /// Static and recomputed by each Prepare call, so every Map shares the values from the
        /// latest one. A 512-pixel chunk of 32-pixel tiles would give 16.
        /// </summary>
        public static int CHUNK_TILE_WIDTH;
        public static int CHUNK_TILE_HEIGHT;

        public int _groundLevelTileY = 207;

        private int _numChunksWidth;
        private int _numChunksHeight;
        private float _cloudSpeedPerSecond = 20f;
        private ParallaxMap _parallaxMap;

        // Planet Rotation
        private float _worldRotationDegreesPerSecond = 0.001f;

        // Ore distibution and blowouts.
        private int[] _highestBlockData;
        /// <summary>
        /// One entry per tile column. These are filled by CalculateHighestBlocks and
        /// CalculateHighestPermanentBlocks after tiles exist; GenerateAntTunnels reads the
        /// foreground entries as tunnel start rows.
        /// </summary>
        private int[] _highestPermanentBlockData;

        // System Time
        public int _timeMS;
        /// <summary>
        /// Phase lengths in the same units as TimeMS. Generate starts the clock at 4000 / 2 + 1200
        /// = 3200.
        /// </summary>
        private int _dayDuration = 4000;
        private int _dawnDuration = 1200;
        private int _nightDuration = 4000;
        private int _duskDuration = 1200;

        private List<PlayerEntity> _players = new List<PlayerEntity>();

        // Visual FX
        private List<AnimatedDecal> _animatedDecals = new List<AnimatedDecal>();
        private List<StaticLightSource> _staticLightSources = new List<StaticLightSource>();

        /// <summary>
        /// Keyed by entity ID. The _highest*ID counters below all start at 1.
        /// </summary>
        public Dictionary<int, LivingEntity> _livingEntityDictionary = new Dictionary<int, LivingEntity>();
        public Dictionary<int, PlayerEntity> _playerEntityDictionary = new Dictionary<int, PlayerEntity>();

        private List<ManualParticle> _manualParticles = new List<ManualParticle>();

        public List<Chunk> _activeChunks = new List<Chunk>();

        #region Constants

        int WORLD_GEN_WIDTH;
        int WORLD_GEN_HEIGHT;

        #endregion Constants

        #region Temp Variables

        public Vector2 _spawnPoint = new Vector2(0,0);

        #endregion Temp Variables

        #region Global Variables

        private float _worldRotationDeg;

        private float _lightPercent = 0f;

        private List<GameEffect> _effects = new List<GameEffect>();
        private List<DialogueBox> _dialogBoxes = new List<DialogueBox>();

        private float _gravity;

        private bool _updatingTime = true;
        private bool _spawningEnabled = true;

        private int _highestItemID = 1;
        private int _highestLivingEntityID = 1;
        private int _highestDynamicEntityID = 1;
        private int _highestStaticPrefabID = 1;
        private int _highestBushID = 1;
        private int _highestBushTrunkID = 1;
        private int _highestBushLeafClusterID = 1;

        /// <summary>
        /// Reused scratch points, so hot paths can avoid allocating a new IntPoint per call.
        /// </summary>
        private IntPoint tempIntPoint = new IntPoint(0, 0);
        private IntPoint walkableCheckPoint = new IntPoint(0, 0);

        private float _nextBugTime;
        private Color _yellowBugColor = new Color(1f, 0.9f, 0.6f);
        private Color _blueBugColor = new Color(0.6f, 0.9f, 1f);

        // Fire
        private Dictionary<string, BurningTile> _burningTiles = new Dictionary<string, BurningTile>();
        /// <summary>
        /// Burning tiles are keyed by string, while burning tree segments are keyed by int ID.
        /// </summary>
        private Dictionary<int, BurningTreeSegment> _burningTreeSegments = new Dictionary<int, BurningTreeSegment>();
        private Dictionary<string, BurningTile> _burningBackgroundTiles = new Dictionary<string, BurningTile>();

        // Lighting
        private int testLightRange = 50;
        private int _lightingStepAmount = 20;
        private float _minLightPercent;
        private Color _blackTransparent = new Color(0, 0, 0, 0);

        /// <summary>
        /// Light sources waiting for their static lighting contribution to be recomputed.
        /// </summary>
        private List<StaticLightSource> _queuedLightSourcesToUpdate = new List<StaticLightSource>();

        #endregion Global Variables

        #region Texture Data

        private Texture2D _tileSheet;
        private Texture2D _circularGradient;
        /// <summary>
        /// Static, so every Map construction reloads these shared textures.
        /// </summary>
        private static Texture2D _blackSquare;
        private static Texture2D _whiteSquare;
        private Texture2D _compiledTileSheet;

        #endregion Texture Data

        #region Test Objects

        /// <summary>
        /// Static placeholder chunk with ChunkId -1. It is replaced each time a Map is constructed.
        /// </summary>
        public static Chunk _dummyChunk;
        /// <summary>
        /// Center of a tile in pixels. Integer division rounds down for odd tile sizes.
        /// </summary>
        private Vector2 _tileOrigin = new Vector2(TILE_WIDTH / 2, TILE_HEIGHT / 2);

        Dictionary<int, StaticPrefab> _respawnersByIDDict = new Dictionary<int, StaticPrefab>();

        #endregion

        #region Block Breaking

        /// <summary>
        /// Source rectangles for the four tile damage overlays, read from the compiled tile texture
        /// map in LoadContent.
        /// </summary>
        Rectangle _damageOverlay1;
        Rectangle _damageOverlay2;
        Rectangle _damageOverlay3;
        Rectangle _damageOverlay4;

        #endregion Block Breaking

        private TestFluidSys _fluidSimulation;

        private TileChangeHandler bf;
        #endregion Private Vars

        #region Initializations

        /// <summary>
        /// Only textures, the placeholder chunk and gravity are set up here. Tile, lighting and
        /// chunk data stay unallocated until Prepare and Generate run.
        /// </summary>
        public Map()
        {
            LoadContent();

            _dummyChunk = new Chunk(this, 0, 0);
            _dummyChunk.ChunkId = -1;
            _gravity = (float)0.45;
        }

        // You must call prepare to allocate the necessary generation data before you can work with world Generators.
        private void LoadContent()
        {
            // Textures are fetched by content path. The overlay rectangles resolve named regions
            // inside the map that _tileTextureMapPath points to.
            _compiledTileSheet = ContentHandler.GetTexture("SpriteSheets/tileSpriteSheet");
            _circularGradient = ContentHandler.GetTexture("circularGradient");
            _tileSheet = ContentHandler.GetTexture("tilesheet");
            _blackSquare = ContentHandler.GetTexture("Sprites/blackSquare");
            _whiteSquare = ContentHandler.GetTexture("Sprites/whiteSquare");

            _damageOverlay1 = ContentHandler.GetCompiledRectangle(_tileTextureMapPath, "tileDamage1");
            _damageOverlay2 = ContentHandler.GetCompiledRectangle(_tileTextureMapPath, "tileDamage2");
            _damageOverlay3 = ContentHandler.GetCompiledRectangle(_tileTextureMapPath, "tileDamage3");
            _damageOverlay4 = ContentHandler.GetCompiledRectangle(_tileTextureMapPath, "tileDamage4");
        }

        /// <summary>
        /// Must run before Generate, because generation, highest-block scans and chunk building all
        /// index the arrays allocated here. For example, 4 chunks across with 16 tiles per chunk
        /// gives 64 tile columns and a world 64 * TILE_WIDTH pixels wide.
        /// </summary>
        public void Prepare(int numChunksWidth, int numChunksHeight)
        {
            NumChunksWidth = numChunksWidth;
            NumChunksHeight = numChunksHeight;

            // Until the first Prepare call these statics are 0, so any code reading them earlier
            // sees zero-sized chunks.
            CHUNK_TILE_WIDTH = CHUNK_WIDTH / TILE_WIDTH;
            CHUNK_TILE_HEIGHT = CHUNK_HEIGHT / TILE_HEIGHT;

            // Some working constants for procedural generation.
            WORLD_GEN_WIDTH = NumChunksWidth * CHUNK_TILE_WIDTH;
            WORLD_GEN_HEIGHT = NumChunksHeight * CHUNK_TILE_HEIGHT;

            // Allocate the actual tiles
            this._foregroundTiles = new Tile[WORLD_GEN_HEIGHT, WORLD_GEN_WIDTH];
            this._modifiableBackgroundTiles = new Tile[WORLD_GEN_HEIGHT, WORLD_GEN_WIDTH];
            this._permanentBackgroundTiles = new Tile[WORLD_GEN_HEIGHT, WORLD_GEN_WIDTH];

            // Create the data arrays we will use to determine top-most block and ore vein data.
            this._highestBlockData = new int[GetNumCols()];

            this._highestPermanentBlockData = new int[GetNumCols()];

            // Set the world bounds
            this._worldBounds = new Rectangle(0, 0, WORLD_GEN_WIDTH * TILE_WIDTH, WORLD_GEN_HEIGHT * TILE_HEIGHT);

            // Set the lighting data
            if (_coloredLighting)
            {
                _colorLightingData = new Color[GetNumRows() * _lightingSubdivisions, GetNumCols() * _lightingSubdivisions];
                _colorLightingDataStatic = new Color[GetNumRows() * _lightingSubdivisions, GetNumCols() * _lightingSubdivisions];
            }
            else
            {
                _lightingData = new byte[GetNumRows() * _lightingSubdivisions, GetNumCols() * _lightingSubdivisions];
                _staticLightingData = new byte[GetNumRows() * _lightingSubdivisions, GetNumCols() * _lightingSubdivisions];
            }

            // Set the current biome
            _biome = new Biome("default");
        }
        #endregion Initializations

        #region Generation

        /// <summary>
        /// Utility function for generating a map in a way that the loading screen can handle.
        /// </summary>
        /// <param name="mapType"></param>
        public void Generate(MapGenType mapType)
        {
            // The seed is drawn from the shared random source and stored in Seed before
            // delegating, so the map can be regenerated from that value.
            this._worldGenType = mapType;

            this.Seed = MathUtils.random.Next();

            Generate(mapType, this.Seed);
        }

        /// <summary>
        /// Generates a map in three main parts: 
        /// 1. Creation of the Plane of Data (mapData)
        /// 2. Conversion of Data Plane to Tile Objects
        /// 3. Grouping these tile objects into Chunks for caching purposes.
        /// 
        /// This does not handle Loading and Initting the tiles, which must be done to have them draw correctly.
        /// </summary>
        public void Generate(MapGenType worldGenType, int seed)
        {
            // Steps run in dependency order: tiles are processed before highest blocks are
            // scanned, background tiles before permanent heights, and chunks are built before
            // biome decoration and before background objects are handed to chunks. A map type with
            // no case skips straight to the shared settings at the end.
            TerrainGenerator terrainGenerator = null;

            int numCols = GetNumCols();
            int numRows = GetNumRows();

            int[,] mapData;
            int[] heightMap;

            byte[,] oreMapData;
            bool[,] caveMask;

            int x;
            int y;

            // 1. Generate the map data.
            switch (worldGenType)
            {
                case MapGenType.NEW_EARTH:
                    terrainGenerator = new TG_NewEarth(seed, GetNumCols(), GetNumRows());

                    mapData = GenerateLoopingTerrain(seed, GetNumCols(), GetNumRows(), terrainGenerator);

                    caveMask = terrainGenerator.GenerateMapSurfaceMask();

                    // Every cell whose surface-mask entry is false is zeroed, so terrain survives
                    // only where the mask is true.
                    for (y = 0; y < numRows; y++)
                    {
                        for (x = 0; x < numCols; x++)
                        {
                            if (!caveMask[y, x])
                            {
                                mapData[y, x] = 0;
                            }
                        }
                    }

                    heightMap = terrainGenerator.GenerateHeightMap(seed);

                    oreMapData = terrainGenerator.GenerateOre(mapData);

                    // Map data - 2D Array of ints indicating tiles.
                    ProcessTiles(mapData, oreMapData);

                    // Calculate top-most blocks
                    CalculateHighestBlocks();


                    // Background data
                    _permanentBackgroundTiles = terrainGenerator.GenerateBackground(caveMask);

                    // Calulate top-most blocks
                    CalculateHighestPermanentBlocks();

                    // Chunk map
                    CalculateChunks();

                    // Generate background
                    MapLoadingState.AddLoadingTextLine("Growing Plants", "growingplants", false);

                    _biome.GenerateBackgroundFoliage(this);
                    _biome.GenerateBackgroundGrass(this);
                    _biome.GenerateInitialGroundScatter(this);
                    _biome.GenerateInitialTrees(this, 0.05f);

                    MapLoadingState.FinishTextLine("growingplants");

                    break;
                case MapGenType.STARTING_ASTEROID:
                    terrainGenerator = new TG_StartingAsteroid(seed, GetNumCols(), GetNumRows());

                    mapData = GenerateLoopingTerrain(seed, GetNumCols(), GetNumRows(), terrainGenerator);

                    heightMap = terrainGenerator.GenerateHeightMap(seed);

                    // The asteroid pass shapes mapData in place from the height map before ore is
                    // placed, so ore follows the final terrain.
                    terrainGenerator.ProcessHeight(mapData, heightMap);

                    oreMapData = terrainGenerator.GenerateOre(mapData);

                    // Map data - 2D Array of ints indicating tiles.
                    ProcessTiles(mapData, oreMapData);

                    // Calculate top-most blocks
                    CalculateHighestBlocks();

                    GenerateBackgroundData(heightMap);

                    // Calulate top-most blocks
                    CalculateHighestPermanentBlocks();

                    // Chunk map
                    CalculateChunks();

                    // Generate background
                    _biome.GenerateBackgroundFoliage(this);
                    _biome.GenerateInitialGroundScatter(this);

                    break;
                case MapGenType.HEPHAESTUS:
                    
                    // Hephaestus skips background generation and biome decoration. Its permanent
                    // heights are scanned from whatever permanent layer Prepare allocated.
                    terrainGenerator = new TG_Hephaestus(seed, GetNumCols(), GetNumRows());
                    mapData = GenerateLoopingTerrain(seed, GetNumCols(), GetNumRows(), terrainGenerator);
                    oreMapData = terrainGenerator.GenerateOre(mapData);

                    ProcessTiles(mapData, oreMapData);

                    CalculateHighestBlocks();

                    CalculateHighestPermanentBlocks();

                    CalculateChunks();

                    break;
            }

            // Shared Procedural Generation Code
            TimeMS = (_nightDuration / 2) + _dawnDuration;

            // Random.Next's upper bound is exclusive, so this yields 0 to 358.
            WorldRotationDeg = MathUtils.random.Next(0, 359);
            // NextDouble lies in [0, 1), so the speed magnitude falls in [5, 35). The sign is
            // flipped half the time below, giving clouds that drift either way.
            CloudSpeedPerSecond = (float)(MathUtils.random.NextDouble() * 30f) + 5f;

            if (MathUtils.random.NextDouble() < 0.5)
            {
                CloudSpeedPerSecond *= -1;
            }

            // Density falls in [0.35, 1.0).
            CloudDensity = ((float)(MathUtils.random.NextDouble()) * 0.65f) + 0.35f;

            // Runs last because it indexes _chunks and reads the biome's background objects
            // produced by the passes above.
            DistributeBackgroundObjectsToChunks();
        }
        /// <summary>
        /// This will handle things that need to be done post-insert with the additional information about the empire ownership.
        /// Do not run any procedural generation below this point, as it will likely be ignored by state objects depending on whether the map has been inserted or not.
        /// </summary>
        public void GeneratePostInsert()
        {
            // Only New Earth does anything after insertion, spawning bushes. The other types fall
            // through without changes.
            switch (this.MapGenType)
            {
                case MapGenType.NEW_EARTH:
                    HandleBiomeSpawning();
                    break;
                case MapGenType.STARTING_ASTEROID:
                    break;
                case MapGenType.HEPHAESTUS:

                    break;
            }
        }

        public void GenerateTreeLine()
        {
            // Places 500 bushes at random columns, with repeats allowed. Each sits 16 pixels into
            // the surface tile of its column and is stored on the chunk containing that point.
            Texture2D mask = ContentHandler.GetTexture("Sprites/woodland_foliage_mask");
            int numTreeLineBushes = 500;
            
            for (int i = 0; i < numTreeLineBushes; i++)
            {
                int tileX = MathUtils.random.Next(WORLD_GEN_WIDTH);
                int tileY = GetHighestBlock(tileX);

                Vector2 pos = new Vector2(tileX * TILE_WIDTH + 16, tileY * TILE_HEIGHT + 16);
                Chunk chunk = GetChunkAtPoint(pos);

                TreeLineFlora flora = new TreeLineFlora(mask, pos);

                chunk.TreeLineFloras.Add(flora);
            }
        }

        /// <summary>
        /// Utility function to generate the individual pieces of flora and terrain in a given biome.
        /// </summary>
        public void HandleBiomeSpawning()
        {
            _biome.GenerateInitialBushes(this, 0.1f);
        }

        public void TEMPaddCrates()
        {
            // Each crate is large half the time and small otherwise. A large crate clears up to 5
            // tiles and a small one 3. The crate is then placed within 5000 pixels either side of
            // tile column 100.
            int numCrates = 5;

            for (int i = 0; i < numCrates; i++)
            {
                ContainerItem itemInContainer;
                int numBlocksToClear;

                double rand = MathUtils.random.NextDouble();

                if (rand < 0.5)
                {
                    itemInContainer = new TechCrateLarge();
                    numBlocksToClear = 5;
                }
                else
                {
                    itemInContainer = new TechCrateSmall();
                    numBlocksToClear = 3;
                }

                float centerWorldX = TILE_WIDTH * 100;
                float maxOffset = 5000;

                float offset = (float)MathUtils.random.NextDouble() * maxOffset;

                if (MathUtils.random.NextDouble() < 0.5)
                {
                    offset = -offset;
                }

                float x = centerWorldX + offset;

                itemInContainer.X = x;
                // Only the columns the crate touches at its X are used. Each pass of the loop
                // below offsets every touched point's row by numRowsRemoved and clears any
                // non-walkable tile found there.
                List<IntPoint> cols = GetTileLocsEntityIsTouching(itemInContainer);

                int numRowsRemoved;

                for (numRowsRemoved = 0; numRowsRemoved < GetNumRows() && numBlocksToClear > 0; numRowsRemoved++)
                {
                    int curY;

                    foreach (IntPoint tempPoint in cols)
                    {
                        curY = tempPoint.Y + numRowsRemoved;

                        if (!IsTileWalkable(tempPoint.X, curY))
                        {
                            SetTileSafe(tempPoint.X, curY, null);
                            // The counter can drop below zero inside one row when several columns
                            // are cleared together. The row still finishes before the loop stops.
                            numBlocksToClear--;
                        }
                    }

                    if (numBlocksToClear <= 0)
                    {
                        break;
                    }
                }
                // The break skips the loop increment, so numRowsRemoved is the row offset where
                // the quota ran out. If the last tile is cleared at offset 7, Y becomes 7 *
                // TILE_HEIGHT - 100.
                itemInContainer.Y = (numRowsRemoved * TILE_HEIGHT) - 100;

                float rand2 = (float)MathUtils.random.NextDouble();

                if (rand2 < 0.5f)
                {
                    itemInContainer.GetContainerUI().AddItemRandom(new Flashlight());
                    itemInContainer.GetContainerUI().AddItemRandom(new MagneticInductor());
                }
                else
                {
                    itemInContainer.GetContainerUI().AddItemRandom(new Pistol_9mm());

                    Ammo_9mm ammo = new Ammo_9mm();
                    // Next(10) returns 0 to 9, so a crate holds 4 to 13 rounds.
                    ammo.Amount = MathUtils.random.Next(10) + 4;

                    itemInContainer.GetContainerUI().AddItemRandom(ammo);
                }

                AddNewItem(itemInContainer.X, itemInContainer.Y, itemInContainer);

                Console.WriteLine("Added Crate");
            }
        }

        private void GeneratePrefabs(MapGenType mapType)
        {
            // Generate New Earth Prefabs
            if (mapType == MapGenType.NEW_EARTH)
            {
                // The pod sits on fixed column 59. Its row is the surface row minus 8 plus 5,
                // which is 3 rows above the surface. Each carve spans 12 rows, from highestTile -
                // 4 through highestTile + 7.
                int midTileX = 59;
                int highestTile = GetHighestBlock(midTileX) - 8;
                highestTile += 5;

                // Player Spawn CLoser to Ground
                int leftX = (midTileX - 4);

                if (leftX < 0)
                {
                    leftX = 0;
                }

                int rightX = (midTileX + 8 + 4);

                if (rightX >= GetNumCols())
                {
                    rightX = (GetNumCols() - 1);
                }

                // A tile is removed when NextDouble exceeds this threshold. Lowering the threshold
                // by 0.2 per column raises the removal chance from 0.2 to 0.4, 0.6 and 0.8 over
                // the 4 arm columns, ending next to the pod.
                double chanceToRemoveTile = 0.8;

                // Left Dirt Arm
                for (int c = leftX; c < midTileX; c++)
                {
                    for (int r = highestTile - 4; r < highestTile + 8; r++)
                    {
                        if (MathUtils.random.NextDouble() > chanceToRemoveTile)
                        {
                            SetTile(c, r, null, false);
                        }
                    }

                    chanceToRemoveTile -= 0.2;
                }

                // Clear Pod Spot
                for (int c = midTileX; c < midTileX + 8; c++)
                {
                    for (int y = highestTile - 4; y < highestTile + 8; y++)
                    {
                        SetTile(c, y, null, false);
                    }
                }

                // Right Dirt Arm
                chanceToRemoveTile = 0.8;

                // The right arm walks from the far edge inward, so here too the removal chance
                // rises toward the pod. Unclamped, that covers columns 70 down to 67.
                for (int c = rightX - 1; c >= midTileX + 8; c--)
                {
                    for (int r = highestTile - 4; r < highestTile + 8; r++)
                    {
                        if (MathUtils.random.NextDouble() > chanceToRemoveTile)
                        {
                            SetTile(c, r, null, false);
                        }
                    }

                    chanceToRemoveTile -= 0.2;
                }

                // Generate Player Escape Pod
                AddStaticPrefab(new SP_EscapePod(), new IntPoint(midTileX, highestTile));
            }
        }

        /// <summary>
        /// Generates a series of tunnels which provide easier access to the world below the surface.
        /// </summary>
        private void GenerateAntTunnels2()
        {
            int numCols = GetNumCols();
            // One tunnel per 60 columns, with integer division, so 600 columns give 10 tunnels.
            int numTunnels = (int)(numCols / 60);

            for (int x = 0; x < numTunnels; x++)
            {
                int tileX = MathUtils.random.Next(numCols);
                int tileY = _highestBlockData[tileX];
            }
        }

        /// <summary>
        /// Generates a series of tunnels which provide easier access to the world below the surface.
        /// </summary>
        private void GenerateAntTunnels()
        {
            int numCols = GetNumCols();
            int numTunnels = (int)(numCols / 60);

            for (int x = 0; x < numTunnels; x++)
            {
                int tileX = MathUtils.random.Next(numCols);
                // Each tunnel starts at the surface row of a random column. It heads at 180
                // degrees bent by 15 to 30 degrees in a random direction.
                int tileY = _highestBlockData[tileX];

                float initialAngle = 180;
                float curAngle = initialAngle;

                float maxAngleOffset = 15;

                float angleOffset = (float)(MathUtils.random.NextDouble() * maxAngleOffset) + maxAngleOffset;

                bool clockwise = true;
                if (MathUtils.random.NextDouble() < 0.5)
                {
                    clockwise = false;
                }

                if (clockwise)
                {
                    curAngle += angleOffset;
                }
                else
                {
                    curAngle -= angleOffset;
                }

                Vector2 dir = GeomUtils.angleDegToVector(curAngle);
                // A perpendicular vector, used to carve a second tile beside the path so the
                // tunnel is two tiles wide.
                Vector2 orthoDir = new Vector2(-dir.Y, dir.X);

                Vector2 curPos = new Vector2(tileX * TILE_WIDTH + 16, tileY * TILE_HEIGHT + 16);
                Vector2 nextPos = curPos + (orthoDir * 32);

                IntPoint curTilePos = new IntPoint((int)(curPos.X / TILE_WIDTH), (int)(curPos.Y / TILE_HEIGHT));
                IntPoint nextTilePos = new IntPoint((int)(curPos.X / TILE_WIDTH), (int)(curPos.Y / TILE_HEIGHT));

                // Snaps the position back to the tile's center, with a 16-pixel offset, so
                // rounding error does not build up over the steps.
                curPos.X = curTilePos.X * TILE_WIDTH + 16;
                curPos.Y = curTilePos.Y * TILE_HEIGHT + 16;

                SetTileByID(curTilePos.X, curTilePos.Y, 0, false);
                SetTileByID(nextTilePos.X, nextTilePos.Y, 0, false);

                // Tunnels run 10 to 19 steps.
                int maxTunnelSize = MathUtils.random.Next(10) + 10;

                for (int y = 0; y < maxTunnelSize; y++)
                {
                    angleOffset = (float)(MathUtils.random.NextDouble() * maxAngleOffset) + maxAngleOffset;
                    angleOffset = (float)(MathUtils.random.NextDouble() * maxAngleOffset);

                    // A 25% chance per step to reverse the turn direction, which makes the path
                    // wiggle instead of spiral.
                    if (MathUtils.random.NextDouble() < 0.25)
                    {
                        clockwise = !clockwise;
                    }

                    if (clockwise)
                    {
                        curAngle += angleOffset;
                    }
                    else
                    {
                        curAngle -= angleOffset;
                    }

                    dir = GeomUtils.angleDegToVector(curAngle);
                    orthoDir = new Vector2(-dir.Y, dir.X);

                    // Advances one tile length along the heading, then computes the side tile from
                    // the new position.
                    curPos.X = curPos.X + dir.X * TILE_WIDTH;
                    curPos.Y = curPos.Y + dir.Y * TILE_HEIGHT;
                    nextPos.X = curPos.X + orthoDir.X * TILE_WIDTH;
                    nextPos.Y = curPos.Y + orthoDir.Y * TILE_HEIGHT;

                    curTilePos.X = (int)(curPos.X / TILE_WIDTH);
                    curTilePos.Y = (int)(curPos.Y / TILE_HEIGHT);
                    nextTilePos.X = (int)(nextPos.X / TILE_WIDTH);
                    nextTilePos.Y = (int)(nextPos.Y / TILE_HEIGHT);

                    curPos.X = curTilePos.X * TILE_WIDTH + 16;
                    curPos.Y = curTilePos.Y * TILE_HEIGHT + 16;

                    SetTileByID(curTilePos.X, curTilePos.Y, 0, false);
                    SetTileByID(nextTilePos.X, nextTilePos.Y, 0, false);
                }
            }
        }


        /// <summary>
        /// Call after Generate. The lighting reset mirrors Prepare's colored-or-byte branch. The
        /// parallax backdrop follows the map type, and any unlisted type falls back to the
        /// Hephaestus backdrop.
        /// </summary>
        public void Initialize()
        {
            if (_coloredLighting)
            {
                ResetStaticColoredLightingFull();
                ResetDynamicColoredLightingFull();
            }
            else
            {
                ResetStaticLightingFull();
                ResetDynamicLightingFull();
            }

            this.FluidSimulation = new TestFluidSys(this);

            switch (this.MapGenType)
            {
                case MapGenType.NEW_EARTH:
                    this.ParallaxMap = new PM_NewEarth(this);
                    break;
                case MapGenType.STARTING_ASTEROID:
                    this.ParallaxMap = new PM_Asteroid(this);
                    break;
                case MapGenType.HEPHAESTUS:
                    this.ParallaxMap = new PM_Hephaestus(this);
                    break;
                default:
                    this.ParallaxMap = new PM_Hephaestus(this);
                    break;
            }


        }

        #endregion

        public void DistributeBackgroundObjectsToChunks()
        {
            IntPoint tPos;

            foreach (BackgroundObject backObj in _biome.BackgroundObjects)
            {
                // Each object's stored chunk location is used directly as [Y, X], so it must lie
                // inside the chunk grid.
                tPos = backObj.CurChunkLoc;
                _chunks[tPos.Y, tPos.X].AddStaticEntity(backObj);
            }
        }

        /// <summary>
        /// Grabs the maximum height and width of the chunk matrix to load from the tile matrix.
        /// </summary>
        public void CalculateChunks()
        {
            // The pixel size is divided by the chunk size and rounded up, so a partial chunk at
            // the edge still gets a slot. For example, 64 columns * 32 pixels / 512 gives exactly
            // 4.
            int maxChunkColIndex = (int)Math.Ceiling((float)((GetNumCols() * TILE_WIDTH) / (float)CHUNK_WIDTH));
            int maxChunkRowIndex = (int)Math.Ceiling((float)((GetNumRows() * TILE_HEIGHT) / (float)CHUNK_HEIGHT));

            _chunks = new Chunk[maxChunkRowIndex, maxChunkColIndex];

            // Wrap the tile map in a chunk map.
            for (int x = 0; x < maxChunkColIndex; x++)
            {
                for (int y = 0; y < maxChunkRowIndex; y++)
                {
                    // The constructor takes column first, but storage is [row, column].
                    Chunk chunk = new Chunk(this, x, y);
                    _chunks[y, x] = chunk;
                }
            }
        }

        public void InitializeChunks()
        {
            // Iterates over the counts given to Prepare, which match the grid built by
            // CalculateChunks when the world size is a whole number of chunks.
            for (int x = 0; x < NumChunksWidth; x++)
            {
                for (int y = 0; y < NumChunksHeight; y++)
                {
                    _chunks[y, x].Initialize();
                }
            }
        }

        public Chunk GetChunk(int chunkX, int chunkY)
        {
            // No wrapping is applied here. Indices outside the grid return null.
            if ((chunkY >= 0) && (chunkY < GetChunkRows()) &&
                (chunkX >= 0) && (chunkX < GetChunkCols()))
            {
                return _chunks[chunkY, chunkX];
            }

            return null;
        }

        public Chunk GetChunkAtPoint(Vector2 loc)
        {
            // X is passed through MathUtils.LoopFloat with the world pixel width before dividing.
            // Y is used as given, so points above or below the world return null.
            float newXLoc = MathUtils.LoopFloat(_worldBounds.Width, loc.X);

            int chunkX = (int)Math.Floor(newXLoc / CHUNK_WIDTH);
            int chunkY = (int)Math.Floor(loc.Y / CHUNK_HEIGHT);

            if ((chunkY >= 0) && (chunkY < GetChunkRows()) &&
                (chunkX >= 0) && (chunkX < GetChunkCols()))
            {
                return _chunks[chunkY, chunkX];
            }

            return null;
        }

        public Chunk GetLoopedChunkAtPoint(Vector2 loc)
        {
            // Wraps the chunk index instead of the pixel coordinate. The result matches
            // GetChunkAtPoint for in-range Y.
            int chunkX = MathUtils.LoopInt(NumChunksWidth, (int)Math.Floor(loc.X / CHUNK_WIDTH));
            int chunkY = (int)Math.Floor(loc.Y / CHUNK_HEIGHT);

            if ((chunkY >= 0) && (chunkY < GetChunkRows()) &&
                (chunkX >= 0) && (chunkX < GetChunkCols()))
            {
                return _chunks[chunkY, chunkX];
            }

            return null;
        }

        public Chunk GetChunkAtTile(int tileX, int tileY)
        {
            // Only X is wrapped. Y is not bounds-checked, so the caller must pass a row inside the
            // world.
            int chunkX = tileX / (CHUNK_WIDTH / TILE_WIDTH);
            int loopedChunkX = MathUtils.LoopInt(NumChunksWidth, chunkX);

            int chunkY = tileY / (CHUNK_HEIGHT / TILE_HEIGHT);

            return _chunks[chunkY, loopedChunkX];
        }

        public bool IsTileLocWithinBounds(int tileX, int tileY)
        {
            if ((tileX < 0) || (tileX >= GetNumCols()) ||
                (tileY < 0) || (tileY >= GetNumRows()))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Breaks tiles in a given range of tiles given the explosion power.
        /// </summary>
        /// <param name="center">Explosion Position</param>
        /// <param name="power">Explosion Power</param>
        /// <param name="tileRange">The range, in tiles.</param>
        public void Explosion(Vector2 center, float power, float tileRange)
        {
            // The tile range is converted to pixels, and every tile in the square around the
            // center is tested against the real circle by the distance from its center.
            float range = tileRange * TILE_WIDTH;

            int xStart = (int)(((center.X - range) / TILE_WIDTH));
            int xEnd = (int)(((center.X + range) / TILE_WIDTH));

            int yStart = (int)(((center.Y - range) / TILE_HEIGHT));
            int yEnd = (int)(((center.Y + range) / TILE_HEIGHT));

            for (int x = xStart; x <= xEnd; x++)
            {
                for (int y = yStart; y <= yEnd; y++)
                {
                    float dist = GeomUtils.distance((x * TILE_WIDTH + TILE_WIDTH / 2), (y * TILE_HEIGHT + TILE_HEIGHT / 2), center.X, center.Y);

                    if (dist <= range)
                    {
                        // Power falls linearly to zero at the edge. With power 100 and a 3-tile
                        // range, a tile 1.5 tiles away gets 50, which breaks it only if its
                        // density is below 50.
                        float scaleOfPower = 1.0f - (dist / range);
                        float tilePower = (float)power * scaleOfPower;

                        Tile testTile = GetTileUnsafe(x, y);

                        if (testTile != null)
                        {
                            // If power in this spot is large enough.
                            int desityTile = testTile.GetDensity();

                            if (tilePower > desityTile)
                            {
                                BreakAndDropTileAt(x, y);
                            }
                        }
                    }
                }
            }
        }
    }
}
