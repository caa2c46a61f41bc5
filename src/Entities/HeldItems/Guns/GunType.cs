/*
 * Names three gun kinds: FLARE_GUN 0, PULSE_RIFLE 1, WRIST_LASER 2.
 */
namespace SpaceGame.Entities.HeldItems.Guns
{
    enum GunType
    {
        FLARE_GUN,
        PULSE_RIFLE,
        WRIST_LASER
    }
}
