/*
 * Holds one bush type's definition in public fields that the constructor sets once. These are its
 * id and name, leaf cluster data and small, medium and large trunk data. It also keeps item type
 * ids for its seed, fruit and seedling, and minimum and maximum grow times in seconds for the bush
 * and its seedling. The lists are stored as the references passed in, so the caller and this
 * object share the same list instances.
 */
using System.Collections.Generic;
using SpaceGame.XML;

namespace SignsOfLife.XML
{
    class BushData
    {
        public int _id;
        public string _name;
        public List<BushLeafClusterData> _leafClusterDatas;
        public List<BushTrunkData> _smallTrunkDatas;
        public List<BushTrunkData> _mediumTrunkDatas;
        public List<BushTrunkData> _largeTrunkDatas;
        public int _seedItemTypeID;
        public int _fruitItemTypeID;
        public int _minGrowSeconds;
        public int _maxGrowSeconds;
        public int _minSeedlingGrowSeconds;
        public int _maxSeedlingGrowSeconds;
        public int _seedlingItemTypeID;

        /// <summary>
        /// Takes seedlingItemTypeID before the two seedling grow times, an order unlike the field
        /// declarations. Callers passing arguments by position must follow this signature.
        /// </summary>
        public BushData(int id, string name, List<BushLeafClusterData> leafClusterDatas, List<BushTrunkData> smallTrunkDatas, List<BushTrunkData> mediumTrunkDatas, List<BushTrunkData> largeTrunkDatas, int seedItemTypeID, int fruitItemTypeID, 
                            int minGrowSeconds, int maxGrowSeconds, int seedlingItemTypeID, int minSeedlingGrowSeconds, int maxSeedlingGrowSeconds)
        {
            _id = id;
            _name = name;
            _leafClusterDatas = leafClusterDatas;
            _smallTrunkDatas = smallTrunkDatas;
            _mediumTrunkDatas = mediumTrunkDatas;
            _largeTrunkDatas = largeTrunkDatas;
            _seedItemTypeID = seedItemTypeID;
            _fruitItemTypeID = fruitItemTypeID;
            _minGrowSeconds = minGrowSeconds;
            _maxGrowSeconds = maxGrowSeconds;
            _seedlingItemTypeID = seedlingItemTypeID;
            _minSeedlingGrowSeconds = minSeedlingGrowSeconds;
            _maxSeedlingGrowSeconds = maxSeedlingGrowSeconds;
        }
    }
}
