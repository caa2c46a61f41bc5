/*
 * Shared random generator plus small numeric helpers for interpolation, clamping, smoothing, dot
 * products and wrapping values into a range.
 */
using System;
using Microsoft.Xna.Framework;

namespace SpaceGame.Utils
{
    class MathUtils
    {
        /// <summary>
        /// Null until Initialize runs; RandomFloat and every caller that draws random numbers
        /// depend on Initialize being called first.
        /// </summary>
        public static Random random { get; private set; }

        public static void Initialize()
        {
            MathUtils.random = new Random();
        }

        /// <summary>
        /// Linearly interpolate between <paramref name="a"/> and <paramref name="b"/>.
        /// </summary>
        public static float lerp(float w, float a, float b)
        {
            // A w of 0 gives a and a w of 1 gives b; w = 0.25 between 10 and 20 gives 12.5. A w
            // outside 0 to 1 extrapolates.
            return (a + w * (b - a));
        }

        public static float RandomFloat(float min, float max)
        {
            return (float)(random.NextDouble() * (max - min) + min);
        }

        public static byte ClampIntToByte(int val)
        {
            // Saturates instead of wrapping: 300 becomes 255 and -4 becomes 0.
            if (val > 255)
            {
                val = 255;
            }
            if (val < 0)
            {
                val = 0;
            }
            return (byte)val;
        }
        
        public static float sCurve(float t)
        {
            // Smoothstep polynomial 3t² - 2t³: 0 gives 0, 0.25 gives 0.15625, 0.5 gives 0.5 and 1
            // gives 1.
            return t * t * (3 - 2 * t);
        }

        public static float at2(float rx, float ry, ref Vector2 q)
        {
            // Dot product of (rx, ry) with q.
            return rx * q.X + ry * q.Y;
        }

        public static float at3(float rx, float ry, float rz, ref Vector3 q)
        {
            return rx * q.X + ry * q.Y + rz * q.Z;
        }

        public static int LoopInt(int maxVal, int curVal)
        {
            // Wraps with a single add or subtract, so the input has to lie within one maxVal of
            // the range. With maxVal 100, -5 gives 95 and 105 gives 5, but 250 gives 150.
            if (curVal < 0)
            {
                curVal += maxVal;
            }
            else if (curVal >= maxVal)
            {
                curVal -= maxVal;
            }

            return curVal;
        }

        public static float LoopFloat(float maxVal, float curVal)
        {
            if (curVal < 0)
            {
                curVal += maxVal;
            }
            else if (curVal >= maxVal)
            {
                curVal -= maxVal;
            }

            return curVal;
        }

    }
}
