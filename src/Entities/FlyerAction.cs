namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the Flyer currently doing?
    /// </summary>
    enum FlyerAction
    {
        /// <summary>
        /// Current flying behaviour; DIVE is the attack move.
        /// </summary>
        FLY_IN_DIRECTION,
        HOVER,
        DIVE
    }
}
