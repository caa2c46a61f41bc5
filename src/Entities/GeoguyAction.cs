namespace SpaceGame.Entities
{
    /// <summary>
    /// What is the Geoguy currently doing?
    /// </summary>
    enum GeoguyAction
    {
        WALK_LEFT,
        WALK_RIGHT,
        STAND,
        STATE_CHANGE_ANGRY,
        STATE_CHANGE_IDLE,
        STAND_FACE_LEFT,
        STAND_FACE_RIGHT,
        /// <summary>
        /// The smash actions name both the arm used and the facing direction.
        /// </summary>
        LEFTARM_SMASH_LEFT,
        LEFTARM_SMASH_RIGHT,
        RIGHTARM_SMASH_LEFT,
        RIGHTARM_SMASH_RIGHT,
    }
}
