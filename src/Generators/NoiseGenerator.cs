using SpaceGame.Utils;

namespace SpaceGame.Generators
{
    /// <summary>
    /// A cols by rows field of simplex noise that loops across the width like the map, bounded to
    /// the two tile values: 1 (ground) where the noise is at or above 0, 0 (empty) below.
    /// </summary>
    class NoiseGenerator
    {
        private readonly int _cols;
        private readonly int _rows;
        private readonly SeededSimplexNoise _noise;

        public NoiseGenerator(int cols, int rows, int seed)
        {
            _cols = cols;
            _rows = rows;
            _noise = new SeededSimplexNoise(seed);
        }

        public int GetBounded(int x, int y)
        {
            double value = NoiseUtils.TilingSimplexFBM2D(_noise, _cols, _rows, 4, 0.05, 2, 0.5, x, y);

            return value >= 0 ? 1 : 0;
        }
    }
}
