using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SignsOfLife.XML;
using SpaceGame.Background;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.Utils;
using SpaceGame.XML;

namespace SpaceGame.Flora
{
    /// <summary>
    /// A bush standing on the ground: one trunk of the size asked for, with leaf clusters on its
    /// limb tips. It bears the fruit of its kind, one fruit a leaf cluster at most, each hanging
    /// at a cluster until it is picked or the bush goes.
    /// </summary>
    class Bush
    {
        /// <summary>
        /// Axe hits a bush takes before it breaks.
        /// </summary>
        private static int MAX_HEALTH = 3;

        private int _id;
        private Map _map;
        private Chunk _curChunk;
        private BushData _bushData;
        private Vector2 _baseCenter;
        private BushTrunk _trunk;
        private List<BushLeafCluster> _leafClusters = new List<BushLeafCluster>();
        private int _health = MAX_HEALTH;
        private int _fruitGrowTimeRemainingMS;

        /// <summary>
        /// A new bush of the given kind; size 0, 1 or 2 picks a small, medium or large trunk of
        /// that kind, and the trunk is flipped at random.
        /// </summary>
        public Bush(Map map, Vector2 baseCenter, BushData bushData, int size)
            : this(map, baseCenter, bushData, PickTrunkData(bushData, size), MathUtils.random.NextDouble() < 0.5, true)
        {
        }

        /// <summary>
        /// Without growLeaves the bush is bare, for leaf clusters read back from the save.
        /// </summary>
        private Bush(Map map, Vector2 baseCenter, BushData bushData, BushTrunkData trunkData, bool flipped, bool growLeaves)
        {
            _map = map;
            _baseCenter = baseCenter;
            _bushData = bushData;

            // The trunk is drawn from its top-left corner, so the base of the sprite is put on
            // baseCenter; a flipped sprite has its base mirrored.
            float baseMidX = (trunkData.BaseStartX + trunkData.BaseEndX) / 2f;
            if (flipped)
            {
                baseMidX = trunkData.SpriteBounds.Width - baseMidX;
            }
            Vector2 trunkPosition = new Vector2(baseCenter.X - baseMidX, baseCenter.Y - trunkData.SpriteBounds.Height);
            _trunk = new BushTrunk(trunkData, trunkPosition, flipped);

            if (growLeaves)
            {
                AddLeafClusters(trunkData.RequiredLimbTips, trunkData.MinRequiredLeafClusters, trunkData.MaxRequiredLeafClusters, true);
                AddLeafClusters(trunkData.OptionalLimbTips, trunkData.MinOptionalLeafClusters, trunkData.MaxOptionalLeafClusters, false);
            }

            ResetFruitGrowTime();
        }

        private static BushTrunkData PickTrunkData(BushData bushData, int size)
        {
            List<BushTrunkData> trunkDatas = bushData._smallTrunkDatas;
            if (size == 1)
            {
                trunkDatas = bushData._mediumTrunkDatas;
            }
            else if (size == 2)
            {
                trunkDatas = bushData._largeTrunkDatas;
            }
            return trunkDatas[MathUtils.random.Next(trunkDatas.Count)];
        }

        /// <summary>
        /// Puts between min and max clusters on the given limb tips. Required tips are filled in
        /// turn, so each gets one before any gets a second; optional clusters pick their tips at
        /// random.
        /// </summary>
        private void AddLeafClusters(List<IntPoint> limbTips, int min, int max, bool required)
        {
            if (limbTips == null || limbTips.Count == 0 || _bushData._leafClusterDatas.Count == 0)
            {
                return;
            }

            BushTrunkData trunkData = _trunk.BushTrunkData;
            int count = MathUtils.random.Next(min, max + 1);
            for (int i = 0; i < count; i++)
            {
                IntPoint tip = required ? limbTips[i % limbTips.Count] : limbTips[MathUtils.random.Next(limbTips.Count)];

                float tipX = _trunk.Flipped ? trunkData.SpriteBounds.Width - tip.X : tip.X;
                Vector2 position = _trunk.Position + new Vector2(tipX, tip.Y);
                position.X += (float)((MathUtils.random.NextDouble() * 2 - 1) * trunkData.TipDeviationX);
                position.Y += (float)((MathUtils.random.NextDouble() * 2 - 1) * trunkData.TipDeviationY);

                BushLeafClusterData leafClusterData = _bushData._leafClusterDatas[MathUtils.random.Next(_bushData._leafClusterDatas.Count)];
                float scale = (float)(MathUtils.random.NextDouble() * 0.4 + 0.8);
                float rotation = (float)((MathUtils.random.NextDouble() * 2 - 1) * 0.3);

                _leafClusters.Add(new BushLeafCluster(leafClusterData, position, scale, MathUtils.random.NextDouble() < 0.5, rotation));
            }
        }

        private void ResetFruitGrowTime()
        {
            _fruitGrowTimeRemainingMS = MathUtils.random.Next(_bushData._minGrowSeconds * 1000, _bushData._maxGrowSeconds * 1000);
        }

        /// <summary>
        /// Counts down to the next fruit; only the server grows it, and the items it adds reach
        /// the clients as any other item does.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            _fruitGrowTimeRemainingMS -= gameTime.ElapsedGameTime.Milliseconds;
            if (_fruitGrowTimeRemainingMS <= 0)
            {
                ResetFruitGrowTime();
                if (SpaceGame._server._serverRunning)
                {
                    GrowFruit();
                }
            }
        }

        private void GrowFruit()
        {
            int fruitCount = 0;
            foreach (InventoryItem item in _curChunk.NearbyItems)
            {
                if (item.AttachedBushID == _id)
                {
                    fruitCount++;
                }
            }
            if (fruitCount >= _leafClusters.Count)
            {
                return;
            }

            InventoryItem fruit = InventoryItemHandler.GetNewItemByItemTypeID(_bushData._fruitItemTypeID);
            if (fruit == null)
            {
                return;
            }

            // The fruit hangs centred on a leaf cluster: it floats, so gravity leaves it there.
            BushLeafCluster leafCluster = _leafClusters[MathUtils.random.Next(_leafClusters.Count)];
            fruit.Floating = true;
            fruit.AttachedBushID = _id;
            _map.AddNewItem(leafCluster.Position.X - fruit.Width / 2, leafCluster.Position.Y - fruit.Height / 2, fruit);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            _trunk.Draw(spriteBatch, screenGameFieldPosition);
            foreach (BushLeafCluster leafCluster in _leafClusters)
            {
                leafCluster.Draw(spriteBatch, screenGameFieldPosition);
            }
        }

        /// <summary>
        /// True on the trunk's sprite or on a leaf cluster's sprite, rotation left aside.
        /// </summary>
        public bool IsAtPoint(Vector2 point)
        {
            Rectangle trunkBounds = _trunk.BushTrunkData.SpriteBounds;
            if (new Rectangle((int)_trunk.Position.X, (int)_trunk.Position.Y, trunkBounds.Width, trunkBounds.Height).Contains(point))
            {
                return true;
            }

            foreach (BushLeafCluster leafCluster in _leafClusters)
            {
                Rectangle bounds = leafCluster.BushLeafClusterData.SpriteBounds;
                Vector2 topLeft = leafCluster.Position - leafCluster.BushLeafClusterData.Origin * leafCluster.Scale;
                if (new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bounds.Width * leafCluster.Scale), (int)(bounds.Height * leafCluster.Scale)).Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The leaves burst, and the server drops a seed of the bush's kind; the caller takes the
        /// bush out of the map.
        /// </summary>
        public void Break()
        {
            foreach (BushLeafCluster leafCluster in _leafClusters)
            {
                leafCluster.Jiggle();
            }

            if (SpaceGame._server._serverRunning)
            {
                InventoryItem seed = InventoryItemHandler.GetNewItemByItemTypeID(_bushData._seedItemTypeID);
                if (seed != null)
                {
                    _map.PopItemAt(_baseCenter.X, _baseCenter.Y - seed.Height, seed, 5f, 7f);
                }
            }
        }

        #region Database

        /// <summary>
        /// Reads the bush at the reader's row with its trunk and leaf clusters. The kind of bush
        /// is the one whose trunks include the stored trunk.
        /// </summary>
        public static Bush DeSerializeDB(Map map, SQLiteConnection cn, SQLiteDataReader rdr)
        {
            int bushId = Convert.ToInt32(rdr["BushID"]);
            Vector2 baseCenter = new Vector2(Convert.ToSingle(rdr["BaseCenterX"], CultureInfo.InvariantCulture),
                Convert.ToSingle(rdr["BaseCenterY"], CultureInfo.InvariantCulture));

            Bush bush;
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM trunks WHERE BushID=@bushId;";
                cmd.Parameters.AddWithValue("@bushId", bushId);
                using (SQLiteDataReader trunkRdr = cmd.ExecuteReader())
                {
                    trunkRdr.Read();
                    BushTrunkData trunkData = BiomeHandler.GetBushTrunkDataByID(Convert.ToInt32(trunkRdr["BushTrunkDataID"]));
                    BushData bushData = null;
                    foreach (BushData candidate in BiomeHandler.BushDataDict.Values)
                    {
                        if (candidate._smallTrunkDatas.Contains(trunkData) || candidate._mediumTrunkDatas.Contains(trunkData) || candidate._largeTrunkDatas.Contains(trunkData))
                        {
                            bushData = candidate;
                            break;
                        }
                    }

                    bush = new Bush(map, baseCenter, bushData, trunkData, Convert.ToInt32(trunkRdr["Flipped"]) == 1, false);
                    bush._trunk.ID = Convert.ToInt32(trunkRdr["TrunkID"]);
                }
            }
            bush._id = bushId;

            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM leafClusters WHERE BushID=@bushId;";
                cmd.Parameters.AddWithValue("@bushId", bushId);
                using (SQLiteDataReader leafRdr = cmd.ExecuteReader())
                {
                    while (leafRdr.Read())
                    {
                        BushLeafCluster leafCluster = new BushLeafCluster(
                            BiomeHandler.GetBushLeafClusterDataByID(Convert.ToInt32(leafRdr["BushLeafClusterDataID"])),
                            new Vector2(Convert.ToSingle(leafRdr["LastX"], CultureInfo.InvariantCulture), Convert.ToSingle(leafRdr["LastY"], CultureInfo.InvariantCulture)),
                            Convert.ToSingle(leafRdr["Scale"], CultureInfo.InvariantCulture),
                            Convert.ToInt32(leafRdr["Flipped"]) == 1,
                            Convert.ToSingle(leafRdr["Rotation"], CultureInfo.InvariantCulture));
                        leafCluster.ID = Convert.ToInt32(leafRdr["LeafClusterID"]);
                        bush._leafClusters.Add(leafCluster);
                    }
                }
            }
            return bush;
        }

        #endregion

        public int ID { get { return _id; } set { _id = value; } }
        public Vector2 BaseCenter { get { return _baseCenter; } }
        public BushTrunk Trunk { get { return _trunk; } }
        public List<BushLeafCluster> LeafClusters { get { return _leafClusters; } }
        public Chunk CurChunk { get { return _curChunk; } set { _curChunk = value; } }
        public int Health { get { return _health; } set { _health = value; } }
    }
}
