/*
 * Names a SPITTER's moves, numbered 0 to 12. These include deploy and spit steps and facing left
 * or right while deployed.
 */
namespace SpaceGame.Entities
{
    enum SpitterAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        STATE_CHANGE_ANGRY,
        STATE_CHANGE_IDLE,
        STAND_FACE_LEFT,
        STAND_FACE_RIGHT,
        ATTACK_LEFT,
        ATTACK_RIGHT,
        DEPLOY,
        SPIT,
        DEPLOYED_FACE_LEFT,
        DEPLOYED_FACE_RIGHT
    }
}
