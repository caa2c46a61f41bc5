/*
 * Produces seeded, repeatable 2D fractal gradient noise. Get scales the point by the frequency and
 * sums several noise2 samples, doubling the coordinates and halving the amplitude each octave. The
 * permutation and gradient tables are built lazily on the first noise call from a Random seeded
 * with the constructor's seed, so instances with equal settings give equal values. The noise
 * methods map a coordinate to a lattice cell and its neighbor, then blend the gradient
 * contributions with s-curve weights.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame.Generators {
    public class Perlin2 {
        private const int SAMPLE_SIZE = 1024;

        private System.Random _rand;

        /// <summary>
        /// The tables are 2*1024+2 long. Initialize fills the first 1024 entries and copies the
        /// first 1026 into the upper part, so p[p[bx] + by] with both indices up to 1023 reaches at
        /// most index 2046.
        /// </summary>
        private int[] p = new int[SAMPLE_SIZE + SAMPLE_SIZE + 2];
        private Vector3[] g3 = new Vector3[SAMPLE_SIZE + SAMPLE_SIZE + 2];
        private Vector2[] g2 = new Vector2[SAMPLE_SIZE + SAMPLE_SIZE + 2];
        private float[] g1 = new float[SAMPLE_SIZE + SAMPLE_SIZE + 2];

        /// <summary>
        /// Stays true until the first noise call seeds _rand and builds the tables.
        /// </summary>
        private bool _mStart;
        private readonly int _mOctaves;
        private readonly float _mFrequency;
        private readonly float _mAmplitude;
        private readonly int _mSeed;

        /// <summary>
        /// Only stores the settings; the tables are built on the first sample, not here.
        /// </summary>
        public Perlin2(int octaves, float freq, float amp, int seed) {
            _mOctaves = octaves;
            _mFrequency = freq;
            _mAmplitude = amp;
            _mSeed = seed;
            _mStart = true;
        }

        /// <summary>
        /// Must run once, after _rand is seeded; it is called lazily by whichever noise method runs
        /// first.
        /// </summary>
        private void Initialize() {
            int i;

            // Create an array of random gradient vectors 
            for (i = 0; i < SAMPLE_SIZE; i++) {
                p[i] = i;

                // Next() % 2048 gives 0..2047; subtracting 1024 and dividing by 1024 yields a
                // value from -1 to 1023/1024, e.g. 1536 gives 0.5.
                g1[i] = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);

                g2[i].X = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);
                g2[i].Y = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);
                // Scales each 2D gradient to unit length so that only its direction matters.
                g2[i].Normalize();

                g3[i].X = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);
                g3[i].Y = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);
                g3[i].Z = (float)(((_rand.Next() % (SAMPLE_SIZE + SAMPLE_SIZE)) - SAMPLE_SIZE) / (float)SAMPLE_SIZE);
                g3[i].Normalize();
            }

            // Perform a random permutation of the first half of the sample set
            while (--i != 0) {
                int l = p[i];
                int k = _rand.Next() % SAMPLE_SIZE;
                p[i] = p[k];
                p[k] = l;
            }

            // Extend g, p, and g arrays to avoid buffer overflows
            for (i = 0; i < SAMPLE_SIZE + 2; i++) {
                p[SAMPLE_SIZE + i] = p[i];
                g1[SAMPLE_SIZE + i] = g1[i];
                g2[SAMPLE_SIZE + i] = g2[i];
                g3[SAMPLE_SIZE + i] = g3[i];
            }
        }

        private float noise1(float arg) {
            int bx0, bx1;
            float rx0, rx1;

            float vec = arg;

            // Seeds and builds the tables on first use, so the sequence depends only on _mSeed.
            if (_mStart) {
                _rand = new Random(_mSeed);
                _mStart = false;
                Initialize();
            }

            setup(ref vec, out bx0, out bx1, out rx0, out rx1);

            var sx = MathUtils.sCurve(rx0);
            var u = rx0 * g1[p[bx0]];
            var v = rx1 * g1[p[bx1]];

            return MathUtils.lerp(sx, u, v);
        }

        /// <summary>
        /// Returns the unclamped octave sum at (x, y).
        /// </summary>
        public float Get(float x, float y) {
            Vector2 temp;
            temp.X = x;
            temp.Y = y;
            return perlin_noise_2D(temp);
        }

        private float perlin_noise_2D(Vector2 vec) {
            var terms = this._mOctaves;
            var amplitude = this._mAmplitude;
            float result = 0.0f;

            vec.X = vec.X * this._mFrequency;
            vec.Y = vec.Y * this._mFrequency;

            // E.g. octaves 3, amplitude 1, frequency 0.01 and x = 100 sample x = 1, 2, 4 with
            // weights 1, 0.5, 0.25; zero octaves returns 0.
            for (var i = 0; i < terms; i++) {
                result += noise2(vec) * amplitude;

                vec.X = vec.X * 2;
                vec.Y = vec.Y * 2;
                amplitude *= 0.5f;
            }

            return result;
        }

        /// <summary>
        /// E.g. vec 2.3 gives bx0 2, bx1 3, rx0 0.3, rx1 -0.7; vec -0.25 gives bx0 1023, bx1 0 and
        /// rx0 0.75, because adding N makes the truncation act as a floor.
        /// </summary>
        private static void setup(ref float vec, out int bx0, out int bx1, out float rx0, out float rx1) {
            // Setup bit shifting to avoid overflow
            bx0 = ((int)(vec + N)) & BM;
            bx1 = (bx0 + 1) & BM;

            // Setup real value
            rx0 = vec + N - (int)(vec + N);
            rx1 = rx0 - 1;
        }

        /// <summary>
        /// Does the same per-axis cell and offset split as setup, for X and Y.
        /// </summary>
        private static void setup2(ref Vector2 vec, out int bx0, out int bx1, out int by0, out int by1, out float rx0, out float rx1, out float ry0, out float ry1) {
            // Setup bit shifting to avoid overflow
            bx0 = ((int)(vec.X + N)) & BM;
            bx1 = (bx0 + 1) & BM;

            // Setup real value
            rx0 = vec.X + N - (int)(vec.X + N);
            rx1 = rx0 - 1;

            // Setup bit shifting to avoid overflow
            by0 = ((int)(vec.Y + N)) & BM;
            by1 = (by0 + 1) & BM;

            // Setup real value
            ry0 = vec.Y + N - (int)(vec.Y + N);
            ry1 = ry0 - 1;
        }

        private static void setup3(ref Vector3 vec, out int bx0, out int bx1, out int by0, out int by1, out int bz0, out int bz1, out float rx0, out float rx1, out float ry0, out float ry1, out float rz0, out float rz1) {
            // Setup bit shifting to avoid overflow
            bx0 = ((int)(vec.X + N)) & BM;
            bx1 = (bx0 + 1) & BM;

            // Setup real value
            rx0 = vec.X + N - (int)(vec.X + N);
            rx1 = rx0 - 1;

            // Setup bit shifting to avoid overflow
            by0 = ((int)(vec.Y + N)) & BM;
            by1 = (by0 + 1) & BM;

            // Setup real value
            ry0 = vec.Y + N - (int)(vec.Y + N);
            ry1 = ry0 - 1;

            // Setup bit shifting to avoid overflow
            bz0 = ((int)(vec.Z + N)) & BM;
            bz1 = (by0 + 1) & BM;

            // Setup real value
            rz0 = vec.Y + N - (int)(vec.Y + N);
            rz1 = ry0 - 1;
        }

        private float noise2(Vector2 vec) {
            int bx0, bx1, by0, by1, b00, b10, b01, b11;
            float rx0, rx1, ry0, ry1;

            Vector2 q;

            if (_mStart) {
                _rand = new Random(_mSeed);
                _mStart = false;
                Initialize();
            }

            setup2(ref vec, out bx0, out bx1, out by0, out by1, out rx0, out rx1, out ry0, out ry1);

            // Index Into Permutation Table To Get Random Vectors
            int i = p[bx0];
            int j = p[bx1];

            b00 = p[i + by0];
            b10 = p[j + by0];
            b01 = p[i + by1];
            b11 = p[j + by1];

            // Eased weights from the fractional position within the cell, used to blend the
            // corners.
            float sx = MathUtils.sCurve(rx0);
            float sy = MathUtils.sCurve(ry0);

            q = g2[b00];
            float u = MathUtils.at2(rx0, ry0, ref q);
            q = g2[b10];
            float v = MathUtils.at2(rx1, ry0, ref q);
            // Blends the two lower corners along x; the two upper corners are blended the same way
            // next.
            float a = MathUtils.lerp(sx, u, v);

            q = g2[b01];
            u = MathUtils.at2(rx0, ry1, ref q);
            q = g2[b11];
            v = MathUtils.at2(rx1, ry1, ref q);
            float b = MathUtils.lerp(sx, u, v);

            // Blends the two x-blended rows by the eased y weight.
            return MathUtils.lerp(sy, a, b);
        }

        private float noise3(Vector3 vec) {
            int bx0, bx1, by0, by1, bz0, bz1, b00, b10, b01, b11;
            float rx0, rx1, ry0, ry1, rz0, rz1;

            if (_mStart) {
                _rand = new Random(_mSeed);
                _mStart = false;
                Initialize();
            }

            setup3(ref vec, out bx0, out bx1, out by0, out by1, out bz0, out bz1, out rx0, out rx1, out ry0, out ry1, out rz0, out rz1);

            // Index Into Permutation Table To Get Random Vectors
            int i = p[bx0];
            int j = p[bx1];

            b00 = p[i + by0];
            b10 = p[j + by0];
            b01 = p[i + by1];
            b11 = p[j + by1];

            float sx = MathUtils.sCurve(rx0);
            float sy = MathUtils.sCurve(ry0);
            float sz = MathUtils.sCurve(rz0);

            var q = g3[b00 + bz0];
            float u = MathUtils.at3(rx0, ry0, rz0, ref q);
            q = g3[b10 + bz0];
            float v = MathUtils.at3(rx1, ry0, rz0, ref q);

            // Linear Interpolate
            float a = MathUtils.lerp(sx, u, v);

            q = g3[b01 + bz0];
            u = MathUtils.at3(rx1, ry0, rz0, ref q);
            q = g3[b11 + bz0];
            v = MathUtils.at3(rx1, ry0, rz0, ref q);
            float b = MathUtils.lerp(sx, u, v);

            // Linear Interpolate
            float c = MathUtils.lerp(sy, a, b);

            q = g3[b00 + bz1];
            u = MathUtils.at3(rx1, ry0, rz0, ref q);
            q = g3[b10 + bz1];
            v = MathUtils.at3(rx1, ry0, rz0, ref q);
            a = MathUtils.lerp(sx, u, v);

            q = g3[b01 + bz1];
            u = MathUtils.at3(rx1, ry0, rz0, ref q);
            q = g3[b11 + bz1];
            v = MathUtils.at3(rx1, ry0, rz0, ref q);
            b = MathUtils.lerp(sx, u, v);

            // Linear Interpolate
            float d = MathUtils.lerp(sy, a, b);

            return MathUtils.lerp(sz, c, d);
        }

        // Used for noise function
        private const int B = 1024;
        /// <summary>
        /// Equals B - 1, so masking with it wraps a non-negative index into 0..1023, like modulo
        /// 1024.
        /// </summary>
        private const int BM = 1023;
        /// <summary>
        /// Added before truncating so that inputs above -4096 stay positive; since it is a multiple
        /// of 1024, the masked cell index is unchanged for non-negative inputs.
        /// </summary>
        private const int N = 4096;
        private const int NP = 12;
        private const int NM = 4095;
    }
}
