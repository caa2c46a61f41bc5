namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the Chicken currently doing?
    /// </summary>
    enum ChickenAction
    {
        /// <summary>
        /// One action at a time drives the chicken's animation and movement.
        /// </summary>
        WALK_LEFT,
        WALK_RIGHT,
        PECK,
        ROOST,
        SCRATCH,
        LAY_EGG,
        STAND
    }
}
