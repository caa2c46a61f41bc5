/*
 * Tests the noise sources and the terrain generators directly, without the game. The noise tests
 * check that values are repeatable for a seed, change with another seed, stay in [-1, 1] and move
 * only a little over a small step, and that tiling noise meets itself across the map's seam. The
 * generator tests build grids the way Map.Generate does, with New Earth masked by its surface
 * mask. They then check the grid's shape, the sky and ground at each column's height, the rock
 * types, the caves and the ore. Grids are indexed [y, x]: rows first, with y growing downward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibNoise;
using SpaceGame.Generators;
using SpaceGame.Generators.Terrain;
using SpaceGame.Types;
using SpaceGame.Utils;
using Xunit;

namespace SpaceGame.Tests
{
    public class TerrainTests
    {
        // Map.Prepare: a chunk is 64 tiles each way; CreateNewMap makes every size 16 chunks tall.
        private const int CHUNK_TILES = 64;
        /// <summary>
        /// 16 chunks of 64 tiles gives 1024 rows.
        /// </summary>
        private const int MAP_ROWS = 16 * CHUNK_TILES;

        // CreateNewMap's width in chunks for each MapSize (passed as ints: the enum is internal).
        public static IEnumerable<object[]> MapSizes()
        {
            // The first value also serves as the generator's seed in the tests that use these
            // rows. SMALL's 16 chunks give 16 × 64 = 1024 columns.
            yield return new object[] { (int)MapSize.SMALL, 16 };
            yield return new object[] { (int)MapSize.MEDIUM, 32 };
            yield return new object[] { (int)MapSize.LARGE, 64 };
        }

        private static TerrainGenerator NewGenerator(MapGenType type, int seed, int cols)
        {
            // Any type other than NEW_EARTH gets a Hephaestus generator.
            return type == MapGenType.NEW_EARTH ? (TerrainGenerator)new TG_NewEarth(seed, cols, MAP_ROWS) : new TG_Hephaestus(seed, cols, MAP_ROWS);
        }

        /// <summary>
        /// Generate as Map.Generate runs it: New Earth has the sky cut away by its surface mask,
        /// Hephaestus leaves its sky empty itself.
        /// </summary>
        private static int[,] Terrain(TerrainGenerator generator)
        {
            int[,] mapData = generator.Generate();
            if (generator is TG_NewEarth)
            {
                bool[,] mask = generator.GenerateMapSurfaceMask();
                // GetLength(0) counts rows (y) and GetLength(1) counts columns (x), matching the
                // mask's [y, x] indexing.
                for (int y = 0; y < mapData.GetLength(0); y++)
                    for (int x = 0; x < mapData.GetLength(1); x++)
                        if (!mask[y, x]) mapData[y, x] = 0;
            }
            return mapData;
        }

        private static void AssertNoiseField(Func<double, double, double> noise)
        {
            // A fixed seed of 7 checks the same 20000 points on every run, each coordinate in
            // [-100, 100).
            Random random = new Random(7);
            for (int i = 0; i < 20000; i++)
            {
                double x = random.NextDouble() * 200 - 100, y = random.NextDouble() * 200 - 100;
                double value = noise(x, y);
                Assert.InRange(value, -1.0, 1.0);
                // A step of a thousandth of the lattice moves the value only a little.
                Assert.True(Math.Abs(noise(x + 0.001, y) - value) < 0.02, "jump at " + x + ", " + y);
            }
        }

        [Fact]
        public void PerlinIsSeededBoundedAndContinuousForEveryQuality()
        {
            foreach (NoiseQuality quality in Enum.GetValues(typeof(NoiseQuality)))
            {
                Perlin perlin = new Perlin { Frequency = 0.5, Lacunarity = 2, OctaveCount = 4, Persistence = 0.7, NoiseQuality = quality, Seed = 3 };
                Perlin same = new Perlin { Frequency = 0.5, Lacunarity = 2, OctaveCount = 4, Persistence = 0.7, NoiseQuality = quality, Seed = 3 };
                Perlin other = new Perlin { Frequency = 0.5, Lacunarity = 2, OctaveCount = 4, Persistence = 0.7, NoiseQuality = quality, Seed = 4 };

                Assert.Equal(perlin.GetValue(1.3, 2.7, -5.1), same.GetValue(1.3, 2.7, -5.1));
                Assert.NotEqual(perlin.GetValue(1.3, 2.7, -5.1), other.GetValue(1.3, 2.7, -5.1));
                // z is fixed at 0.5 so the 2D field check can sample the 3D Perlin noise.
                AssertNoiseField((x, y) => perlin.GetValue(x, y, 0.5));
            }
        }

        [Fact]
        public void SimplexNoiseIsSeededBoundedAndContinuousIn2DAnd4D()
        {
            SeededSimplexNoise noise = new SeededSimplexNoise(11);
            SeededSimplexNoise same = new SeededSimplexNoise(11);
            SeededSimplexNoise other = new SeededSimplexNoise(12);

            Assert.Equal(noise.noise(3.3, 4.4), same.noise(3.3, 4.4));
            Assert.Equal(noise.noise(1.1, 2.2, 3.3, 4.4), same.noise(1.1, 2.2, 3.3, 4.4));
            Assert.NotEqual(noise.noise(3.3, 4.4), other.noise(3.3, 4.4));
            Assert.NotEqual(noise.noise(1.1, 2.2, 3.3, 4.4), other.noise(1.1, 2.2, 3.3, 4.4));

            AssertNoiseField(noise.noise);
            // Each 2D point is mapped onto a path through 4D, so the same checks cover the 4D
            // noise.
            AssertNoiseField((x, y) => noise.noise(x, y, x * 0.5 - y, y * 0.3 + 2));
            // The unseeded static noise gets the same bounds and continuity checks.
            AssertNoiseField(SimplexNoise.noise);
        }

        [Fact]
        public void TilingNoiseMeetsItselfAcrossTheMapSeam()
        {
            SeededSimplexNoise noise = new SeededSimplexNoise(5);
            // The two calls differ only in x, 0 against 1024, which equals the size arguments, so
            // a noise that tiles at that period must give the same value at both.
            double left = NoiseUtils.TilingSimplexFBM2D(noise, 1024, 1024, 4, 0.0125, 2, 0.5, 0, 300);
            double right = NoiseUtils.TilingSimplexFBM2D(noise, 1024, 1024, 4, 0.0125, 2, 0.5, 1024, 300);
            // Equal to nine decimal places, which leaves room for floating-point rounding.
            Assert.Equal(left, right, 9);

            // The ground level steps from the last column to the first no more than between any
            // two neighbours.
            int[] heightMap = new TG_NewEarth(5, 1024, MAP_ROWS).GenerateHeightMap(5);
            // x runs from 1 to 1023, so every neighbouring pair inside the map is compared. If no
            // two neighbours differ by more than 3, then the last column and the first may differ
            // by at most 3.
            int largestStep = Enumerable.Range(1, 1023).Max(x => Math.Abs(heightMap[x] - heightMap[x - 1]));
            Assert.True(Math.Abs(heightMap[1023] - heightMap[0]) <= largestStep);
        }

        [Theory]
        [InlineData((int)MapGenType.NEW_EARTH)]
        [InlineData((int)MapGenType.HEPHAESTUS)]
        public void TheSameSeedGivesTheSameTerrainAndAnotherSeedAnother(int genType)
        {
            // The theory data are ints, so they are cast back to the enum here.
            MapGenType type = (MapGenType)genType;
            int[,] terrain = NewGenerator(type, 42, 1024).Generate();
            int[,] same = NewGenerator(type, 42, 1024).Generate();
            int[,] other = NewGenerator(type, 43, 1024).Generate();

            Assert.Equal(terrain, same);
            Assert.NotEqual(terrain, other);
            // The same seed and the same terrain must also place the same ore.
            Assert.Equal(NewGenerator(type, 42, 1024).GenerateOre(terrain), NewGenerator(type, 42, 1024).GenerateOre(same));
        }

        [Theory]
        [MemberData(nameof(MapSizes))]
        public void NewEarthFillsEveryMapSizeWithHillsOfDirtOverStoneAndGraniteWithCaves(int size, int chunksWide)
        {
            // A SMALL map gives 16 × 64 = 1024 columns; size is also passed as the seed.
            int cols = chunksWide * CHUNK_TILES;
            TG_NewEarth generator = new TG_NewEarth(size, cols, MAP_ROWS);
            int[,] terrain = Terrain(generator);
            int[] heightMap = generator.GenerateHeightMap(size);

            Assert.Equal(MAP_ROWS, terrain.GetLength(0));
            Assert.Equal(cols, terrain.GetLength(1));
            for (int x = 0; x < cols; x++)
            {
                Assert.InRange(heightMap[x], TG_NewEarth.AVERAGE_GROUND_LEVEL - TG_NewEarth.HILL_HEIGHT, TG_NewEarth.AVERAGE_GROUND_LEVEL + TG_NewEarth.HILL_HEIGHT);
                // Sky above the ground level, soil on top of it.
                Assert.Equal(0, terrain[heightMap[x] - 1, x]);
                // Tile id 1 is the soil; the row just above it is sky.
                Assert.Equal(1, terrain[heightMap[x], x]);
            }

            AssertCaves(terrain, heightMap);
            int[] ids = terrain.Cast<int>().Distinct().ToArray();
            Assert.Contains((int)TileType.TILE_STONE, ids);
            Assert.Contains((int)TileType.TILE_GRANITE, ids);
            // Granite only below the line where it starts, dirt only near the top.
            for (int x = 0; x < cols; x += 7)
                for (int y = 0; y < MAP_ROWS; y++)
                {
                    if (terrain[y, x] == (int)TileType.TILE_GRANITE) Assert.True(y >= TG_NewEarth.GRANITE_MIN_HEIGHT);
                    // Every seventh column is checked. Dirt may reach no deeper than its depth
                    // plus its variation below the ground level.
                    if (terrain[y, x] == 1) Assert.True(y < heightMap[x] + TG_NewEarth.DIRT_DEPTH + TG_NewEarth.DIRT_DEPTH_VARIATION);
                }
        }

        [Theory]
        [MemberData(nameof(MapSizes))]
        public void HephaestusFillsEveryMapSizeWithBandsOfRockUnderAnEmptySkyWithCaves(int size, int chunksWide)
        {
            int cols = chunksWide * CHUNK_TILES;
            TG_Hephaestus generator = new TG_Hephaestus(size, cols, MAP_ROWS);
            int[,] terrain = Terrain(generator);
            int[] heightMap = generator.GenerateHeightMap(size);

            Assert.Equal(MAP_ROWS, terrain.GetLength(0));
            Assert.Equal(cols, terrain.GetLength(1));
            for (int x = 0; x < cols; x++)
            {
                // Hephaestus has no mask applied, so every row above the ground level must already
                // be empty from Generate itself.
                for (int y = 0; y < heightMap[x]; y++)
                    Assert.Equal(0, terrain[y, x]);
                Assert.NotEqual(0, terrain[heightMap[x], x]);
            }

            AssertCaves(terrain, heightMap);
            int[] ids = terrain.Cast<int>().Distinct().ToArray();
            // Hephaestus places no tile 1, the soil that New Earth puts on top.
            Assert.DoesNotContain(1, ids);
            foreach (TileType rock in new[] { TileType.TILE_STONE, TileType.TILE_SLATE, TileType.TILE_QUARTZITE, TileType.TILE_MARBLE })
                Assert.Contains((int)rock, ids);
        }

        /// <summary>
        /// Tunnels (empty cells) under the ground, and caverns (cave cells, 300) only below the
        /// cavern line.
        /// </summary>
        private static void AssertCaves(int[,] terrain, int[] heightMap)
        {
            int tunnels = 0, caverns = 0;
            for (int x = 0; x < terrain.GetLength(1); x++)
            {
                // At least a third of every column below its ground level is ground.
                int ground = 0;
                // Counting starts at the ground level and goes down to the bottom row. Empty cells
                // and cave cells do not count as ground.
                for (int y = heightMap[x]; y < terrain.GetLength(0); y++)
                    if (terrain[y, x] != 0 && terrain[y, x] != 300) ground++;
                // For example, a ground level of 200 in 1024 rows leaves 824 rows, and 824 / 3 =
                // 274, so at least 275 of them must be ground.
                Assert.True(ground > (terrain.GetLength(0) - heightMap[x]) / 3, "column " + x);

                for (int y = heightMap[x]; y < terrain.GetLength(0); y++)
                {
                    if (terrain[y, x] == 0) tunnels++;
                    if (terrain[y, x] == 300)
                    {
                        caverns++;
                        // y grows downward, so caverns may appear only at or below the cavern
                        // start row.
                        Assert.True(y >= TerrainGenerator.CAVERN_START_HEIGHT);
                    }
                }
            }
            int cells = terrain.Length;
            // The bounds are fractions of the whole grid, sky included. On a 1024 × 1024 map,
            // tunnels must number from 10485 to 209715 and caverns from 10485 to 262144.
            Assert.InRange(tunnels, cells / 100, cells / 5);
            Assert.InRange(caverns, cells / 100, cells / 4);
        }

        [Fact]
        public void OreLiesOnlyInRockAndEveryOreIsFound()
        {
            TG_NewEarth generator = new TG_NewEarth(9, 1024, MAP_ROWS);
            int[,] terrain = Terrain(generator);
            byte[,] ore = generator.GenerateOre(terrain);

            HashSet<byte> found = new HashSet<byte>();
            for (int y = 0; y < MAP_ROWS; y++)
                for (int x = 0; x < 1024; x++)
                {
                    // An ore value of 0 means no ore in that cell.
                    if (ore[y, x] == 0) continue;
                    found.Add(ore[y, x]);
                    // Ore may not sit in an empty cell, on soil or in a cave cell.
                    Assert.DoesNotContain(terrain[y, x], new[] { 0, 1, 300 });
                }

            // GetValue gives the byte form that the ore grid stores.
            foreach (OverlayType oreType in new[] { OverlayType.COPPER_ORE, OverlayType.IRON_ORE, OverlayType.TIN_ORE, OverlayType.SILVER_ORE, OverlayType.ANTHRACITE_ORE })
                Assert.Contains(oreType.GetValue(), found);
        }

        [Fact]
        public void ProcessHeightClearsTheSkyAboveTheGroundLevel()
        {
            TG_Hephaestus generator = new TG_Hephaestus(1, 64, 64);
            int[,] mapData = new int[64, 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    mapData[y, x] = 3;
            // x % 10 repeats the heights 0 to 9 across the 64 columns.
            int[] heightMap = Enumerable.Range(0, 64).Select(x => x % 10).ToArray();

            generator.ProcessHeight(mapData, heightMap);

            for (int x = 0; x < 64; x++)
            {
                // A column of height 0 has no row above it, so only the kept row is checked there.
                // The fill value of 3 shows which cells were cleared to 0 and which were kept.
                if (heightMap[x] > 0) Assert.Equal(0, mapData[heightMap[x] - 1, x]);
                Assert.Equal(3, mapData[heightMap[x], x]);
            }
        }

        [Fact]
        public void NewEarthBackgroundIsDirtThenStoneBehindTheGroundOnly()
        {
            // Both are set up before GenerateBackground, which returns Tile objects.
            MathUtils.Initialize();
            Config.ReadDataFiles();
            TG_NewEarth generator = new TG_NewEarth(3, 256, MAP_ROWS);
            bool[,] mask = generator.GenerateMapSurfaceMask();
            int[] heightMap = generator.GenerateHeightMap(3);

            Tile[,] background = generator.GenerateBackground(mask);

            for (int x = 0; x < 256; x++)
            {
                // Null means no background tile in the sky. Below the ground, the background
                // starts as dirt and ends as stone at the bottom row.
                Assert.Null(background[heightMap[x] - 1, x]);
                Assert.Equal((int)TileType.TILE_DIRT, background[heightMap[x], x].TileID);
                Assert.Equal((int)TileType.TILE_STONE, background[MAP_ROWS - 1, x].TileID);
            }
        }

        [Fact]
        public void HeightGeneratorFillsFromTheSurfaceDownWithGroundOrNothing()
        {
            int[,] grid = new HeightGenerator(8).Generate(256, 300);

            int[] values = grid.Cast<int>().Distinct().ToArray();
            Assert.Contains(0, values);
            Assert.Contains(1, values);
            Assert.All(values, v => Assert.True(v == 0 || v == 1));
            // The grid holds only 0 and 1, and a second generator with the same seed gives the
            // same grid.
            Assert.Equal(grid, new HeightGenerator(8).Generate(256, 300));
        }
    }
}
