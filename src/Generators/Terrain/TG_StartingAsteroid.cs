/*
 * Generates the starting asteroid's tile map. Every tile starts as asteroid rock, the ore map is
 * filled with NONE, and simplex fBm noise then carves air tunnels that get wider as tileY grows.
 * Maps are indexed [y, x]. The ore map is stored in the static _oreMap, so each Generate call
 * replaces it. A separate Perlin pass builds a per-column ground level around
 * AVERAGE_GROUND_LEVEL.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using LibNoise;

using SpaceGame.Utils;

namespace SpaceGame.Generators.Terrain
{
    class TG_StartingAsteroid : TerrainGenerator
    {

        public static readonly int DESERT_START_X = 500;
        public static readonly int DESERT_FADE_IN_TILES = 100;
        public static readonly int DESERT_END_X = 900;
        public static readonly int DESERT_FADE_OUT_TILES = 100;
        /// <summary>
        /// These offsets are added to the generator seed, so each noise layer draws from its own
        /// stream while staying reproducible from one world seed.
        /// </summary>
        public static readonly int STONE_SEED_OFFSET = 1;
        public static readonly int GRANITE_SEED_OFFSET = 2;
        public static readonly int SAND_SEED_OFFSET = 3;
        public static readonly int MARBLE_SEED_OFFSET = 4;
        public static readonly int SLATE_SEED_OFFSET = 5;
        public static readonly int QUARTZITE_SEED_OFFSET = 6;
        public static int _copperOreSeedOffset = 100;
        public static int _ironOreSeedOffset = 101;
        public static int _tinOreSeedOffset = 102;
        public static int _silverOreSeedOffset = 103;
        public static int _anthraciteOreSeedOffset = 104;

        public static int _tunnelSeedOffset = 200;
        public static int _heightSeedOffset = 201;

        //Terrain Generation Properties
        public static readonly int AVERAGE_GROUND_LEVEL = 200;

        public static readonly int STONE_MIN_HEIGHT = 100;
        public static readonly int STONE_FULL_HEIGHT = 400;

        public static readonly int GRANITE_MIN_HEIGHT = 300;
        public static readonly int GRANITE_FULL_HEIGHT = 700;

        public static readonly int SAND_IDEAL_HEIGHT = 300;
        public static readonly int SAND_RANGE = 300;
        public static readonly double SAND_MAX = 0.5;

        public static readonly int MARBLE_IDEAL_HEIGHT = 600;
        public static readonly int MARBLE_RANGE = 500;
        public static readonly double MARBLE_MAX = 0.4;

        public static readonly int COPPER_ORE_IDEAL_HEIGHT = 300;
        public static readonly int COPPER_ORE_RANGE = 1000;
        public static readonly double COPPER_ORE_AMOUNT = 0.4;

        public static readonly int IRON_ORE_IDEAL_HEIGHT = 500;
        public static readonly int IRON_ORE_RANGE = 1000;
        public static readonly double IRON_ORE_AMOUNT = 0.4;

        public static readonly int TIN_ORE_IDEAL_HEIGHT = 700;
        public static readonly int TIN_ORE_RANGE = 1000;
        public static readonly double TIN_ORE_AMOUNT = 0.4;

        public static readonly int SILVER_ORE_IDEAL_HEIGHT = 900;
        public static readonly int SILVER_ORE_RANGE = 1000;
        public static readonly double SILVER_ORE_AMOUNT = 0.4;

        public static readonly int ANTHRACITE_ORE_IDEAL_HEIGHT = 1100;
        public static readonly int ANTHRACITE_ORE_RANGE = 1000;
        public static readonly double ANTHRACITE_ORE_AMOUNT = 0.4;


        /// <summary>
        /// When true, GenerateTunnels tracks noise extremes and prints them after carving.
        /// </summary>
        private bool _debug = true;

        public TG_StartingAsteroid(int seed, int mapWidth, int mapHeight)
            : base(MapGenType.STARTING_ASTEROID, seed, mapWidth, mapHeight)
        {

        }

        /// <summary>
        /// Tunnels are carved after the base fill so that they overwrite rock with air.
        /// </summary>
        public override int[,] Generate()
        {
            int[,] mapData = GenerateBaseTiles();

            _oreMap = GenerateOre(mapData);
            GenerateTunnels(mapData);

            return mapData;
        }

        /// <summary>
        /// Fills the whole map with fill tiles. Does not generate rock yet.
        /// </summary>
        /// <returns></returns>
        private int[,] GenerateBaseTiles()
        {
            // Height comes first and width second; every loop below indexes [tileY, tileX].
            int[,] mapData = new int[_mapHeight, _mapWidth];

            for (int tileX = 0; tileX < _mapWidth; tileX++)
            {
                for (int tileY = 0; tileY < _mapHeight; tileY++)
                {
                    mapData[tileY, tileX] = (int)TileType.TILE_ASTEROID_ROCK;
                }
            }

            return mapData;
        }


        public static byte[,] _oreMap;
        public override byte[,] GenerateOre(int[,] mapData)
        {
            // Every cell is set to OreValues.NONE, so the starting asteroid gets no ore.
            byte[,] oreMap = new byte[_mapHeight, _mapWidth];

            for (int tileX = 0; tileX < _mapWidth; tileX++)
            {
                for (int tileY = 0; tileY < _mapHeight; tileY++)
                {
                    oreMap[tileY, tileX] = OreValues.NONE;
                }
            }

            return oreMap;
        }


        private void GenerateTunnels(int[,] mapData)
        {
            // Seeded with _seed + 200, so the tunnels do not share noise with the height map,
            // which uses _seed + 1.
            SeededSimplexNoise tunnelNoise = new SeededSimplexNoise(_seed + _tunnelSeedOffset);

            int octaves = 4;
            // Base frequency 0.0125, four octaves with lacunarity 2 and persistence 0.45, sampled
            // as tiling noise over the full map size.
            double frequency = (0.025 / 2);
            double lacunarity = 2;
            double persistence = 0.45;

            double minVal = double.MinValue;
            double maxVal = double.MaxValue;
            for (int tileX = 0; tileX < _mapWidth; tileX++)
            {
                for (int tileY = 0; tileY < _mapHeight; tileY++)
                {
                    // Tiles holding 0 are neither sampled nor changed.
                    if (mapData[tileY, tileX] == 0) continue;

                    double noise = Math.Abs(NoiseUtils.TilingSimplexFBM2D(tunnelNoise, _mapWidth, _mapHeight, octaves, frequency, lacunarity, persistence, tileX, tileY));

                    // Debug only: records the noise extremes for the console line printed after
                    // the loop.
                    if (_debug)
                    {
                        if (noise < maxVal) maxVal = noise;
                        if (noise > minVal) minVal = noise;
                    }

                    // The threshold grows linearly with tileY: 0.0125 at the top row, 0.0125 +
                    // 0.5*0.05 = 0.0375 halfway down, and almost 0.0625 at the bottom row.
                    double factor = (double)tileY / (double)_mapHeight;
                    double factorAmount = factor * 0.05;

                    // Air is carved only where the absolute noise is below the threshold, that is,
                    // where the noise is close to zero.
                    if (Math.Abs(noise) < (0.0125 + factorAmount))
                    {
                        mapData[tileY, tileX] = (int)TileType.TILE_AIR;
                    }
                }
            }

            if (_debug)
            {
                Console.WriteLine("Tunnels -- MinVal: " + maxVal + ", MaxVal: " + minVal);
            }
        }



        //Generates the height map
        //Sets the ground level for each tile
        public override int[] GenerateHeightMap(int seed)
        {
            int[] heightMap = new int[_mapWidth];

            // Two-octave, low-quality Perlin noise at frequency 0.005, seeded from _seed + 1,
            // which gives slow variation across the width.
            Perlin basePerlin = new Perlin();

            basePerlin.Frequency = 0.025f / 5;
            basePerlin.Lacunarity = 2;
            basePerlin.OctaveCount = 2;
            basePerlin.Persistence = 0.7f;
            basePerlin.NoiseQuality = NoiseQuality.Low;
            basePerlin.Seed = _seed + 1;

            for (int x = 0; x < _mapWidth; x++)
            {
                // Sampled along row 0 only, so the height depends on x alone.
                double noise = TilingNoise(basePerlin, x, 0);

                //Scale to the map a little better
                float localScale = 1;

                // The noise is scaled by 60 around AVERAGE_GROUND_LEVEL: 0.5 gives 200 + 30 = 230
                // and -0.25 gives 200 - 15 = 185; the int cast truncates toward zero.
                int gl = AVERAGE_GROUND_LEVEL + (int)(noise * (30 * 2 * localScale));

                heightMap[x] = gl;
            }

            return heightMap;
        }

    }
}
