namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the hog currently doing?
    /// </summary>
    enum HogAction
    {
        /// <summary>
        /// Directional walk, attack and run states for the hog.
        /// </summary>
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        ATTACK_LEFT,
        ATTACK_RIGHT,
        RUN_LEFT,
        RUN_RIGHT

    }
}
