
/*
 * Carries the name, size and generation type chosen for a new map together as one object.
 */
namespace SpaceGame.States.MapLoadingStateStuff
{
    class CreateNewMapState
    {
        public string _mapName;
        public MapGenType _worldGenType;
        public MapSize _mapSize;
        
        public CreateNewMapState(string mapName, MapSize mapSize, MapGenType worldGenType)
        {
            _mapName = mapName;
            _mapSize = mapSize;
            _worldGenType = worldGenType;
        }
    }
}
