/*
 * Effect kinds, with NULL as zero and one potion effect.
 */
namespace SpaceGame.Effects
{
    enum EffectType
    {
        NULL,
        POTION_EFFECT_SPIKE
    }
}
