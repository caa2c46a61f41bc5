namespace SpaceGame.Utils
{
    /// <summary>
    /// Simplex noise without a seed of its own: always the same field, in [-1, 1].
    /// </summary>
    static class SimplexNoise
    {
        private static readonly SeededSimplexNoise _noise = new SeededSimplexNoise(0);

        public static double noise(double x, double y)
        {
            return _noise.noise(x, y);
        }
    }
}
