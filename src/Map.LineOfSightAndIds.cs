/*
 * Map line-of-sight tests, placing entities into chunks, day/night and gravity accessors, and
 * counters that hand out IDs for items, entities, prefabs and bushes. Each line-of-sight test
 * traces a Bresenham line through world points and turns each point into a tile. It passes the
 * tile's column through LoopInt against the column count, then asks IsTileBlockingGrab whether
 * that tile stops the line. DetermineEntityLoopOffsetX works on the horizontal seam at chunk
 * level. Each GetNext…ID method increments its counter and returns the new value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Utils;
using System.Xml.Serialization;
using SpaceGame.Prefabs;
using SpaceGame.Maps;
using SpaceGame.UI;
using SpaceGame.Entities.Items.Weapons.Guns;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Particles;
using SpaceGame.Items;

namespace SpaceGame
{
    partial class Map
    {
        public static int TILE_WIDTH = 32;
        public static int TILE_HEIGHT = 32;
        /// <summary>
        /// Chunk size is in the same world units as TILE_WIDTH, so a 2048-wide chunk spans 64 tiles
        /// of 32. GetChunkCols() * CHUNK_WIDTH is the full map width used for loop offsets.
        /// </summary>
        public static int CHUNK_WIDTH = 2048;
        public static int CHUNK_HEIGHT = 2048;

        private static int TILES_PER_ROW = 32;
        private static int TILES_PER_COL = 32;

        /// <summary>
        /// The number of chunk columns at each end of the map that count as next to the loop seam
        /// in DetermineEntityLoopOffsetX.
        /// </summary>
        public static readonly int LOOP_EXTRA_CHUNK_OFFSET = 2;

        private static string _tileTexturePath = "SpriteSheets/tileSpriteSheet";
        private static string _tileTextureMapPath = "SpriteSheets/tileSpriteSheetMap";

        public static int _lightingSubdivisions = 2;

        private static TileData _dummyTileData = new TileData(999, 0, new Rectangle[] { Rectangle.Empty }, false, false);

        /// <summary>
        /// Shared tile instance. IsLineOfSight compares tiles with it and lets it through when it
        /// lies inside the given static prefab's footprint.
        /// </summary>
        public static Tile _dummyTile = new Tile(_dummyTileData);

        public static bool _coloredLighting = false;

        /// <summary>
        /// The four sides come first (values 0-3) and the four diagonals after (4-7), each group in
        /// clockwise order starting from the top.
        /// </summary>
        public enum TileNeighbor
        {
            Top,
            Right,
            Bottom,
            Left,
            TopRight,
            BottomRight,
            BottomLeft,
            TopLeft,
        }

        public delegate void TileChangeHandler(Object map, TileChangeEventArgs tileProperties);

        /// <summary>
        /// Quarter-turn angles in radians; index 0 to 3 stands for 0, 90, 180 and 270 degrees.
        /// </summary>
        private static float[] _rotations = new float[]
        {
            (float)GeomUtils.DegreeToRadian(0), 
            (float)GeomUtils.DegreeToRadian(90),
            (float)GeomUtils.DegreeToRadian(180),
            (float)GeomUtils.DegreeToRadian(270) 
        };

        /// <summary>
        /// Same trace as the two-argument overload, except that a tile equal to _dummyTile inside
        /// the prefab's footprint is skipped, so the prefab's own tiles do not block the line. Null
        /// and slope tiles never block, and the first blocking tile returns false.
        /// </summary>
        public bool IsLineOfSight(Vector2 startPoint, Vector2 endPoint, StaticPrefab staticPrefab)
        {
            List<IntPoint> intPoints = GeomUtils.bresenham2d((int)startPoint.X, (int)startPoint.Y, (int)endPoint.X, (int)endPoint.Y);
            foreach (IntPoint intPoint in intPoints)
            {
                IntPoint tileLoc = GetTileLocAtPoint(intPoint);
                int curTileX = MathUtils.LoopInt(GetNumCols(), tileLoc.X);

                Tile curTile = GetTileUnsafe(curTileX, tileLoc.Y);
                if (curTile != null && !curTile.IsSlope)
                {
                    if (curTile == _dummyTile)
                    {
                        IntPoint staticStartTile = staticPrefab.GetStartTile();
                        // The footprint covers TileWidth columns and TileHeight rows from the
                        // start tile, both ends inclusive. A start tile of (10,5) with width 3 and
                        // height 2 covers columns 10-12 and rows 5-6.
                        if (curTileX >= staticStartTile.X && curTileX <= staticStartTile.X+staticPrefab.TileWidth-1
                            && tileLoc.Y >= staticStartTile.Y && tileLoc.Y <= staticStartTile.Y+staticPrefab.TileHeight-1)
                        {
                            continue;
                        }
                    }
                    if (IsTileBlockingGrab(curTileX, tileLoc.Y))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false at the first traced tile that is non-null, not a slope and blocking;
        /// otherwise true.
        /// </summary>
        public bool IsLineOfSight(Vector2 startPoint, Vector2 endPoint)
        {
            List<IntPoint> intPoints = GeomUtils.bresenham2d((int)startPoint.X, (int)startPoint.Y, (int)endPoint.X, (int)endPoint.Y);
            foreach (IntPoint intPoint in intPoints)
            {
                IntPoint tileLoc = GetTileLocAtPoint(intPoint);
                int curTileX = MathUtils.LoopInt(GetNumCols(), tileLoc.X);

                Tile curTile = GetTileUnsafe(curTileX, tileLoc.Y);
                if (curTile != null && !curTile.IsSlope && IsTileBlockingGrab(curTileX, tileLoc.Y))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A looser test than IsLineOfSight: the tile counts as visible if a line to any of its
        /// four corners reaches it. Slope and null tiles get no exemption here, so
        /// IsTileBlockingGrab alone decides whether a traced tile blocks.
        /// </summary>
        public bool IsTileInLineOfSightPermissive(Vector2 startPoint, IntPoint endTileLoc)
        {
            // Rows above or below the map are never visible. Columns are not range-checked here.
            if (endTileLoc.Y < 0 || endTileLoc.Y >= GetNumRows())
            {
                return false;
            }

            // Here we need to determine if any significant portion of the end tile is in line of sight
            // Instead of checking only the center of the tile, we check 4 points at the 4 corners of the tile
            // Then if any one of the lines have a clear distance to that point we will declare the whole tile in line of sight
            IntPoint[] cornerPoints = new IntPoint[]
            {
                new IntPoint(endTileLoc.X*Map.TILE_WIDTH, endTileLoc.Y*Map.TILE_HEIGHT),
                new IntPoint(endTileLoc.X*Map.TILE_WIDTH+Map.TILE_WIDTH-1, endTileLoc.Y*Map.TILE_HEIGHT),
                new IntPoint(endTileLoc.X*Map.TILE_WIDTH+Map.TILE_WIDTH-1, endTileLoc.Y*Map.TILE_HEIGHT+Map.TILE_HEIGHT-1),
                new IntPoint(endTileLoc.X*Map.TILE_WIDTH, endTileLoc.Y*Map.TILE_HEIGHT+Map.TILE_HEIGHT-1)
            };

            bool fullyInLineOfSight = false;

            // For end tile (3,2) with 32-unit tiles, the corners are (96,64), (127,64), (127,95)
            // and (96,95), the last point inside the tile on each side.
            foreach (IntPoint cornerPoint in cornerPoints)
            {
                List<IntPoint> intPoints = GeomUtils.bresenham2d((int)startPoint.X, (int)startPoint.Y, cornerPoint.X, cornerPoint.Y);
                // Logs the start point and the end tile when a trace is longer than 1000 points;
                // the check still goes on.
                if (intPoints.Count > 1000)
                {
                    Console.WriteLine(startPoint + ", " + endTileLoc.X + "," + endTileLoc.Y);
                }

                bool pointInLineOfSight = false;
                foreach (IntPoint intPoint in intPoints)
                {
                    IntPoint tileLoc = GetTileLocAtPoint(intPoint);
                    // Reaching the end tile returns true before that tile's own blocking state is
                    // checked, so a solid end tile can still be visible. The comparison uses the
                    // column before LoopInt, matching corners built from endTileLoc.X.
                    if (tileLoc.X == endTileLoc.X && tileLoc.Y == endTileLoc.Y)
                    {
                        return true;
                    }

                    int curTileX = MathUtils.LoopInt(GetNumCols(), tileLoc.X);
                    // A blocking tile ends this corner's trace, and pointInLineOfSight is set to
                    // true to mark that the trace was stopped.
                    if (IsTileBlockingGrab(curTileX, tileLoc.Y))
                    {
                        pointInLineOfSight = true;
                        break;
                    }
                }
                if (!pointInLineOfSight)
                {
                    fullyInLineOfSight = true;
                }
            }

            // fullyInLineOfSight is set only when a corner's trace runs out without meeting a
            // blocking tile or the end tile. If every trace is stopped, it stays false.
            return fullyInLineOfSight;
        }

        /// <summary>
        /// Returns the X shift that puts an entity on the player's side of the loop seam. With 10
        /// chunk columns and LOOP_EXTRA_CHUNK_OFFSET 2, an entity in chunk 8 or 9 while the player
        /// is in chunk 0 or 1 gets -10 * 2048 = -20480. The mirrored case gets +20480, and anything
        /// else gets 0.
        /// </summary>
        public float DetermineEntityLoopOffsetX(Entity entity)
        {
            float offset = 0;
            // if mob is at right edge and player is at left edge
            if (entity.CurChunk.X > GetChunkCols() - 1 - LOOP_EXTRA_CHUNK_OFFSET && SpaceGame._playerEntity.CurChunk.X < LOOP_EXTRA_CHUNK_OFFSET)
            {
                offset = -(GetChunkCols() * CHUNK_WIDTH);
            }
            // if mob is at left edge and player at right edge
            if (entity.CurChunk.X < LOOP_EXTRA_CHUNK_OFFSET && SpaceGame._playerEntity.CurChunk.X > GetChunkCols() - 1 - LOOP_EXTRA_CHUNK_OFFSET)
            {
                offset = GetChunkCols() * CHUNK_WIDTH;
            }

            return offset;
        }

        /// <summary>
        /// The entity goes into the chunk under its global center. When GetChunkAtPoint returns
        /// null, the entity is not added anywhere; AddDynamicEntity follows the same rule.
        /// </summary>
        public void AddLivingEntity(LivingEntity livingEntity)
        {
           Chunk chunk = GetChunkAtPoint(livingEntity.GetGlobalCenter());
           if (chunk !=  null)
           {
               chunk.MoveMobToChunk(livingEntity);
           }
        }

        public void AddDynamicEntity(DynamicEntity dynamicEntity)
        {
            Chunk chunk = GetChunkAtPoint(dynamicEntity.GetGlobalCenter());
            if (chunk != null)
            {
                chunk.AddDynamicEntity(dynamicEntity);
            }
        }

        public bool UpdatingTime
        {
            get { return _updatingTime; }
            set { _updatingTime = value; }
        }

        /// <summary>
        /// IsDay and IsNight split at _lightPercent 0.5, with exactly 0.5 counted as night, so they
        /// never both return true.
        /// </summary>
        public bool IsDay()
        {
            if (_lightPercent > 0.5f)
            {
                return true;
            }
            return false;
        }

        public bool IsNight()
        {
            if (_lightPercent <= 0.5f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses integer division: with _nightDuration 600 and _dawnDuration 100, dawn starts at 300
        /// and DayStartTime is 400. A night duration of 601 also gives 300.
        /// </summary>
        public int DawnStartTime
        {
            get { return (_nightDuration / 2); }
        }

        public int DawnDuration
        {
            get { return _dawnDuration; }
        }

        public int DayStartTime
        {
            get { return (_nightDuration / 2) + _dawnDuration; }
        }

        public float Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public bool SpawningEnabled
        {
            get { return _spawningEnabled; }
            set { _spawningEnabled = value; }
        }

        public MapGenType MapGenType
        {
            get { return _worldGenType; }
            set { _worldGenType = value; }
        }

        public int HighestItemID
        {
            get { return _highestItemID; }
            set { _highestItemID = value; }
        }

        /// <summary>
        /// Pre-increments, so with HighestItemID at 0 the first ID handed out is 1, and setting
        /// HighestItemID to N makes the next call return N+1. The other GetNext…ID methods follow
        /// the same pattern with their own counters.
        /// </summary>
        public int GetNextItemID()
        {
            _highestItemID++;
            return _highestItemID;
        }

        public int HighestLivingEntityID
        {
            get { return _highestLivingEntityID; }
            set { _highestLivingEntityID = value; }
        }

        public int GetNextLivingEntityID()
        {
            _highestLivingEntityID++;
            return _highestLivingEntityID;
        }

        public int HighestDynamicEntityID
        {
            get { return _highestDynamicEntityID; }
            set { _highestDynamicEntityID = value; }
        }

        public int GetNextDynamicEntityID()
        {
            _highestDynamicEntityID++;
            return _highestDynamicEntityID;
        }

        public int HighestStaticPrefabID
        {
            get { return _highestStaticPrefabID; }
            set { _highestStaticPrefabID = value; }
        }

        public int GetNextStaticPrefabID()
        {
            _highestStaticPrefabID++;
            return _highestStaticPrefabID;
        }

        public int HighestBushID
        {
            get { return _highestBushID; }
            set { _highestBushID = value; }
        }

        public int GetNextBushID()
        {
            ++_highestBushID;
            return _highestBushID;
        }

        public int HighestBushTrunkID
        {
            get { return _highestBushTrunkID; }
            set { _highestBushTrunkID = value; }
        }

        public int GetNextBushTrunkID()
        {
            ++_highestBushTrunkID;
            return _highestBushTrunkID;
        }

        public int HighestBushLeafClusterID
        {
            get { return _highestBushLeafClusterID; }
            set { _highestBushLeafClusterID = value; }
        }

        public int GetNextBushLeafClusterID()
        {
            ++_highestBushLeafClusterID;
            return _highestBushLeafClusterID;
        }

        /// <summary>
        /// Calls Update on the given entity itself numSteps times with the same gameTime, so that
        /// entity is moved, not a copy. A numSteps of 0 or less returns its current Pos.
        /// </summary>
        public Vector2 DetermineDynamicEntityEndPoint(GameTime gameTime, DynamicEntity dynamicEntity, int numSteps)
        {
            for (int i = 0; i < numSteps; ++i)
            {
                dynamicEntity.Update(gameTime, this);
            }
            return dynamicEntity.Pos;
        }

        private static List<int> _tilesMobCanSpawnOn = new List<int>()
        {
            2, 14, 3, 13
        };

        private static List<int> _backgroundTilesMobCanSpawnOn = new List<int>()
        {
            0
        };
    }
}
