/*
 * Holds one tree type's IDs and grow-time ranges in seconds.
 */
namespace SignsOfLife.XML
{
    using System;
	
    class TreeData
    {
        public Int32 _id;
        public String _name;
        public Int32 _seedItemTypeID;
        public Int32 _minGrowSeconds;
        public Int32 _maxGrowSeconds;
        public Int32 _minSeedlingGrowSeconds;
        public Int32 _maxSeedlingGrowSeconds;
        public Int32 _seedlingItemTypeID;
        /// <summary>
        /// The parameter order differs from the field order: seedlingItemTypeID comes before the
        /// seedling grow seconds, so callers must pass values positionally in this order.
        /// </summary>
        public TreeData(Int32 id, String name, Int32 seedItemTypeID, Int32 minGrowSeconds, Int32 maxGrowSeconds,
            Int32 seedlingItemTypeID, Int32 minSeedlingGrowSeconds, Int32 maxSeedlingGrowSeconds)
        {
            this._id = id;
            this._name = name;
            this._seedItemTypeID = seedItemTypeID;
            this._minGrowSeconds = minGrowSeconds;
            this._maxGrowSeconds = maxGrowSeconds;
            this._seedlingItemTypeID = seedlingItemTypeID;
            this._minSeedlingGrowSeconds = minSeedlingGrowSeconds;
            this._maxSeedlingGrowSeconds = maxSeedlingGrowSeconds;
        }
    }
}
