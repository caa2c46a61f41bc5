/*
 * Names a PUNCHER's moves, numbered 0 to 12: walking, facing, state changes, and punches aimed
 * forward, up or down on each side.
 */
namespace SpaceGame.Entities
{
    enum PuncherAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        STATE_CHANGE_ANGRY,
        STATE_CHANGE_IDLE,
        STAND_FACE_LEFT,
        STAND_FACE_RIGHT,
        PUNCH_LEFT_FORWARD,
        PUNCH_LEFT_UP,
        PUNCH_LEFT_DOWN,
        PUNCH_RIGHT_FORWARD,
        PUNCH_RIGHT_UP,
        PUNCH_RIGHT_DOWN
    }
}
