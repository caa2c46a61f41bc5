/*
 * Names the one living-entity action, JUMP, whose value is 0.
 */
namespace SpaceGame.Entities
{
    enum LivingEntityAction
    {
        JUMP
    }
}
