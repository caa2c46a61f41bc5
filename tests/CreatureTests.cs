/*
 * Tests trees, burning tree segments and bushes on their own, and a hog's AI inside a small map
 * with a running server. The tree tests advance a tree by calling Update with chosen elapsed
 * times. As the asserted counts show, the third Tree constructor argument sets how many segments a
 * new tree starts with. Serialization is checked by writing two trees into one stream and reading
 * them back in turn. CreatureAITests swaps the game's static server for one started on a free
 * loopback port and restores the previous one on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using SignsOfLife.XML;
using SpaceGame.Background;
using SpaceGame.Entities;
using SpaceGame.Flora;
using SpaceGame.Network;
using SpaceGame.Utils;
using SpaceGame.XML;
using Xunit;
using TheGame = SpaceGame.SpaceGame;

namespace SpaceGame.Tests
{
    public class CreatureTests
    {
        /// <summary>
        /// The ground point on which tree and bush bases are placed.
        /// </summary>
        private static readonly Vector2 Base = new Vector2(100, 320);

        public CreatureTests()
        {
            MathUtils.Initialize();
        }

        private static GameTime Frame(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// A local game whose server is not running: nothing is dropped.
        /// </summary>
        private static void NoServer()
        {
            // A new server is set only when none is present, so a server another test put there is
            // kept.
            if (global::SpaceGame.SpaceGame._server == null)
            {
                global::SpaceGame.SpaceGame._server = new Server();
            }
        }

        /// <summary>
        /// The tree's segments from the base up.
        /// </summary>
        private static List<TreeSegment> Segments(Tree tree)
        {
            List<TreeSegment> segments = new List<TreeSegment>(tree._treeSegmentDict.Values);
            // Comparing b to a sorts by Y descending; the lowest segment on screen has the largest
            // Y, so the base comes first.
            segments.Sort((a, b) => b._position.Y.CompareTo(a._position.Y));
            return segments;
        }

        [Fact]
        public void ATreeGrowsASegmentEachGrowTimeOnTopUntilFullHeight()
        {
            Tree tree = new Tree(null, Base, 2, 3);
            // The tree starts with three segments, so index 2 is its top.
            TreeSegment oldTop = Segments(tree)[2];

            // 59 seconds must not be enough to add a segment.
            tree.Update(Frame(59000));
            Assert.Equal(3, tree._treeSegmentDict.Count);

            // Two minutes is the longest grow time.
            tree.Update(Frame(120000));
            // Exactly one segment is added on top. The former top keeps its place and loses its
            // taper, and the new top is tapered and can be found by its position.
            Assert.Equal(4, tree._treeSegmentDict.Count);
            TreeSegment newTop = Segments(tree)[3];
            Assert.Same(oldTop, Segments(tree)[2]);
            Assert.Same(newTop, tree.GetSegmentAt(newTop._position));
            Assert.True(newTop._tapered);
            Assert.False(oldTop._tapered);

            // The count must then equal MAX_SEGMENTS exactly, so growth stops at full height
            // however many steps follow.
            for (int i = 0; i < 20; i++)
            {
                tree.Update(Frame(120000));
            }
            Assert.Equal(Tree.MAX_SEGMENTS, tree._treeSegmentDict.Count);
        }

        [Fact]
        public void ATreeBreaksAtASegmentWithoutHealthAndDiesWhenBrokenAtItsBase()
        {
            // The server is set before the tree is built, so the break below runs with one that is
            // not running.
            NoServer();
            Tree tree = new Tree(null, Base, 2, 4);

            List<TreeSegment> segments = Segments(tree);
            // With no health, the third of four segments breaks the tree on the next update. It
            // and the segment above are removed, leaving two, and the new top takes the taper.
            segments[2]._health = 0;
            tree.Update(Frame(16));

            Assert.Equal(2, tree._treeSegmentDict.Count);
            Assert.Null(tree.GetSegmentAt(segments[2]._position));
            Assert.True(segments[1]._tapered);
            Assert.False(tree._isDead);

            // Once the base has no health the whole tree is dead and no longer collides at the
            // base.
            segments[0]._health = 0;
            tree.Update(Frame(16));

            Assert.True(tree._isDead);
            Assert.False(tree.IsPointColliding(segments[0]._position));
        }

        [Fact]
        public void TreesSavedOneAfterAnotherReadBackWithTheirByteCounts()
        {
            Tree first = new Tree(null, Base, 2, 3);
            // A health of 0.5 lets the read-back show that a segment's health survives.
            Segments(first)[1]._health = 0.5f;
            Tree second = new Tree(null, new Vector2(400, 320), 3, 5);

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // Both trees share one stream, so the first DeSerialize must stop exactly at the end
            // of its own tree for the second to read correctly.
            first.Serialize(writer);
            second.Serialize(writer);
            writer.Flush();
            stream.Position = 0;

            BinaryReader reader = new BinaryReader(stream);
            Tree firstRead = new Tree();
            Tree secondRead = new Tree();
            int read = firstRead.DeSerialize(reader);
            read += secondRead.DeSerialize(reader);

            // The two returned byte counts must add up to the whole stream.
            Assert.Equal(stream.Length, read);
            Assert.Equal(first._Id, firstRead._Id);
            Assert.Equal(3, firstRead._treeSegmentDict.Count);
            Assert.Equal(0.5f, Segments(firstRead)[1]._health);
            Assert.Equal(Segments(first)[2]._position, Segments(firstRead)[2]._position);
            Assert.Equal(second._baseCenter, secondRead._baseCenter);
            Assert.Equal(5, secondRead._treeSegmentDict.Count);
        }

        [Fact]
        public void ABurningTreeSegmentBurnsThroughInTwoSecondsThenDiesDown()
        {
            // The burning wraps the base segment of a two-segment tree.
            TreeSegment segment = Segments(new Tree(null, Base, 2, 2))[0];
            BurningTreeSegment burning = new BurningTreeSegment(segment);

            // Nineteen 100 ms steps, 1.9 s of burning, must leave the damage below 1.
            for (int i = 0; i < 19; i++)
            {
                burning.Burn();
                burning.Update(Frame(100), null);
            }
            Assert.True(burning.Damage < 1);

            // Another 200 ms brings the total to 2.1 s. Damage must equal 1 to three places, so it
            // stops at 1 rather than passing it.
            burning.Burn();
            burning.Update(Frame(200), null);
            Assert.Equal(1f, burning.Damage, 3);

            // Left alone, the fire dies down over the next two seconds.
            burning.Update(Frame(1000), null);
            // One second after burning stops the fire is still alive; after the next second it is
            // dead.
            Assert.False(burning.IsDead);
            burning.Update(Frame(1000), null);
            Assert.True(burning.IsDead);
        }

        [Fact]
        public void ABushStandsOnItsBaseWithLeavesOnItsLimbTipsMirroredWhenFlipped()
        {
            // A 40 by 60 trunk whose base runs from x 10 to 20, with one required limb tip at (5,
            // 10). Exactly one leaf cluster is required, so every bush has one cluster on that
            // tip.
            BushTrunkData trunkData = new BushTrunkData();
            trunkData.SpriteBounds = new Rectangle(0, 0, 40, 60);
            trunkData.BaseStartX = 10;
            trunkData.BaseEndX = 20;
            trunkData.RequiredLimbTips = new List<IntPoint> { new IntPoint(5, 10) };
            trunkData.OptionalLimbTips = new List<IntPoint>();
            trunkData.MinRequiredLeafClusters = 1;
            trunkData.MaxRequiredLeafClusters = 1;
            BushLeafClusterData leafData = new BushLeafClusterData();
            leafData.SpriteBounds = new Rectangle(0, 0, 10, 10);
            leafData.Origin = new Vector2(5, 5);
            BushData bushData = new BushData(1, "test", new List<BushLeafClusterData> { leafData },
                new List<BushTrunkData> { trunkData }, null, null, 0, 0, 60, 120, 0, 0, 0);

            // Each of twenty bushes is checked under whichever flip it comes out with.
            for (int i = 0; i < 20; i++)
            {
                Bush bush = new Bush(null, Base, bushData, 0);

                // The middle of the base (x 15 on the sprite) is on Base.
                float baseMidX = bush.Trunk.Flipped ? 25 : 15;
                // Flipping mirrors the base across the 40-wide sprite, so its middle moves from 15
                // to 40 - 15 = 25. The trunk's top-left is Base less that middle and less the 60
                // height.
                Assert.Equal(new Vector2(Base.X - baseMidX, Base.Y - 60), bush.Trunk.Position);
                // A point one above Base is on the bush, and one below it is not.
                Assert.True(bush.IsAtPoint(Base - new Vector2(0, 1)));
                Assert.False(bush.IsAtPoint(Base + new Vector2(0, 1)));

                // The cluster sits on the tip measured from the trunk's top-left: 5 across, or 35
                // when flipped.
                float tipX = bush.Trunk.Flipped ? 40 - 5 : 5;
                Assert.Single(bush.LeafClusters);
                Assert.Equal(bush.Trunk.Position + new Vector2(tipX, 10), bush.LeafClusters[0].Position);
                Assert.True(bush.IsAtPoint(bush.LeafClusters[0].Position));
            }
        }
    }

    /// <summary>
    /// Creatures in a small empty map of the started game (their animations come from Content/),
    /// with the host's server running.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class CreatureAITests : IDisposable
    {
        private readonly Server _server = new Server();
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the game's previous
        /// server before _server replaces it.
        /// </summary>
        private readonly Server _oldServer = TheGame._server;
        private readonly Map _map;

        public CreatureAITests(StartedGame game)
        {
            ContentHandler.Initialize(game.Game.Services, "Content", game.Game.Content);
            MathUtils.Initialize();

            // Binding to port 0 has the system pick a free port, and the listener is stopped at
            // once so the server can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server.Start(port);
            TheGame._server = _server;

            Config.ReadDataFiles();
            _map = new Map();
            _map.Prepare(3, 2);
            // The chunk array is indexed [row, column], three chunks across and two down, and is
            // put on the map before Initialize and InitializeChunks run.
            Chunk[,] chunks = new Chunk[2, 3];
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    chunks[y, x] = new Chunk(_map, x, y);
                }
            }
            _map._chunks = chunks;
            _map.Initialize();
            _map.InitializeChunks();
        }

        public void Dispose()
        {
            // Stops the server this instance started and restores the one saved at construction.
            _server.Stop();
            TheGame._server = _oldServer;
        }

        private static GameTime Frame(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        [Fact]
        public void AHurtHogRunsAtItsAttackerAttacksItInReachAndCalmsDownWhenItIsGone()
        {
            Hog hog = new Hog();
            hog.X = 500;
            hog.Y = 100;
            _map.AddMobToWorld(hog, false);
            // One update settles the hog in the map before it is hurt.
            hog.Update(Frame(16), _map);
            LivingEntity attacker = new LivingEntity(0, 0, 20, 40);
            attacker.CurGlobalCenter = hog.CurGlobalCenter + new Vector2(200, 0);

            // Being damaged by an attacker 200 to the right makes the hog angry and sends it
            // moving right, which is Direction 1.
            hog.DamagedByEntity(attacker);
            hog.Update(Frame(16), _map);
            Assert.Equal(AIState.ANGRY, hog.AIState);
            Assert.True(hog.isMoving);
            Assert.Equal(1, hog.Direction);

            // With the attacker 30 to the left and in reach, the hog stops and turns to face it,
            // which is Direction -1.
            attacker.CurGlobalCenter = hog.CurGlobalCenter - new Vector2(30, 0);
            hog.Update(Frame(16), _map);
            Assert.False(hog.isMoving);
            Assert.Equal(-1, hog.Direction);

            // Once the attacker is dead, one update clears the target and the hog goes back to
            // idle.
            attacker.IsDead = true;
            hog.Update(Frame(16), _map);
            Assert.Equal(AIState.IDLE, hog.AIState);
            Assert.Null(hog.Target);
        }
    }
}
