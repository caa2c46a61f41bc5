using System;

namespace SpaceGame.Utils
{
    /// <summary>
    /// Simplex noise in two and four dimensions. The lattice is shuffled from the seed, so the same
    /// seed always gives the same field and another seed another. Values lie in [-1, 1] and change
    /// smoothly from point to point.
    /// </summary>
    class SeededSimplexNoise
    {
        // Skew and unskew factors between the simplex grid and the square grid.
        private static readonly double F2 = (Math.Sqrt(3.0) - 1.0) / 2.0;
        private static readonly double G2 = (3.0 - Math.Sqrt(3.0)) / 6.0;
        private static readonly double F4 = (Math.Sqrt(5.0) - 1.0) / 4.0;
        private static readonly double G4 = (5.0 - Math.Sqrt(5.0)) / 20.0;

        private static readonly int[][] _grad2 =
        {
            new[] { 1, 1 }, new[] { -1, 1 }, new[] { 1, -1 }, new[] { -1, -1 },
            new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 }
        };

        // The 32 edge midpoints of the 4D hypercube: one coordinate 0, the others +-1.
        private static readonly int[][] _grad4 = BuildGrad4();

        // The shuffled 0..255, repeated once so that indices up to 511 need no wrapping.
        private readonly int[] _perm = new int[512];

        public SeededSimplexNoise(int seed)
        {
            int[] source = new int[256];
            for (int i = 0; i < 256; i++)
            {
                source[i] = i;
            }

            Random random = new Random(seed);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int temp = source[i];
                source[i] = source[j];
                source[j] = temp;
            }

            for (int i = 0; i < 512; i++)
            {
                _perm[i] = source[i & 255];
            }
        }

        public double noise(double x, double y)
        {
            // Find the simplex cell: skew to the square grid, floor, unskew back.
            double s = (x + y) * F2;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            double t = (i + j) * G2;
            double x0 = x - (i - t);
            double y0 = y - (j - t);

            // The cell is split into two triangles along its diagonal.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            double x1 = x0 - i1 + G2;
            double y1 = y0 - j1 + G2;
            double x2 = x0 - 1.0 + 2.0 * G2;
            double y2 = y0 - 1.0 + 2.0 * G2;

            int ii = i & 255;
            int jj = j & 255;

            double n = Corner2(x0, y0, _perm[ii + _perm[jj]])
                     + Corner2(x1, y1, _perm[ii + i1 + _perm[jj + j1]])
                     + Corner2(x2, y2, _perm[ii + 1 + _perm[jj + 1]]);

            return Clamp(n * 70.0);
        }

        public double noise(double x, double y, double z, double w)
        {
            double s = (x + y + z + w) * F4;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            int k = FastFloor(z + s);
            int l = FastFloor(w + s);
            double t = (i + j + k + l) * G4;
            double x0 = x - (i - t);
            double y0 = y - (j - t);
            double z0 = z - (k - t);
            double w0 = w - (l - t);

            // Rank the offsets: the largest coordinate steps first along the simplex's edges.
            int rankX = 0, rankY = 0, rankZ = 0, rankW = 0;
            if (x0 > y0) rankX++; else rankY++;
            if (x0 > z0) rankX++; else rankZ++;
            if (x0 > w0) rankX++; else rankW++;
            if (y0 > z0) rankY++; else rankZ++;
            if (y0 > w0) rankY++; else rankW++;
            if (z0 > w0) rankZ++; else rankW++;

            int i1 = rankX >= 3 ? 1 : 0, j1 = rankY >= 3 ? 1 : 0, k1 = rankZ >= 3 ? 1 : 0, l1 = rankW >= 3 ? 1 : 0;
            int i2 = rankX >= 2 ? 1 : 0, j2 = rankY >= 2 ? 1 : 0, k2 = rankZ >= 2 ? 1 : 0, l2 = rankW >= 2 ? 1 : 0;
            int i3 = rankX >= 1 ? 1 : 0, j3 = rankY >= 1 ? 1 : 0, k3 = rankZ >= 1 ? 1 : 0, l3 = rankW >= 1 ? 1 : 0;

            int ii = i & 255;
            int jj = j & 255;
            int kk = k & 255;
            int ll = l & 255;

            double n = Corner4(x0, y0, z0, w0, Hash4(ii, jj, kk, ll))
                     + Corner4(x0 - i1 + G4, y0 - j1 + G4, z0 - k1 + G4, w0 - l1 + G4, Hash4(ii + i1, jj + j1, kk + k1, ll + l1))
                     + Corner4(x0 - i2 + 2 * G4, y0 - j2 + 2 * G4, z0 - k2 + 2 * G4, w0 - l2 + 2 * G4, Hash4(ii + i2, jj + j2, kk + k2, ll + l2))
                     + Corner4(x0 - i3 + 3 * G4, y0 - j3 + 3 * G4, z0 - k3 + 3 * G4, w0 - l3 + 3 * G4, Hash4(ii + i3, jj + j3, kk + k3, ll + l3))
                     + Corner4(x0 - 1 + 4 * G4, y0 - 1 + 4 * G4, z0 - 1 + 4 * G4, w0 - 1 + 4 * G4, Hash4(ii + 1, jj + 1, kk + 1, ll + 1));

            return Clamp(n * 27.0);
        }

        private int Hash4(int i, int j, int k, int l)
        {
            return _perm[i + _perm[j + _perm[k + _perm[l]]]];
        }

        /// <summary>
        /// A corner's share: its gradient dotted with the offset, fading to 0 at distance 0.5 from
        /// the corner, so the sum is continuous across cells.
        /// </summary>
        private static double Corner2(double x, double y, int hash)
        {
            double t = 0.5 - x * x - y * y;
            if (t <= 0)
            {
                return 0;
            }
            int[] g = _grad2[hash & 7];
            t *= t;
            return t * t * (g[0] * x + g[1] * y);
        }

        private static double Corner4(double x, double y, double z, double w, int hash)
        {
            double t = 0.6 - x * x - y * y - z * z - w * w;
            if (t <= 0)
            {
                return 0;
            }
            int[] g = _grad4[hash & 31];
            t *= t;
            return t * t * (g[0] * x + g[1] * y + g[2] * z + g[3] * w);
        }

        private static int[][] BuildGrad4()
        {
            int[][] grads = new int[32][];
            int n = 0;
            for (int zero = 0; zero < 4; zero++)
            {
                for (int signs = 0; signs < 8; signs++)
                {
                    int[] g = new int[4];
                    int bit = 0;
                    for (int axis = 0; axis < 4; axis++)
                    {
                        if (axis == zero) continue;
                        g[axis] = ((signs >> bit) & 1) == 0 ? 1 : -1;
                        bit++;
                    }
                    grads[n++] = g;
                }
            }
            return grads;
        }

        private static int FastFloor(double v)
        {
            int i = (int)v;
            return v < i ? i - 1 : i;
        }

        private static double Clamp(double v)
        {
            return v < -1 ? -1 : (v > 1 ? 1 : v);
        }
    }
}
