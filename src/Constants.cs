/*
 * Holds shared numeric constants as static readonly fields: three integer values and a float
 * epsilon.
 */
namespace SpaceGame
{
    public static class Constants
    {

        public static readonly int PRIME_1 = unchecked((int)73856093);
        public static readonly int PRIME_2 = unchecked((int)19349663);
        public static readonly int PRIME_3 = unchecked((int)83492791);

        /// <summary>
        /// Equals 2^-23, the gap between 1.0f and the next larger single-precision value.
        /// </summary>
        public static readonly float FLOAT_EPSILON = 1.19209290E-07F;

    }
}
