namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the Deer currently doing?
    /// </summary>
    enum DeerAction
    {
        /// <summary>
        /// Current deer behaviour; RUN and SPOOK are the fleeing states.
        /// </summary>
        STAND,
        WALK_LEFT,
        WALK_RIGHT,
        EAT,
        RUN_LEFT,
        RUN_RIGHT,
        SPOOK
    }
}
