/*
 * Names a springtail's walk left, walk right and stand, numbered 0 to 2.
 */
namespace SpaceGame.Entities
{
    enum SpringtailAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND
    }
}
