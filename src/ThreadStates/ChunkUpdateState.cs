/*
 * Pairs a universe name with a list of chunks in one object, so both travel together as a single
 * argument.
 */
using System.Collections.Generic;

namespace SpaceGame.ThreadStates
{
    class ChunkUpdateState
    {
        public string _universeName;
        public List<Chunk> _chunks;

        public ChunkUpdateState(string universeName, List<Chunk> chunks)
        {
            this._universeName = universeName;
            this._chunks = chunks;
        }
    }
}
