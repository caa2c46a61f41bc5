using SpaceGame.Types;

namespace SpaceGame.Generators
{
    /// <summary>
    /// Byte values a terrain generator writes into its ore map. Map.ProcessTiles turns each one
    /// into the tile's OverlayType, so these are the overlay type values.
    /// </summary>
    static class OreValues
    {
        public static readonly byte NONE = OverlayType.NULL.GetValue();
    }
}
