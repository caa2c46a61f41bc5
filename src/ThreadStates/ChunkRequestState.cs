/*
 * Carries a chunk location (X, Y) and a world id as three public fields.
 */
namespace SpaceGame.ThreadStates
{
    class ChunkRequestState
    {
        public int chunkLocX;
        public int chunkLocY;
        public int worldId;
    }
}
