/*
 * Bundles the chunks awaiting a static lighting refresh with the static light sources to use. The
 * constructor and setters keep the caller's list references rather than copies.
 * AddChunkToUpdateStaticLighting therefore grows the very list the caller passed, and throws if
 * that list is null.
 */
using System.Collections.Generic;
using SpaceGame.Entities;

namespace SpaceGame.ThreadStates {
    class StaticLightingRefreshState {

        private List<Chunk> _chunksToUpdate;
        private List<StaticLightSource> _staticLightSources;

        public StaticLightingRefreshState(List<Chunk> chunksToUpdateStaticLighting, List<StaticLightSource> staticLightSources) {
            _chunksToUpdate = chunksToUpdateStaticLighting;
            _staticLightSources = staticLightSources;
        }

        public void AddChunkToUpdateStaticLighting(Chunk chunk) {
            _chunksToUpdate.Add(chunk);
        }

        public List<Chunk> ChunksToUpdateStaticLighting {
            get { return _chunksToUpdate; }
            set { _chunksToUpdate = value; }
        }

        public List<StaticLightSource> StaticLightSources {
            get {
                return _staticLightSources;
            }
            set {
                _staticLightSources = value;
            }
        }
    }
}
