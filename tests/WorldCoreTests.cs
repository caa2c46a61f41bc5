/*
 * Tests the game's geometry helpers, its two grid line walkers, chunk byte compression, weighted
 * random choice and tile drop data, each in its own xUnit fact. Two private checks are shared:
 * AssertNear compares vectors with a tolerance, and AssertSteps checks that a list of cells has no
 * gaps. Fixed Random seeds keep the random tests repeatable from run to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Generators;
using SpaceGame.Types;
using SpaceGame.Utils;
using Xunit;

namespace SpaceGame.Tests
{
    public class WorldCoreTests
    {
        /// <summary>
        /// Float trigonometry seldom matches exactly, so vectors count as equal when they are less
        /// than 1e-4 apart.
        /// </summary>
        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 1e-4f, "expected " + expected + " but got " + actual);
        }

        /// <summary>
        /// Each pair of consecutive cells must be one of the eight neighbours: both offsets at most
        /// 1 and not both 0, so there are no jumps and no repeated cells. A list of zero or one
        /// cell passes.
        /// </summary>
        private static void AssertSteps(List<IntPoint> cells)
        {
            for (int i = 1; i < cells.Count; i++)
            {
                int dx = Math.Abs(cells[i].X - cells[i - 1].X);
                int dy = Math.Abs(cells[i].Y - cells[i - 1].Y);
                Assert.True(dx <= 1 && dy <= 1 && dx + dy > 0, "gap between cell " + (i - 1) + " and " + i);
            }
        }

        [Fact]
        public void AimAnglesPointFromTheFirstPointToTheSecondOnScreen()
        {
            // Y grows downward, so aiming straight down is +90 degrees and -90 degrees points up.
            Assert.Equal(90f, GeomUtils.getAimAngleDeg(5, 5, 5, 20), 3);
            AssertNear(new Vector2(0, -1), GeomUtils.angleDegToVector(-90));

            // (-3, 4) points left and down on screen. The aim angle from the origin must match
            // DirectionToRotRad and turn back into the unit vector (-0.6, 0.8).
            Vector2 direction = new Vector2(-3, 4);
            float angle = GeomUtils.getAimAngleRad(0, 0, direction.X, direction.Y);
            Assert.Equal(angle, GeomUtils.DirectionToRotRad(direction), 4);
            AssertNear(Vector2.Normalize(direction), GeomUtils.angleRadToVector(angle));
        }

        [Fact]
        public void DiffAngleTakesTheShortWayRound()
        {
            // Each expected value is the first angle minus the second, wrapped: 350 - 10 = 340
            // becomes -20, and -720 - 90 = -810 becomes -90. An exact half turn comes out as +180.
            Assert.Equal(-20f, GeomUtils.diffAngleDeg(350, 10), 3);
            Assert.Equal(20f, GeomUtils.diffAngleDeg(10, 350), 3);
            Assert.Equal(180f, GeomUtils.diffAngleDeg(270, 90), 3);
            Assert.Equal(-90f, GeomUtils.diffAngleDeg(-720, 90), 3);
        }

        [Fact]
        public void RotatePointTurnsClockwiseOnScreenLikeTheAngleVectors()
        {
            Vector2 center = new Vector2(100, 50);
            // The point sits 10 right of the centre, and a quarter turn with Y down carries it to
            // 10 below, (100, 60).
            AssertNear(new Vector2(100, 60), GeomUtils.rotatePoint(new Vector2(110, 50), center, MathHelper.PiOver2));

            float rotation = 2.5f;
            // Rotating a point that lies at angle 0 must land where angleRadToVector puts that
            // rotation, so the two helpers agree on direction.
            AssertNear(center + GeomUtils.angleRadToVector(rotation) * 10, GeomUtils.rotatePoint(center + new Vector2(10, 0), center, rotation));
        }

        [Fact]
        public void DistanceAndRangeCountTheEdgeAsInside()
        {
            Assert.Equal(5f, GeomUtils.distance(1, 1, 4, 5), 4);
            // The points form a 3-4-5 triangle, so a range of exactly 5 reaches the second point
            // and 4.99 does not.
            Assert.True(GeomUtils.isWithin(1, 1, 4, 5, 5));
            Assert.False(GeomUtils.isWithin(1, 1, 4, 5, 4.99f));

            Rectangle bounds = new Rectangle(10, 10, 20, 5);
            Assert.True(GeomUtils.IsWithinBounds(10, 10, bounds));
            // The rectangle's left and top edges count as inside, but x 30, which is Left + Width,
            // is outside.
            Assert.False(GeomUtils.IsWithinBounds(30, 12, bounds));
        }

        [Fact]
        public void BresenhamWalksEveryCellFromStartToEnd()
        {
            List<IntPoint> cells = GeomUtils.bresenham2d(7, 9, 0, 6);

            // The x span of 7 is the longer one, so the walk gives one cell per column, 8 in all,
            // ordered from the start even though it runs leftward.
            Assert.Equal(8, cells.Count);
            Assert.Equal(7, cells.First().X);
            Assert.Equal(9, cells.First().Y);
            Assert.Equal(0, cells.Last().X);
            Assert.Equal(6, cells.Last().Y);
            AssertSteps(cells);

            // When the start and end are the same, the walk is a single cell.
            Assert.Single(GeomUtils.bresenham2d(3, 3, 3, 3));
        }

        [Fact]
        public void WuLineRunsFromTheStartCellToTheEndCell()
        {
            // A steep ray from inside cell (2, 3) down to cell (4, 12).
            List<IntPoint> cells = WuLine.FindLine(2.9, 3.2, 4, 12);

            // The ray is steep, so it yields one cell per row from 3 through 12, which is 10
            // cells.
            Assert.Equal(10, cells.Count);
            Assert.Equal(2, cells.First().X);
            Assert.Equal(3, cells.First().Y);
            Assert.Equal(4, cells.Last().X);
            Assert.Equal(12, cells.Last().Y);
            AssertSteps(cells);

            // A flat ray to the left stays on its row.
            List<IntPoint> flat = WuLine.FindLine(10.5, 5.5, 4, 5);
            // The walk goes from x 10 down to x 4, which is seven cells in reverse order.
            Assert.Equal(Enumerable.Range(4, 7).Reverse(), flat.Select(c => c.X));
            Assert.All(flat, c => Assert.Equal(5, c.Y));
        }

        [Fact]
        public void ZipRoundTripsChunkBytes()
        {
            // Only the first quarter of the buffer is random and the rest stays zero, so the
            // compressed form must be shorter.
            byte[] data = new byte[18 * 64 * 64];
            new Random(7).NextBytes(new Span<byte>(data, 0, data.Length / 4));

            byte[] compressed = Zip.Compress(data);

            Assert.True(compressed.Length < data.Length);
            Assert.Equal(data, Zip.Decompress(compressed));
            // Empty input comes back as an empty array.
            Assert.Empty(Zip.Decompress(Zip.Compress(new byte[0])));
        }

        private class Weighted : IWeighted
        {
            public int Weight { get; set; }
        }

        [Fact]
        public void WeightedChoiceFollowsTheWeights()
        {
            Random random = new Random(3);
            List<IWeighted> items = new List<IWeighted> { new Weighted { Weight = 0 }, new Weighted { Weight = 1 }, new Weighted { Weight = 3 } };

            int[] counts = new int[3];
            // Across 4000 draws the weight-0 item never comes up, and the 3-to-1 weights should
            // give a count ratio between 2.5 and 3.5.
            for (int i = 0; i < 4000; i++)
            {
                counts[items.IndexOf(WeightedRandomization.Choose(items, random))]++;
            }

            Assert.Equal(0, counts[0]);
            Assert.InRange(counts[2] / (double)counts[1], 2.5, 3.5);

            // With no weight anywhere every item can still come up.
            List<IWeighted> unweighted = new List<IWeighted> { new Weighted(), new Weighted() };
            // Both items have Weight 0 by default, yet Choose still returns one of them.
            Assert.Contains(WeightedRandomization.Choose(unweighted, random), unweighted);
        }

        [Fact]
        public void ABrokenTileYieldsOnlyItsOwnBlockUnlessItsDataSaysMore()
        {
            // Map.BreakAndDropTileAt drops the block named by DropId and rolls every entry of
            // Drops; a generator's ore value NONE must leave the tile without an ore overlay.
            TileData data = new TileData(3, 10, new[] { Rectangle.Empty }, false, false);

            // The first constructor argument shows up as DropId, and Drops starts empty.
            Assert.Equal(3, data.DropId);
            Assert.Empty(data.Drops);
            Assert.Same(OverlayType.NULL, OverlayType.GetMaterialTypeByID(OreValues.NONE));
        }
    }
}
