using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities
{
    /// <summary>
    /// State of the AI.
    /// </summary>
    enum AIState
    {
        /// <summary>
        /// The AI's behaviour mode, separate from its emotional state.
        /// </summary>
        IDLE, //Docked at the AI unit.
        ANGRY, //An enemy's nearby.
        DEPLOYED, //Not docked at the AI Unit.
        SCARED, //Low health.
        /// <summary>
        /// A creature going about its business; the same state as IDLE.
        /// </summary>
        NORMAL = IDLE
    }
}
