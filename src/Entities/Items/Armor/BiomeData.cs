/*
 * Holds the settings of one biome: a name and BiomeType, a background object texture with two path
 * strings, lists of background object types and clusters, string-keyed ground scatter lists, and
 * three tall grass names. It is a property bag with a parameterless constructor, so callers fill
 * it through setters before use. The scatter dictionary is read and extended only through the two
 * helper methods or its property.
 */
using Microsoft.Xna.Framework.Graphics;
using SignsOfLife.XML;
using SpaceGame.Background;
using System.Collections.Generic;

namespace SpaceGame.Entities.Items.Armor
{
    class BiomeData
    {
        private string _name;

        private BiomeType _biomeType;
        private Texture2D _backgroundObjectsTexture;
        private string _backgroundObjectsTexturePath;
        private string _backgroundObjectsTextureMapPath;

        private List<BackgroundObjectType> _backgroundObjectTypes;
        private List<BackgroundObjectCluster> _backgroundObjectClusters;
        private Dictionary<string, List<BackgroundObjectType>> _groundScatterTypeDict;

        private string _tallGrass32Name;
        private string _tallGrass64Name;
        private string _tallGrass128Name;

        /// <summary>
        /// Leaves every field at its default, so the lists and the dictionary stay null until their
        /// setters run.
        /// </summary>
        public BiomeData() { }

        public string Name { get { return _name; } set { _name = value; } }
        public BiomeType BiomeType { get { return _biomeType; } set { _biomeType = value; } }
        /// <summary>
        /// The texture and its path strings are independent fields; setting a path neither loads
        /// nor replaces the texture.
        /// </summary>
        public Texture2D BackgroundObjectsTexture { get { return _backgroundObjectsTexture; } set { _backgroundObjectsTexture = value; } }
        public string BackgroundObjectsTexturePath { get { return _backgroundObjectsTexturePath; } set { _backgroundObjectsTexturePath = value; } }
        public string BackgroundObjectsTextureMapPath { get { return _backgroundObjectsTextureMapPath; } set { _backgroundObjectsTextureMapPath = value; } }

        public List<BackgroundObjectType> BackgroundObjectTypes { get { return _backgroundObjectTypes; } set { _backgroundObjectTypes = value; } }
        public List<BackgroundObjectCluster> BackgroundObjectClusters { get { return _backgroundObjectClusters; } set { _backgroundObjectClusters = value; } }
        public Dictionary<string, List<BackgroundObjectType>> GroundScatterTypeDict { get { return _groundScatterTypeDict; } set { _groundScatterTypeDict = value; } }

        /// <summary>
        /// Relies on GroundScatterTypeDict having been assigned first. Dictionary.Add throws
        /// ArgumentException on a type already present, so a second list for the same key is
        /// rejected rather than replacing the first.
        /// </summary>
        public void AddGroundScatterTypeList(string type, List<BackgroundObjectType> groundScatter)
        {
            _groundScatterTypeDict.Add( type, groundScatter );
        }

        /// <summary>
        /// Returns null, not an empty list, for an unknown type, so callers must check before
        /// iterating. ContainsKey followed by the indexer performs two lookups for a hit.
        /// </summary>
        public List<BackgroundObjectType> GetGroundScatterTypeList(string type)
        {
            if( _groundScatterTypeDict.ContainsKey( type ) )
            {
                return _groundScatterTypeDict[type];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Three separate name fields with no relation enforced between them; this class only
        /// stores whatever the setters are given.
        /// </summary>
        public string TallGrass32Name { get { return _tallGrass32Name; } set { _tallGrass32Name = value; } }
        public string TallGrass64Name { get { return _tallGrass64Name; } set { _tallGrass64Name = value; } }
        public string TallGrass128Name { get { return _tallGrass128Name; } set { _tallGrass128Name = value; } }
    }
}
