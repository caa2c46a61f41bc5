/*
 * Names a POPPER's walk, stand and pop actions, numbered 0 to 3.
 */
namespace SpaceGame.Entities
{
    enum PopperAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        POP
    }
}
