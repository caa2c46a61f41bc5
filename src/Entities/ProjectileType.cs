/*
 * Names six projectile kinds, from BULLET 0 to POPPER_PELLET 5.
 */
namespace SpaceGame.Entities
{
    enum ProjectileType
    {
        BULLET,
        FLARE,
        EAT_IT_FLARE,
        ARROW,
        ROUND_9MM,
        POPPER_PELLET
    }
}
