using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Background
{
    /// <summary>
    /// A tree: a trunk of segments stacked from its base upward, each leaning a little from the
    /// one below, with limbs and leaves along its upper part. It grows a segment at a time until
    /// it is MAX_SEGMENTS tall. A segment whose health runs out breaks the tree there: it and
    /// everything above it fall as wood, and a tree broken at its base is dead.
    /// </summary>
    class Tree : GrowingPlant
    {
        private static string _texturePath = "SpriteSheets/FloraSpriteSheet";
        private static string _textureMapPath = "SpriteSheets/FloraSpriteSheetMap";

        public static int SEGMENT_HEIGHT = 32;
        /// <summary>
        /// The trunk width is counted in these pixels; a width of 2 is 16 px wide.
        /// </summary>
        private static int TRUNK_WIDTH_UNIT = 8;
        public static int MAX_SEGMENTS = 12;
        /// <summary>
        /// Milliseconds between two segments of growth.
        /// </summary>
        private static int MIN_GROW_TIME = 60000;
        private static int MAX_GROW_TIME = 120000;
        /// <summary>
        /// Degrees: a segment leans up to MAX_SEGMENT_LEAN from the one below, and the trunk never
        /// more than MAX_LEAN from upright.
        /// </summary>
        private static float MAX_SEGMENT_LEAN = 4f;
        private static float MAX_LEAN = 15f;
        private static float LIMB_ANGLE = 50f;
        private static float LIMB_LENGTH = 24f;

        private static Texture2D _texture;
        private static Rectangle _segmentBounds;
        private static Rectangle _taperedSegmentBounds;
        private static Rectangle _limbBounds;
        private static Rectangle _leavesBounds;

        public Dictionary<int, TreeSegment> _treeSegmentDict = new Dictionary<int, TreeSegment>();
        /// <summary>
        /// From the base up; the last one is the tapered top.
        /// </summary>
        private List<TreeSegment> _treeSegments = new List<TreeSegment>();
        /// <summary>
        /// Null until the tree is drawn, and again whenever its shape changes, so that the limbs
        /// and leaves are grown anew on the next draw.
        /// </summary>
        private List<TreeLimb> _treeLimbs;
        private List<LeafCluster> _leafClusters;
        private int _trunkWidth;
        private int _growTimeRemainingMS;
        private Rectangle _bounds;

        /// <summary>
        /// An empty tree, to be read by DeSerialize.
        /// </summary>
        public Tree()
        {
        }

        /// <summary>
        /// An empty tree, to be read by NetworkDecode.
        /// </summary>
        public Tree(Map map)
            : base(map)
        {
        }

        public Tree(Map map, Vector2 baseCenter, int trunkWidth, int numSegments)
            : base(map)
        {
            _Id = Entity.GetNextEntityId();
            _baseCenter = baseCenter;
            _trunkWidth = trunkWidth;
            for (int i = 0; i < numSegments; i++)
            {
                AddSegment(NextSegmentRotation());
            }
            _growTimeRemainingMS = MathUtils.random.Next(MIN_GROW_TIME, MAX_GROW_TIME);
        }

        /// <summary>
        /// Unit vector pointing along a rotation measured clockwise from straight up.
        /// </summary>
        public static Vector2 GetUpDirection(float rotationRad)
        {
            return new Vector2((float)Math.Sin(rotationRad), -(float)Math.Cos(rotationRad));
        }

        private static Vector2 GetSegmentTop(TreeSegment treeSegment)
        {
            return treeSegment._position + GetUpDirection(treeSegment._rotationRad) * (SEGMENT_HEIGHT / 2f);
        }

        private float NextSegmentRotation()
        {
            float rotation = 0f;
            if (_treeSegments.Count > 0)
            {
                rotation = _treeSegments[_treeSegments.Count - 1]._rotation;
            }
            rotation += (float)((MathUtils.random.NextDouble() * 2 - 1) * MAX_SEGMENT_LEAN);
            return MathHelper.Clamp(rotation, -MAX_LEAN, MAX_LEAN);
        }

        /// <summary>
        /// Puts a new tapered segment on top of the trunk; the one below it is no longer the top.
        /// </summary>
        private TreeSegment AddSegment(float rotation)
        {
            Vector2 bottom = _baseCenter;
            if (_treeSegments.Count > 0)
            {
                TreeSegment top = _treeSegments[_treeSegments.Count - 1];
                top._tapered = false;
                bottom = GetSegmentTop(top);
            }

            Vector2 position = bottom + GetUpDirection((float)GeomUtils.DegreeToRadian(rotation)) * (SEGMENT_HEIGHT / 2f);
            int width = _trunkWidth * TRUNK_WIDTH_UNIT;
            Rectangle bounds = new Rectangle((int)(position.X - width / 2f), (int)(position.Y - SEGMENT_HEIGHT / 2f), width, SEGMENT_HEIGHT);

            TreeSegment treeSegment = new TreeSegment(this, rotation, position, bounds, width, true);
            _treeSegments.Add(treeSegment);
            _treeSegmentDict.Add(treeSegment._Id, treeSegment);
            RecalculateBounds();
            _leafClusters = null;
            return treeSegment;
        }

        private void RecalculateBounds()
        {
            _bounds = Rectangle.Empty;
            for (int i = 0; i < _treeSegments.Count; i++)
            {
                _bounds = i == 0 ? _treeSegments[i]._bounds : Rectangle.Union(_bounds, _treeSegments[i]._bounds);
            }
        }

        /// <summary>
        /// Breaks the tree at its lowest segment without health, then grows a segment whenever
        /// the grow time has run out, up to MAX_SEGMENTS; a broken tree grows back from its stump.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < _treeSegments.Count; i++)
            {
                if (_treeSegments[i]._health <= 0)
                {
                    BreakAt(i);
                    break;
                }
            }

            if (_isDead || _treeSegments.Count >= MAX_SEGMENTS)
            {
                return;
            }

            _growTimeRemainingMS -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_growTimeRemainingMS <= 0)
            {
                AddSegment(NextSegmentRotation());
                _growTimeRemainingMS = MathUtils.random.Next(MIN_GROW_TIME, MAX_GROW_TIME);
            }
        }

        /// <summary>
        /// The segment at index and all above it come off; the server drops a board for each.
        /// </summary>
        private void BreakAt(int index)
        {
            Vector2 breakPosition = _treeSegments[index]._position;
            int numBroken = _treeSegments.Count - index;
            for (int i = _treeSegments.Count - 1; i >= index; i--)
            {
                _treeSegmentDict.Remove(_treeSegments[i]._Id);
                _treeSegments.RemoveAt(i);
            }
            DropWood(breakPosition, numBroken);

            if (_treeSegments.Count == 0)
            {
                _isDead = true;
            }
            else
            {
                _treeSegments[_treeSegments.Count - 1]._tapered = true;
            }
            RecalculateBounds();
            _leafClusters = null;
        }

        private void DropWood(Vector2 position, int count)
        {
            if (SpaceGame._server._serverRunning)
            {
                for (int i = 0; i < count; i++)
                {
                    InventoryItem board = new MaterialBoard();
                    _map.PopItemAt(position.X, position.Y - board.Height, board, 5f, 7f);
                }
            }
        }

        public override void Destroy(bool dropItems)
        {
            if (dropItems)
            {
                DropWood(_baseCenter, _treeSegments.Count);
            }
            _isDead = true;
        }

        public override bool IsPointColliding(Vector2 point)
        {
            return _bounds.Contains((int)point.X, (int)point.Y);
        }

        public override TreeSegment GetSegmentAt(Vector2 point)
        {
            foreach (TreeSegment treeSegment in _treeSegments)
            {
                if (treeSegment._bounds.Contains((int)point.X, (int)point.Y))
                {
                    return treeSegment;
                }
            }
            return null;
        }

        public override List<TreeSegment> GetSegmentsAt(Vector2 point)
        {
            List<TreeSegment> treeSegments = new List<TreeSegment>();
            foreach (TreeSegment treeSegment in _treeSegments)
            {
                if (treeSegment._bounds.Contains((int)point.X, (int)point.Y))
                {
                    treeSegments.Add(treeSegment);
                }
            }
            return treeSegments;
        }

        #region Drawing

        private static void LoadContent()
        {
            _texture = ContentHandler.GetTexture(_texturePath);
            _segmentBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "tree_segment");
            _taperedSegmentBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "tree_segment_tapered");
            _limbBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "tree_limb");
            _leavesBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "tree_leaves");
        }

        /// <summary>
        /// Every second segment from the third up has a limb, on alternate sides, and the top
        /// segment a limb straight on; each limb carries a leaf cluster at its tip.
        /// </summary>
        private void GrowLeaves()
        {
            _treeLimbs = new List<TreeLimb>();
            _leafClusters = new List<LeafCluster>();

            for (int i = 2; i < _treeSegments.Count; i += 2)
            {
                TreeSegment treeSegment = _treeSegments[i];
                float side = (i / 2) % 2 == 0 ? -1f : 1f;
                AddLimb(treeSegment, treeSegment._position, treeSegment._rotation + side * LIMB_ANGLE);
            }
            if (_treeSegments.Count > 0)
            {
                TreeSegment top = _treeSegments[_treeSegments.Count - 1];
                AddLimb(top, GetSegmentTop(top), top._rotation);
            }
        }

        private void AddLimb(TreeSegment treeSegment, Vector2 basePosition, float rotation)
        {
            TreeLimb treeLimb = new TreeLimb(treeSegment, basePosition, rotation, LIMB_LENGTH);
            _treeLimbs.Add(treeLimb);

            float scale = (float)(MathUtils.random.NextDouble() * 0.4 + 0.8);
            _leafClusters.Add(new LeafCluster(_texture, _leavesBounds, MathUtils.random.NextDouble() < 0.5,
                treeLimb.GetTipPosition(), treeLimb._rotationRad, scale, treeLimb));
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (_texture == null)
            {
                LoadContent();
            }
            if (_leafClusters == null)
            {
                GrowLeaves();
            }

            // Limbs are drawn from the middle of their foot, stretched to their length.
            foreach (TreeLimb treeLimb in _treeLimbs)
            {
                spriteBatch.Draw(_texture, treeLimb._basePosition - screenGameFieldPosition, _limbBounds, Color.White,
                    treeLimb._rotationRad, new Vector2(_limbBounds.Width / 2f, _limbBounds.Height),
                    new Vector2(1f, treeLimb._length / _limbBounds.Height), SpriteEffects.None, 0f);
            }

            // Segments are drawn around their centre, stretched to their width and height.
            foreach (TreeSegment treeSegment in _treeSegments)
            {
                Rectangle bounds = treeSegment._tapered ? _taperedSegmentBounds : _segmentBounds;
                spriteBatch.Draw(_texture, treeSegment._position - screenGameFieldPosition, bounds, Color.White,
                    treeSegment._rotationRad, new Vector2(bounds.Width / 2f, bounds.Height / 2f),
                    new Vector2((float)treeSegment._width / bounds.Width, (float)SEGMENT_HEIGHT / bounds.Height), SpriteEffects.None, 0f);
            }

            foreach (LeafCluster leafCluster in _leafClusters)
            {
                leafCluster.Draw(spriteBatch, screenGameFieldPosition);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Id, base, trunk width, grow time left, then each segment's rotation and health from the
        /// base up. DeSerialize reads the same order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(_Id);
            writer.Write(_baseCenter.X);
            writer.Write(_baseCenter.Y);
            writer.Write(_trunkWidth);
            writer.Write(_growTimeRemainingMS);
            writer.Write(_treeSegments.Count);
            foreach (TreeSegment treeSegment in _treeSegments)
            {
                writer.Write(treeSegment._rotation);
                writer.Write(treeSegment._health);
            }
        }

        /// <summary>
        /// Reads one tree written by Serialize and returns how many bytes it took, so that a
        /// chunk can read its trees one after another.
        /// </summary>
        public int DeSerialize(BinaryReader reader)
        {
            long start = reader.BaseStream.Position;

            _Id = reader.ReadInt32();
            _baseCenter = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            _trunkWidth = reader.ReadInt32();
            _growTimeRemainingMS = reader.ReadInt32();
            int numSegments = reader.ReadInt32();
            for (int i = 0; i < numSegments; i++)
            {
                TreeSegment treeSegment = AddSegment(reader.ReadSingle());
                treeSegment._health = reader.ReadSingle();
            }

            return (int)(reader.BaseStream.Position - start);
        }

        /// <summary>
        /// Like Serialize, with each segment's id, so that both sides name a segment alike.
        /// </summary>
        public void NetworkEncode(NetOutgoingMessage outmsg)
        {
            outmsg.Write(_Id);
            outmsg.Write(_baseCenter.X);
            outmsg.Write(_baseCenter.Y);
            outmsg.Write(_trunkWidth);
            outmsg.Write(_growTimeRemainingMS);
            outmsg.Write(_treeSegments.Count);
            foreach (TreeSegment treeSegment in _treeSegments)
            {
                outmsg.Write(treeSegment._Id);
                outmsg.Write(treeSegment._rotation);
                outmsg.Write(treeSegment._health);
            }
        }

        public void NetworkDecode(NetIncomingMessage inmsg)
        {
            _Id = inmsg.ReadInt32();
            _baseCenter = new Vector2(inmsg.ReadFloat(), inmsg.ReadFloat());
            _trunkWidth = inmsg.ReadInt32();
            _growTimeRemainingMS = inmsg.ReadInt32();
            int numSegments = inmsg.ReadInt32();
            for (int i = 0; i < numSegments; i++)
            {
                int segmentId = inmsg.ReadInt32();
                TreeSegment treeSegment = AddSegment(inmsg.ReadFloat());
                treeSegment._health = inmsg.ReadFloat();

                _treeSegmentDict.Remove(treeSegment._Id);
                treeSegment._Id = segmentId;
                _treeSegmentDict.Add(segmentId, treeSegment);
            }
        }

        #endregion
    }
}
