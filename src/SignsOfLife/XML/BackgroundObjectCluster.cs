/*
 * Holds one background object type with its weight, cluster width and minimum and maximum count;
 * Weight reads and writes the same _weight field.
 */
using SpaceGame.Utils;
using Lidgren.Network;

namespace SignsOfLife.XML
{
    class BackgroundObjectCluster : IWeighted
    {
        public string _type;
        public int _weight;
        public float _clusterWidth;
        public int _clusterMinCount;
        public int _clusterMaxCount;

        public BackgroundObjectCluster(string type, int weight, float clusterWidth, int clusterMinCount, int clusterMaxCount)
        {
            _type = type;
            _weight = weight;
            _clusterWidth = clusterWidth;
            _clusterMinCount = clusterMinCount;
            _clusterMaxCount = clusterMaxCount;
        }

        /// <summary>
        /// Implements IWeighted by exposing _weight; nothing here checks that the weight or the
        /// counts are in range.
        /// </summary>
        public int Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                _weight = value;
            }
        }
    }
}
