/*
 * Holds static lookup tables for biome and background-object data, and picks a random background
 * object that fits a given base width. Biome data and background object types are registered
 * through the Add methods, which keep the first entry for a key and ignore later duplicates. The
 * Get methods return null for any key that was never registered. FindFittingBackgroundObject
 * returns the chosen type and leaves its random scale in the shared _lastScale field, so a caller
 * must read _lastScale right after the call, before any other call can overwrite it. The bush and
 * tree dictionaries start as null and must be assigned through their properties before the ID
 * lookups are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Utils;
using SpaceGame.XML;

namespace SpaceGame.Background
{
    class BiomeHandler
    {
        /// <summary>
        /// Written only when FindFittingBackgroundObject returns a type. When it returns null the
        /// previous value stays, so a caller that ignores the null result would read the scale of
        /// an earlier pick.
        /// </summary>
        public static float _lastScale = 0;

        /// <summary>
        /// Keyed by BiomeType and filled only through AddBiomeDataToDict.
        /// </summary>
        private static Dictionary<BiomeType, BiomeData> _biomeDataByTypeDict = new Dictionary<BiomeType, BiomeData>();

        /// <summary>
        /// Keyed by ImageName, which is also the key that GetBackgroundObjectTypeByName expects.
        /// </summary>
        private static Dictionary<string, BackgroundObjectType> _backgroundObjectTypeByImageNameDict = new Dictionary<string, BackgroundObjectType>();

        private static List<BushTrunkData> _bushTrunkDataList;
        private static List<BushLeafClusterData> _bushLeafClusterDataList;

        /// <summary>
        /// Null until assigned through BushTrunkDataDict. GetBushTrunkDataByID throws
        /// NullReferenceException if it is called before that.
        /// </summary>
        private static Dictionary<int, BushTrunkData> _bushTrunkDataDict;
        /// <summary>
        /// Null until assigned through BushLeafClusterDataDict. GetBushLeafClusterDataByID throws
        /// NullReferenceException if it is called before that.
        /// </summary>
        private static Dictionary<int, BushLeafClusterData> _bushLeafClusterDataDict;

        private static Dictionary<int, SignsOfLife.XML.BushData> _bushDataDict;
        private static Dictionary<int, SignsOfLife.XML.TreeData> _treeDataDict;

        private static Dictionary<int, SignsOfLife.XML.BushData> _bushDataBySeedTypeIDDict;
        private static Dictionary<int, SignsOfLife.XML.TreeData> _treeDataBySeedTypeIDDict;

        private static Dictionary<int, SignsOfLife.XML.BushData> _bushDataByFruitTypeIDDict;

        /// <summary>
        /// Adds the given Background Object to a dictionary, for easier lookup later.
        /// </summary>
        public static void AddBackgroundObjectToDict(BackgroundObjectType backgroundObjectType)
        {
            // A repeated ImageName is ignored rather than replacing the stored type, so the first
            // registration wins.
            if (!_backgroundObjectTypeByImageNameDict.ContainsKey(backgroundObjectType.ImageName))
            {
                _backgroundObjectTypeByImageNameDict.Add(backgroundObjectType.ImageName, backgroundObjectType);
            }
            
        }

        /// <summary>
        /// Adds the given BiomeData to a dictionary, for easier lookup later.
        /// </summary>
        public static void AddBiomeDataToDict(BiomeData biomeData)
        {
            // As with background objects, a second BiomeData for the same BiomeType is ignored.
            if (!_biomeDataByTypeDict.ContainsKey(biomeData.BiomeType))
            {
                _biomeDataByTypeDict.Add(biomeData.BiomeType, biomeData);
            }

        }

        /// <summary>
        /// Returns null for an unregistered biome type, so callers must check the result before
        /// using it.
        /// </summary>
        public static BiomeData GetBiomeDataByBiomeType(BiomeType biomeType)
        {
            if (_biomeDataByTypeDict.ContainsKey(biomeType))
            {
                return _biomeDataByTypeDict[biomeType];
            }

            return null;
        }

        public static BackgroundObjectType GetBackgroundObjectTypeByName(string backgroundObjectTypeName)
        {
            if (_backgroundObjectTypeByImageNameDict.ContainsKey(backgroundObjectTypeName))
            {
                return _backgroundObjectTypeByImageNameDict[backgroundObjectTypeName];
            }

            return null;
        }

        /// <summary>
        /// Returns a background object type. The size/scale of the object returned will be a random number between the given types minimum and maximum scale.
        /// IMPORTANT - AFTER CALLING THIS FUNCTION, LAST SCALE WILL BE A NUMBER!!! BE SURE TO USE THIS NUMBER! (Warning) (Alert) (Extreme Danger)
        /// </summary>
        public static BackgroundObjectType FindFittingBackgroundObject(BiomeData newBiomeData,
            SignsOfLife.XML.BackgroundObjectCluster cluster, int baseWidth, Tile tile)
        {
            List<BackgroundObjectType> fittingBackgroundObjectTypeList = new List<BackgroundObjectType>();

            List<float> sizeList = new List<float>();

            float randomScale;
            float objectWidth;
            foreach (BackgroundObjectType bot in newBiomeData.BackgroundObjectTypes)
            {
                // Only types whose Type matches the cluster's type are candidates.
                if (bot.Type != cluster._type)
                {
                    continue;
                }

                // Draws a scale uniformly in [MinScale, MaxScale). For example, MinScale 0.5,
                // MaxScale 1.5 and NextDouble 0.25 give 0.25 * 1.0 + 0.5 = 0.75.
                randomScale = (float)(MathUtils.random.NextDouble() * (bot.MaxScale - bot.MinScale) + bot.MinScale);
                
                // Width of the object's base at that scale. A base running from X 10 to 50 at
                // scale 0.75 is 40 * 0.75 = 30 wide, which fits any baseWidth of 30 or more.
                objectWidth = (bot.BaseEndX - bot.BaseStartX) * randomScale;

                // A type that fails at its drawn scale is dropped for this call, even if a smaller
                // scale in its range would have fit.
                if (objectWidth <= baseWidth)
                {
                    // fits! Add it to fitting ones!
                    sizeList.Add(randomScale);
                    // sizeList and the candidate list are appended together, so index i in both
                    // refers to the same candidate.
                    fittingBackgroundObjectTypeList.Add(bot);
                }
            }
            int count = fittingBackgroundObjectTypeList.Count<BackgroundObjectType>();

            if(count > 0)
            {
                // Choose random item from the list, wiith weighted chance! Put the other variables
                // into a list of other things that will have the same index position! This way, we can 
                // find the matching attributes for our chosen background object!
                BackgroundObjectType bot = WeightedRandomization.Choose(fittingBackgroundObjectTypeList.Cast<IWeighted>().ToList(), MathUtils.random) as BackgroundObjectType;

                // IndexOf returns the first match. If the same type object appears twice among the
                // candidates, the scale drawn for its first entry is used.
                int index = fittingBackgroundObjectTypeList.IndexOf(bot);

                _lastScale = sizeList[index];

                return bot;
            }
            // Reached when no type of the cluster's type fits. _lastScale is left unchanged here.
            return null;
        }

        public static BushTrunkData GetBushTrunkDataByID(int id)
        {
            if (_bushTrunkDataDict.ContainsKey(id))
            {
                return _bushTrunkDataDict[id];
            }
            return null;
        }

        public static BushLeafClusterData GetBushLeafClusterDataByID(int id)
        {
            if (_bushLeafClusterDataDict.ContainsKey(id))
            {
                return _bushLeafClusterDataDict[id];
            }
            return null;
        }

        /// <summary>
        /// These properties expose the shared collections for assignment from outside the class. A
        /// setter replaces the whole collection rather than merging into it.
        /// </summary>
        public static List<BushTrunkData> BushTrunkDataList
        {
            get { return _bushTrunkDataList; }
            set { _bushTrunkDataList = value; }
        }

        public static List<BushLeafClusterData> BushLeafClusterDataList
        {
            get { return _bushLeafClusterDataList; }
            set { _bushLeafClusterDataList = value; }
        }

        public static Dictionary<int, BushTrunkData> BushTrunkDataDict
        {
            get { return _bushTrunkDataDict; }
            set { _bushTrunkDataDict = value; }
        }

        public static Dictionary<int, BushLeafClusterData> BushLeafClusterDataDict
        {
            get { return _bushLeafClusterDataDict; }
            set { _bushLeafClusterDataDict = value; }
        }

        public static Dictionary<int, SignsOfLife.XML.BushData> BushDataDict
        {
            get { return _bushDataDict; }
            set { _bushDataDict = value; }
        }

        public static Dictionary<int, SignsOfLife.XML.TreeData> TreeDataDict
        {
            get { return _treeDataDict; }
            set { _treeDataDict = value; }
        }

        public static Dictionary<int, SignsOfLife.XML.BushData> BushDataBySeedTypeIDDict
        {
            get { return _bushDataBySeedTypeIDDict; }
            set { _bushDataBySeedTypeIDDict = value; }
        }

        public static Dictionary<int, SignsOfLife.XML.TreeData> TreeDataBySeedTypeIDDict
        {
            get { return _treeDataBySeedTypeIDDict; }
            set { _treeDataBySeedTypeIDDict = value; }
        }

        public static Dictionary<int, SignsOfLife.XML.BushData> BushDataByFruitTypeIDDict
        {
            get { return _bushDataByFruitTypeIDDict; }
            set { _bushDataByFruitTypeIDDict = value; }
        }
    }
}
