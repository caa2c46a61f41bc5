namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the Kangit currently doing?
    /// </summary>
    enum KangitAction
    {
        /// <summary>
        /// Directional walk and run states plus idle.
        /// </summary>
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        RUN_LEFT,
        RUN_RIGHT
    }
}
