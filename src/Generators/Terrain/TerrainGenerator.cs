using System;

using LibNoise;

using SpaceGame.Types;
using SpaceGame.Utils;

namespace SpaceGame.Generators.Terrain
{
    /// <summary>
    /// Base of the world generators. Map.Generate calls these steps in the order each world type
    /// needs. Arrays are indexed [y, x]; the map loops horizontally, so every noise layer tiles
    /// across the map's width.
    /// </summary>
    abstract class TerrainGenerator
    {
        protected MapGenType _mapGenType;
        protected int _seed;
        protected int _mapWidth;
        protected int _mapHeight;

        // Ore veins: which overlay, the seed offset of its noise, the row where it is richest, how
        // many rows above and below that it fades out over, and how much of its noise it takes at
        // the richest row.
        private static readonly OverlayType[] ORE_TYPES = { OverlayType.COPPER_ORE, OverlayType.IRON_ORE, OverlayType.TIN_ORE, OverlayType.SILVER_ORE, OverlayType.ANTHRACITE_ORE };
        private static readonly int[] ORE_SEED_OFFSETS = { 100, 101, 102, 103, 104 };
        private static readonly int[] ORE_IDEAL_ROWS = { 300, 450, 600, 800, 950 };
        private static readonly int[] ORE_RANGES = { 250, 250, 250, 250, 250 };
        private static readonly double ORE_AMOUNT = 0.4;

        // Caverns (cave cells, 300) open only below this row; Map gives the deep ones cavern
        // stone and crystal backgrounds.
        public static readonly int CAVERN_START_HEIGHT = 250;
        public static readonly int TUNNEL_SEED_OFFSET = 200;
        public static readonly int CAVERN_SEED_OFFSET = 202;

        protected TerrainGenerator(MapGenType mapGenType, int seed, int mapWidth, int mapHeight)
        {
            _mapGenType = mapGenType;
            _seed = seed;
            _mapWidth = mapWidth;
            _mapHeight = mapHeight;
        }

        /// <summary>
        /// The tile ids of the whole map: 0 is empty, 1 dirt, 300 a cave cell, any other id a tile
        /// of that id.
        /// </summary>
        public abstract int[,] Generate();

        /// <summary>
        /// The ground level of each column: the first row that holds ground.
        /// </summary>
        public abstract int[] GenerateHeightMap(int seed);

        /// <summary>
        /// True from each column's ground level down, false above it.
        /// </summary>
        public virtual bool[,] GenerateMapSurfaceMask()
        {
            int[] heightMap = GenerateHeightMap(_seed);
            bool[,] mask = new bool[_mapHeight, _mapWidth];

            for (int x = 0; x < _mapWidth; x++)
            {
                for (int y = Math.Max(heightMap[x], 0); y < _mapHeight; y++)
                {
                    mask[y, x] = true;
                }
            }

            return mask;
        }

        /// <summary>
        /// Clears every tile above each column's ground level.
        /// </summary>
        public virtual void ProcessHeight(int[,] mapData, int[] heightMap)
        {
            for (int x = 0; x < _mapWidth; x++)
            {
                int groundLevel = Math.Min(heightMap[x], _mapHeight);
                for (int y = 0; y < groundLevel; y++)
                {
                    mapData[y, x] = 0;
                }
            }
        }

        /// <summary>
        /// Ore overlay values for the rock of mapData. Each ore has its own noise layer and is
        /// richest at its own depth; dirt, empty cells and cave cells get none.
        /// </summary>
        public virtual byte[,] GenerateOre(int[,] mapData)
        {
            byte[,] oreMap = new byte[_mapHeight, _mapWidth];

            SeededSimplexNoise[] oreNoise = new SeededSimplexNoise[ORE_TYPES.Length];
            for (int i = 0; i < ORE_TYPES.Length; i++)
            {
                oreNoise[i] = new SeededSimplexNoise(_seed + ORE_SEED_OFFSETS[i]);
            }

            for (int y = 0; y < _mapHeight; y++)
            {
                for (int i = 0; i < ORE_TYPES.Length; i++)
                {
                    // Full amount at the ideal row, none from ORE_RANGES rows away.
                    double weight = 1.0 - Math.Abs(y - ORE_IDEAL_ROWS[i]) / (double)ORE_RANGES[i];
                    if (weight <= 0) continue;

                    double threshold = 1.0 - ORE_AMOUNT * weight;

                    for (int x = 0; x < _mapWidth; x++)
                    {
                        int id = mapData[y, x];
                        if (id == 0 || id == 1 || id == (int)TileType.TILE_DIRT || id == 300 || oreMap[y, x] != 0) continue;

                        double noise = NoiseUtils.TilingSimplexFBM2D(oreNoise[i], _mapWidth, _mapHeight, 1, 0.15, 2, 1, x, y);
                        if (noise > threshold)
                        {
                            oreMap[y, x] = ORE_TYPES[i].GetValue();
                        }
                    }
                }
            }

            return oreMap;
        }

        /// <summary>
        /// The permanent background tiles behind the ground. Generators without a background of
        /// their own leave every cell empty.
        /// </summary>
        public virtual Tile[,] GenerateBackground(bool[,] caveMask)
        {
            return new Tile[_mapHeight, _mapWidth];
        }

        /// <summary>
        /// Tunnels (empty cells) follow the zero crossings of one noise layer, so they come out as
        /// thin winding bands tunnelWidth wide in noise terms; caverns (cave cells) are where
        /// another layer rises above cavernThreshold, below CAVERN_START_HEIGHT. Neither breaks
        /// through the top crustRows rows of ground.
        /// </summary>
        protected void GenerateCaves(int[,] mapData, int[] heightMap, int crustRows, double tunnelWidth, double cavernThreshold)
        {
            SeededSimplexNoise tunnelNoise = new SeededSimplexNoise(_seed + TUNNEL_SEED_OFFSET);
            SeededSimplexNoise cavernNoise = new SeededSimplexNoise(_seed + CAVERN_SEED_OFFSET);

            for (int x = 0; x < _mapWidth; x++)
            {
                for (int y = Math.Max(heightMap[x], 0) + crustRows; y < _mapHeight; y++)
                {
                    if (y >= CAVERN_START_HEIGHT)
                    {
                        double cavern = NoiseUtils.TilingSimplexFBM2D(cavernNoise, _mapWidth, _mapHeight, 3, 0.02, 2, 0.6, x, y);
                        if (cavern > cavernThreshold)
                        {
                            mapData[y, x] = 300;
                            continue;
                        }
                    }

                    double tunnel = Math.Abs(NoiseUtils.TilingSimplexFBM2D(tunnelNoise, _mapWidth, _mapHeight, 3, 0.0125, 2, 0.5, x, y));
                    if (tunnel < tunnelWidth)
                    {
                        mapData[y, x] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Perlin noise that repeats every _mapWidth along x: x is taken round a circle in the
        /// noise's x-z plane whose circumference is _mapWidth, so the two map edges meet smoothly.
        /// </summary>
        protected double TilingNoise(Perlin perlin, double x, double y)
        {
            double angle = x / _mapWidth * 2 * Math.PI;
            double radius = _mapWidth / (2 * Math.PI);

            return perlin.GetValue(Math.Cos(angle) * radius, y, Math.Sin(angle) * radius);
        }
    }
}
