using System;

using LibNoise;

using SpaceGame.Utils;

namespace SpaceGame.Generators.Terrain
{
    /// <summary>
    /// Builds the mining world: a jagged crust of stone with no soil, slate, quartzite and marble
    /// in bands further down, riddled with tunnels and caverns. Map gives this world no surface
    /// mask and no background pass, so Generate leaves the sky empty itself.
    /// </summary>
    class TG_Hephaestus : TerrainGenerator
    {
        public static readonly int HEIGHT_SEED_OFFSET = 1;
        public static readonly int SLATE_SEED_OFFSET = 5;
        public static readonly int QUARTZITE_SEED_OFFSET = 6;
        public static readonly int MARBLE_SEED_OFFSET = 4;

        //Terrain Generation Properties
        public static readonly int AVERAGE_GROUND_LEVEL = 150;
        public static readonly int CRAG_HEIGHT = 60;

        // Each rock is richest at its ideal row and fades out RANGE rows above and below it.
        public static readonly int SLATE_IDEAL_HEIGHT = 350;
        public static readonly int QUARTZITE_IDEAL_HEIGHT = 600;
        public static readonly int MARBLE_IDEAL_HEIGHT = 850;
        public static readonly int ROCK_RANGE = 250;

        // Caverns open where their noise rises above this (TerrainGenerator.GenerateCaves).
        public static readonly double CAVERN_THRESHOLD = 0.2;

        public TG_Hephaestus(int seed, int mapWidth, int mapHeight)
            : base(MapGenType.HEPHAESTUS, seed, mapWidth, mapHeight)
        {

        }

        public override int[,] Generate()
        {
            int[,] mapData = new int[_mapHeight, _mapWidth];
            int[] heightMap = GenerateHeightMap(_seed);

            SeededSimplexNoise slateNoise = new SeededSimplexNoise(_seed + SLATE_SEED_OFFSET);
            SeededSimplexNoise quartziteNoise = new SeededSimplexNoise(_seed + QUARTZITE_SEED_OFFSET);
            SeededSimplexNoise marbleNoise = new SeededSimplexNoise(_seed + MARBLE_SEED_OFFSET);

            for (int x = 0; x < _mapWidth; x++)
            {
                for (int y = Math.Max(heightMap[x], 0); y < _mapHeight; y++)
                {
                    int id = (int)TileType.TILE_STONE;

                    if (Band(slateNoise, SLATE_IDEAL_HEIGHT, x, y))
                    {
                        id = (int)TileType.TILE_SLATE;
                    }
                    else if (Band(quartziteNoise, QUARTZITE_IDEAL_HEIGHT, x, y))
                    {
                        id = (int)TileType.TILE_QUARTZITE;
                    }
                    else if (Band(marbleNoise, MARBLE_IDEAL_HEIGHT, x, y))
                    {
                        id = (int)TileType.TILE_MARBLE;
                    }

                    mapData[y, x] = id;
                }
            }

            GenerateCaves(mapData, heightMap, 4, 0.035, CAVERN_THRESHOLD);

            return mapData;
        }

        /// <summary>
        /// Crags: AVERAGE_GROUND_LEVEL give or take CRAG_HEIGHT, rougher than the hills of New
        /// Earth.
        /// </summary>
        public override int[] GenerateHeightMap(int seed)
        {
            int[] heightMap = new int[_mapWidth];

            Perlin heightPerlin = new Perlin();
            heightPerlin.Frequency = 0.02;
            heightPerlin.Lacunarity = 2.2;
            heightPerlin.OctaveCount = 5;
            heightPerlin.Persistence = 0.6;
            heightPerlin.NoiseQuality = NoiseQuality.Low;
            heightPerlin.Seed = seed + HEIGHT_SEED_OFFSET;

            for (int x = 0; x < _mapWidth; x++)
            {
                heightMap[x] = AVERAGE_GROUND_LEVEL + (int)(TilingNoise(heightPerlin, x, 0) * CRAG_HEIGHT);
            }

            return heightMap;
        }

        /// <summary>
        /// True where a rock's noise beats how far the row lies from the rock's ideal row: the band
        /// is thickest at the ideal row and thins out towards ROCK_RANGE rows away.
        /// </summary>
        private bool Band(SeededSimplexNoise noise, int idealHeight, int x, int y)
        {
            double weight = 1.0 - Math.Abs(y - idealHeight) / (double)ROCK_RANGE;
            if (weight <= 0) return false;

            return NoiseUtils.TilingSimplexFBM2D(noise, _mapWidth, _mapHeight, 2, 0.03, 2, 1, x, y) > 1.0 - weight;
        }
    }
}
