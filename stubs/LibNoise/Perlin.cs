// Stand-in for the LibNoise coherent noise library (README, stubs/): fractal gradient noise. It
// sums OctaveCount layers of lattice gradient noise; each layer has Lacunarity times the frequency
// of the one before and Persistence times its weight.
using System;

namespace LibNoise
{
    public class Perlin
    {
        public double Frequency { get; set; } = 1.0;
        public double Lacunarity { get; set; } = 2.0;
        public int OctaveCount { get; set; } = 6;
        public double Persistence { get; set; } = 0.5;
        public NoiseQuality NoiseQuality { get; set; } = NoiseQuality.Standard;
        public int Seed { get; set; } = 0;

        /// <summary>
        /// The noise at a point, in [-1, 1]. The same settings and seed always give the same value,
        /// and nearby points give nearby values.
        /// </summary>
        public double GetValue(double x, double y, double z)
        {
            x *= Frequency;
            y *= Frequency;
            z *= Frequency;

            double sum = 0;
            double weightSum = 0;
            double weight = 1;

            for (int octave = 0; octave < OctaveCount; octave++)
            {
                // Each layer gets its own lattice, so the layers don't line up.
                sum += GradientNoise(x, y, z, Seed + octave) * weight;
                weightSum += weight;

                x *= Lacunarity;
                y *= Lacunarity;
                z *= Lacunarity;
                weight *= Persistence;
            }

            if (weightSum == 0)
            {
                return 0;
            }

            // Dividing by the sum of the weights keeps the total within the range of one layer.
            return Math.Clamp(sum / weightSum, -1.0, 1.0);
        }

        /// <summary>
        /// One layer: each lattice corner has a gradient picked by hashing the corner and the
        /// seed; the value is the blend of the corners' gradients dotted with the offsets to them.
        /// </summary>
        private double GradientNoise(double x, double y, double z, int seed)
        {
            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            int z0 = (int)Math.Floor(z);

            double fx = x - x0;
            double fy = y - y0;
            double fz = z - z0;

            double sx = Blend(fx);
            double sy = Blend(fy);
            double sz = Blend(fz);

            double c000 = CornerValue(x0, y0, z0, fx, fy, fz, seed);
            double c100 = CornerValue(x0 + 1, y0, z0, fx - 1, fy, fz, seed);
            double c010 = CornerValue(x0, y0 + 1, z0, fx, fy - 1, fz, seed);
            double c110 = CornerValue(x0 + 1, y0 + 1, z0, fx - 1, fy - 1, fz, seed);
            double c001 = CornerValue(x0, y0, z0 + 1, fx, fy, fz - 1, seed);
            double c101 = CornerValue(x0 + 1, y0, z0 + 1, fx - 1, fy, fz - 1, seed);
            double c011 = CornerValue(x0, y0 + 1, z0 + 1, fx, fy - 1, fz - 1, seed);
            double c111 = CornerValue(x0 + 1, y0 + 1, z0 + 1, fx - 1, fy - 1, fz - 1, seed);

            double y0z0 = Lerp(c000, c100, sx);
            double y1z0 = Lerp(c010, c110, sx);
            double y0z1 = Lerp(c001, c101, sx);
            double y1z1 = Lerp(c011, c111, sx);

            double z0v = Lerp(y0z0, y1z0, sy);
            double z1v = Lerp(y0z1, y1z1, sy);

            return Lerp(z0v, z1v, sz);
        }

        /// <summary>
        /// Dot product of the corner's gradient, one of the twelve cube edge directions, with the
        /// offset from the corner.
        /// </summary>
        private static double CornerValue(int cx, int cy, int cz, double dx, double dy, double dz, int seed)
        {
            switch (Hash(cx, cy, cz, seed) % 12)
            {
                case 0: return dx + dy;
                case 1: return -dx + dy;
                case 2: return dx - dy;
                case 3: return -dx - dy;
                case 4: return dx + dz;
                case 5: return -dx + dz;
                case 6: return dx - dz;
                case 7: return -dx - dz;
                case 8: return dy + dz;
                case 9: return -dy + dz;
                case 10: return dy - dz;
                default: return -dy - dz;
            }
        }

        private static uint Hash(int x, int y, int z, int seed)
        {
            unchecked
            {
                uint h = ((uint)x * 0x8DA6B343u) ^ ((uint)y * 0xD8163841u) ^ ((uint)z * 0xCB1AB31Fu) ^ ((uint)seed * 0x9E3779B9u);
                h ^= h >> 16;
                h *= 0x7FEB352Du;
                h ^= h >> 15;
                h *= 0x846CA68Bu;
                h ^= h >> 16;
                return h;
            }
        }

        private double Blend(double t)
        {
            switch (NoiseQuality)
            {
                case NoiseQuality.Low:
                    return t;
                case NoiseQuality.Standard:
                    return t * t * (3 - 2 * t);
                default:
                    return t * t * t * (t * (t * 6 - 15) + 10);
            }
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }
    }
}
