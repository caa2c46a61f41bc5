namespace BloomPostprocess
{
    /// <summary>
    /// Preset values for the blur and bloom post-process. GameState reads BlurAmount of the first
    /// preset to weight the Gaussian blur taps it sets on the GaussianBlur effect.
    /// </summary>
    class BloomSettings
    {
        /// <summary>
        /// Standard deviation of the Gaussian, in taps: larger values spread the blur further.
        /// </summary>
        public readonly float BlurAmount;

        public BloomSettings(float blurAmount)
        {
            BlurAmount = blurAmount;
        }

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(4),
        };
    }
}
