/*
 * Bundles a map's generation type, size, universe name and map name into one object with public
 * fields.
 */
namespace SpaceGame.Maps
{
    class MapData
    {
        public MapGenType _mapGenType;
        public MapSize _mapSize;
        public string _mapName;
        public string _universeName;

        /// <summary>
        /// Copies each argument into its field unchanged, without checking for null or empty names.
        /// </summary>
        public MapData(MapGenType mapGenType, MapSize mapSize, string universeName, string mapName){
            _mapGenType = mapGenType;
            _mapSize = mapSize;
            _universeName = universeName;
            _mapName = mapName;
        }
    }
}
