/*
 * Builds a 2D grid of integer cells for the given size. A Perlin value sets the start row of each
 * column, and a second noise source fills that column from the start row down to the last row.
 */
using System;
using System.Linq;

namespace SpaceGame.Generators
{
    class HeightGenerator
    {
        private readonly int _seed;

        private Perlin2 perlin;
        private NoiseGenerator noise;

        private int COLS;
        private int ROWS;

        public HeightGenerator(int seed) {
            _seed = seed;

        }

        /// <summary>
        /// Perlin and noise generators are rebuilt from the seed on every call, so the same seed
        /// and size give the same grid each time.
        /// </summary>
        public int[,] Generate(int cols, int rows) {
            COLS = cols;
            ROWS = rows;

            perlin = new Perlin2(2, 10, 43, _seed);
            noise = new NoiseGenerator(cols, rows, _seed);

            // Indexed [row, column]; cells above each column's start row keep the default 0.
            int[,] backgroundData = new int[rows, cols];


            for (int x = 0; x < COLS; x++) {
                //starting height of the current row/col
                int height = Math.Max((int)Get(x, 1), 0);
                bool hitSurface = true;


                backgroundData[height, x] = 1;

                for (int y = height; y < ROWS; y++) {

                    int heightValue = noise.GetBounded(x, y);
                    if (hitSurface && heightValue != 0) {
                        hitSurface = false;
                    }

                    backgroundData[y, x] = heightValue;
                }
            }
            return backgroundData;
        }
        /// <summary>
        /// Divides by COLS and ROWS so samples inside the grid fall between 0 and 1, and adds a
        /// base offset of 200.
        /// </summary>
        internal float Get(int tX, int tY) {
            return 200 + (1 * perlin.Get((float)tX / (float)COLS, (float)tY / (float)ROWS));
        }
    }
}
