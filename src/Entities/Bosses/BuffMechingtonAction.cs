/*
 * Names the BuffMechington boss's moves, numbered 0 to 12: walking, facing, state changes, and
 * left and right beam and peck attacks.
 */
namespace SpaceGame.Entities.Bosses
{
    enum BuffMechingtonAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        STATE_CHANGE_ANGRY,
        STATE_CHANGE_IDLE,
        STAND_FACE_LEFT,
        STAND_FACE_RIGHT,
        ATTACK_BEAM_TARGET_LEFT,
        ATTACK_BEAM_EXPLOSION_LEFT,
        ATTACK_BEAM_TARGET_RIGHT,
        ATTACK_BEAM_EXPLOSION_RIGHT,
        ATTACK_PECK_LEFT,
        ATTACK_PECK_RIGHT
    }
}
