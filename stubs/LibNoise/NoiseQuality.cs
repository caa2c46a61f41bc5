// Stand-in for the LibNoise coherent noise library (README, stubs/): how smoothly the noise
// blends between the points of its lattice.
namespace LibNoise
{
    public enum NoiseQuality
    {
        /// <summary>
        /// Straight-line blend: fastest, with visible creases at the lattice lines.
        /// </summary>
        Low,

        /// <summary>
        /// Cubic blend: smooth values, creases in the slope.
        /// </summary>
        Standard,

        /// <summary>
        /// Quintic blend: smooth values and slopes.
        /// </summary>
        High
    }
}
