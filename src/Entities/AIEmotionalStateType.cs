namespace SpaceGame.Entities
{
    /// <summary>
    /// Emotional state of the AI.
    /// </summary>
    enum AIEmotionalStateType
    {
        /// <summary>
        /// NULL marks no emotional state.
        /// </summary>
        NULL,
        AI_ANGRY,
        AI_CONFUSED,
        AI_DISABLED,
        AI_DISTRESSED,
        AI_HAPPY,
        AI_JOYOUS,
        AI_NORMAL,
        AI_SAD,
        /// <summary>
        /// Kept in this order; values are positional.
        /// </summary>
        AI_PUFFY
    }
}
