namespace SpaceGame.Utils
{
    class NoiseUtils
    {
        /// <summary>
        /// Sums octaves of simplex noise. The first octave's amplitude is persistence, not 1, so
        /// with persistence 0.5 the weights are 0.5, 0.25 and so on.
        /// </summary>
        public static double SimplexFBM2D(int octaves, double frequency, double lacunarity, double persistence, double x, double y)
        {   
            //My approach to simple FBM
            double fractal = 0;

            double amp = persistence;

            for(int i = 0; i < octaves; i++)
            {
                //Add the noisefield
                fractal += SimplexNoise.noise(x * frequency, y * frequency) * amp;

                //Increment
                frequency *= lacunarity;
                amp *= persistence;
            }
            return fractal;
        }


        public static double SimplexFBM4D(SeededSimplexNoise simplexNoise, int octaves, double frequency, double lacunarity, double persistence, double x, double y, double z, double w)
        {
            //My approach to simple FBM
            double fractal = 0;

            double amp = persistence;

            for (int i = 0; i < octaves; i++)
            {
                //Add the noisefield
                fractal += simplexNoise.noise(x * frequency, y * frequency, z * frequency, w * frequency) * amp;

                //Increment
                frequency *= lacunarity;
                amp *= persistence;
            }
            return fractal;
        }

        /// <summary>
        /// Maps x and y onto two circles in 4D noise space, so the result wraps seamlessly every
        /// mapWidth along x and every mapHeight along y.
        /// </summary>
        public static double TilingSimplexFBM2D(SeededSimplexNoise seededSimplexNoise, int mapWidth, int mapHeight,  int octaves, double frequency, double lacunarity, double persistence, double x, double y)
        {
            double xV1, xV2, xV3, xV4;

            //Fit it in the world
            double wnx = (double)x / mapWidth;
            // Y is divided by mapHeight, so Y wraps every mapHeight.
            double wny = (double)y / mapHeight;

            // A circle radius of mapWidth / 2π (mapHeight / 2π for Y) keeps the circumference at
            // the map size, so noise detail along the map stays at about one unit per tile.
            xV1 = System.Math.Cos(wnx * 2 * System.Math.PI) * (mapWidth) / (2 * System.Math.PI);
            xV2 = System.Math.Cos(wny * 2 * System.Math.PI) * (mapHeight) / (2 * System.Math.PI);
            xV3 = System.Math.Sin(wnx * 2 * System.Math.PI) * (mapWidth) / (2 * System.Math.PI);
            xV4 = System.Math.Sin(wny * 2 * System.Math.PI) * (mapHeight) / (2 * System.Math.PI);

            return SimplexFBM4D(seededSimplexNoise, octaves, frequency, lacunarity, persistence, xV1, xV2, xV3, xV4);
        }
    }
}
