// Stand-in for the ProjectMercury particle engine (README, stubs/): how an emitter's particles
// are blended when drawn.
namespace ProjectMercury.Emitters
{
    public enum EmitterBlendMode
    {
        Alpha,
        Additive,

        /// <summary>
        /// Meant for a light map; the game's renderer skips these emitters.
        /// </summary>
        LightMap
    }
}
