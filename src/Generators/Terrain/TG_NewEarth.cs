using System;

using LibNoise;

using SpaceGame.Utils;

namespace SpaceGame.Generators.Terrain
{
    /// <summary>
    /// Builds an earthlike planet: rolling hills of dirt over stone, granite deep down, thin
    /// winding tunnels all through the ground and wide caverns below the cavern line. Generate fills
    /// the whole map; Map cuts the sky away with GenerateMapSurfaceMask.
    /// </summary>
    class TG_NewEarth : TerrainGenerator
    {
        public static readonly int HEIGHT_SEED_OFFSET = 1;
        public static readonly int DIRT_SEED_OFFSET = 2;
        public static readonly int GRANITE_SEED_OFFSET = 3;

        //Terrain Generation Properties
        public static readonly int AVERAGE_GROUND_LEVEL = 200;
        public static readonly int HILL_HEIGHT = 40;

        // Dirt reaches this many rows below the ground, give or take DIRT_DEPTH_VARIATION.
        public static readonly int DIRT_DEPTH = 40;
        public static readonly int DIRT_DEPTH_VARIATION = 15;

        // Granite starts to show at GRANITE_MIN_HEIGHT and replaces all stone by GRANITE_FULL_HEIGHT.
        public static readonly int GRANITE_MIN_HEIGHT = 500;
        public static readonly int GRANITE_FULL_HEIGHT = 800;

        // Caverns open where their noise rises above this (TerrainGenerator.GenerateCaves).
        public static readonly double CAVERN_THRESHOLD = 0.25;

        public TG_NewEarth(int seed, int mapWidth, int mapHeight)
            : base(MapGenType.NEW_EARTH, seed, mapWidth, mapHeight)
        {

        }

        public override int[,] Generate()
        {
            int[,] mapData = new int[_mapHeight, _mapWidth];

            int[] heightMap = GenerateHeightMap(_seed);
            int[] dirtDepth = GenerateDirtDepth();

            SeededSimplexNoise graniteNoise = new SeededSimplexNoise(_seed + GRANITE_SEED_OFFSET);

            for (int x = 0; x < _mapWidth; x++)
            {
                for (int y = 0; y < _mapHeight; y++)
                {
                    int depth = y - heightMap[x];

                    if (depth < dirtDepth[x])
                    {
                        mapData[y, x] = 1;
                    }
                    else if (y >= GRANITE_MIN_HEIGHT && GraniteChance(y) > (NoiseUtils.TilingSimplexFBM2D(graniteNoise, _mapWidth, _mapHeight, 2, 0.05, 2, 0.7, x, y) + 1) / 2)
                    {
                        mapData[y, x] = (int)TileType.TILE_GRANITE;
                    }
                    else
                    {
                        mapData[y, x] = (int)TileType.TILE_STONE;
                    }
                }
            }

            GenerateCaves(mapData, heightMap, 8, 0.02, CAVERN_THRESHOLD);

            return mapData;
        }

        /// <summary>
        /// Rolling hills: AVERAGE_GROUND_LEVEL give or take HILL_HEIGHT.
        /// </summary>
        public override int[] GenerateHeightMap(int seed)
        {
            int[] heightMap = new int[_mapWidth];

            Perlin heightPerlin = new Perlin();
            heightPerlin.Frequency = 0.01;
            heightPerlin.Lacunarity = 2;
            heightPerlin.OctaveCount = 4;
            heightPerlin.Persistence = 0.5;
            heightPerlin.NoiseQuality = NoiseQuality.Standard;
            heightPerlin.Seed = seed + HEIGHT_SEED_OFFSET;

            for (int x = 0; x < _mapWidth; x++)
            {
                heightMap[x] = AVERAGE_GROUND_LEVEL + (int)(TilingNoise(heightPerlin, x, 0) * HILL_HEIGHT);
            }

            return heightMap;
        }

        /// <summary>
        /// Dirt behind the dirt, stone behind the stone, from each column's ground level down.
        /// Cells outside the mask get none.
        /// </summary>
        public override Tile[,] GenerateBackground(bool[,] caveMask)
        {
            Tile[,] background = new Tile[_mapHeight, _mapWidth];
            int[] dirtDepth = GenerateDirtDepth();

            for (int x = 0; x < _mapWidth; x++)
            {
                int depth = 0;
                for (int y = 0; y < _mapHeight; y++)
                {
                    if (!caveMask[y, x]) continue;

                    TileType backgroundType = depth < dirtDepth[x] ? TileType.TILE_DIRT : TileType.TILE_STONE;
                    background[y, x] = new Tile(Config.GetTileConfigData((int)backgroundType));
                    depth++;
                }
            }

            return background;
        }

        private int[] GenerateDirtDepth()
        {
            int[] dirtDepth = new int[_mapWidth];

            Perlin dirtPerlin = new Perlin();
            dirtPerlin.Frequency = 0.03;
            dirtPerlin.OctaveCount = 2;
            dirtPerlin.Seed = _seed + DIRT_SEED_OFFSET;

            for (int x = 0; x < _mapWidth; x++)
            {
                dirtDepth[x] = DIRT_DEPTH + (int)(TilingNoise(dirtPerlin, x, 0) * DIRT_DEPTH_VARIATION);
            }

            return dirtDepth;
        }

        /// <summary>
        /// 0 at GRANITE_MIN_HEIGHT, rising to 1 at GRANITE_FULL_HEIGHT.
        /// </summary>
        private static double GraniteChance(int y)
        {
            return Math.Min(1.0, (y - GRANITE_MIN_HEIGHT) / (double)(GRANITE_FULL_HEIGHT - GRANITE_MIN_HEIGHT));
        }
    }
}
