/*
 * Names four status effects, from SPITTER_SPIT 0 to CHARGE_OVER_TIME 3.
 */
namespace SpaceGame.Entities.StatusEffects
{
    enum StatusEffectType
    {
        SPITTER_SPIT, HEAL_OVER_TIME, RESPAWN, CHARGE_OVER_TIME
    }
}
