/*
 * Keeps tile changes consistent with elevator pairing and per-tile lighting. ServerChangedBlock
 * looks at the tile being replaced and the one being placed. Removing an activated elevator piece
 * reverts its partner. Placing a deactivated piece scans up to six columns sideways for a matching
 * partner and, if it finds one, rewrites both tiles through Map.SetTileByID. ClientChangedBlock
 * adds or removes a blue static light for activated elevator tiles, tracked in a static dictionary
 * keyed by tile coordinates so a later change can find that light again. Removing dirt also
 * releases any bush, planted seed or tree on that tile.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using System.Collections.Generic;

namespace SpaceGame
{
    class TileHandler
    {
        /// <summary>
        /// Maps an "x,y" key to the light LightTile placed there, so UnLightTile can remove exactly
        /// that light from the map.
        /// </summary>
        static Dictionary<string, StaticLightSource> _staticLightSourceByLocationDict = new Dictionary<string, StaticLightSource>();
        static int ELEVATOR_GAP_MIN_RANGE = 2;
        /// <summary>
        /// The scan loops run i from 1 to this value plus 1, so with 5 they test up to 6
        /// neighbouring columns.
        /// </summary>
        static int ELEVATOR_GAP_MAX_RANGE = 5;

        /// <summary>
        /// Builds a new Tile from the config entry for tileId; when Config has no entry it returns
        /// null, which callers must handle.
        /// </summary>
        public static Tile GetNewTileByID(int tileId)
        {
            Entities.Items.Armor.TileData newTileData = Config.GetTileConfigData(tileId);
            if (newTileData != null)
            {
                Tile newTile = new Tile(newTileData);
                return newTile;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false when nothing changes: no tile before or after, or the same ID. It also
        /// returns false when a placed elevator piece was paired, because the pairing has already
        /// written both tiles through SetTileByID. It returns true otherwise, including after every
        /// removal and every unpaired placement.
        /// </summary>
        public static bool ServerChangedBlock(Map map, int x, int y, Tile curTile, Tile newTile)
        {
            //server checks for validation
            if (newTile == null)
            {
                if (curTile == null)
                {
                    return false;
                }
                else
                {
                    // The flip flag picks the scan direction: flipped pieces search rightward
                    // (x+i) for their partner, and unflipped pieces search leftward (x-i).
                    TileType curTileType = (TileType)curTile.TileID;
                    bool flipped = curTile._flipped;
                    switch (curTileType)
                    {
                        // Removing a deactivated shaft touches no neighbour.
                        case TileType.TILE_ELEVATOR_SHAFT_RIGHT_DEACTIVATED:
                            break;
                        case TileType.TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED:
                            if (flipped)
                            {
                                RemovedElevatorShaftLeft(map, x, y);
                            }
                            else
                            {
                                RemovedElevatorShaftRight(map, x, y);
                            }
                            break;
                        case TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED:
                            if (flipped)
                            {
                                RemovedElevatorTopLeft(map, x, y);
                            }
                            else
                            {
                                RemovedElevatorTopRight(map, x, y);
                            }
                            break;
                        // Clearing dirt releases whatever grows on that tile through the three map
                        // calls.
                        case TileType.TILE_DIRT:
                            {
                                map.ReleaseBushOnTile(x, y);
                                map.ReleasePlantedSeedOnTile(x, y);
                                map.ReleaseTreeOnTile(x, y);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            else
            {
                if (curTile != null)
                {
                    // Only the IDs are compared, so a tile replaced by the same ID with a
                    // different flip flag is still treated as no change.
                    if (curTile.TileID == newTile.TileID)
                    {
                        return false;
                    }
                    else
                    {
                        // The old tile is torn down first, so an activated partner reverts before
                        // the new tile's own partner scan runs.
                        TileType curTileType = (TileType)curTile.TileID;
                        bool curFlipped = curTile._flipped;
                        switch (curTileType)
                        {
                            case TileType.TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED:
                                {
                                    if (curFlipped)
                                    {
                                        RemovedElevatorShaftLeft(map, x, y);
                                    }
                                    else
                                    {
                                        RemovedElevatorShaftRight(map, x, y);
                                    }
                                    break;
                                }
                            case TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED:
                                {
                                    if (curFlipped)
                                    {
                                        RemovedElevatorTopLeft(map, x, y);
                                    }
                                    else
                                    {
                                        RemovedElevatorTopRight(map, x, y);
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                // Only deactivated shaft and top pieces start a partner search, and that search's
                // result becomes this method's return value; any other type falls through to
                // return true.
                TileType newTileType = (TileType)newTile.TileID;
                bool flipped = newTile._flipped;
                switch (newTileType)
                {
                    case TileType.TILE_ELEVATOR_SHAFT_RIGHT_DEACTIVATED:
                        {
                            if (flipped)
                            {
                                return PlacedElevatorShaftLeft(map, x, y);
                            }
                            else
                            {
                                return PlacedElevatorShaftRight(map, x, y);
                            }
                        }
                    case TileType.TILE_ELEVATOR_TOP_RIGHT_DEACTIVATED:
                        {
                            if (flipped)
                            {
                                return PlacedElevatorTopLeft(map, x, y);
                            }
                            else
                            {
                                return PlacedElevatorTopRight(map, x, y);
                            }
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Handles lighting only. It unlights an outgoing activated elevator tile and lights an
        /// incoming one, and returns early when both tiles are null or the ID is unchanged. When
        /// curTile is null and newTile is set, only the lighting step runs.
        /// </summary>
        public static void ClientChangedBlock(Map map, int tileX, int tileY, Tile curTile, Tile newTile)
        {
            if (newTile == null)
            {
                if (curTile == null)
                {
                    return;
                }
                else
                {
                    TileType curTileType = (TileType)curTile.TileID;
                    switch (curTileType)
                    {
                        case TileType.TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED:
                            // UnLightTile does nothing if no light was recorded for this
                            // coordinate.
                            UnLightTile(map, tileX, tileY);
                            break;
                        case TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED:
                            UnLightTile(map, tileX, tileY);
                            break;
                        default:
                            break;
                    }
                    return;
                }
            }
            else if (curTile != null)
            {
                if (curTile.TileID == newTile.TileID)
                {
                    return;
                }
                else
                {
                    TileType curTileType = (TileType)curTile.TileID;
                    switch (curTileType)
                    {
                        case TileType.TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED:
                            UnLightTile(map, tileX, tileY);
                            break;
                        case TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED:
                            UnLightTile(map, tileX, tileY);
                            break;
                        default:
                            break;
                    }
                }
            }

            // newTile is never null here, because both branches for a null newTile return above.
            TileType newTileType = (TileType)newTile.TileID;
            switch (newTileType)
            {
                case TileType.TILE_ELEVATOR_SHAFT_RIGHT_DEACTIVATED:
                    break;
                case TileType.TILE_ELEVATOR_SHAFT_RIGHT_ACTIVATED:
                    // LightTile replaces any light already recorded at this coordinate, so
                    // repeated activations do not stack lights.
                    LightTile(map, tileX, tileY, (float)2);
                    break;
                case TileType.TILE_ELEVATOR_TOP_RIGHT_DEACTIVATED:
                    break;
                case TileType.TILE_ELEVATOR_TOP_RIGHT_ACTIVATED:
                    LightTile(map, tileX, tileY, (float)2);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recalculates lighting for the static lights listed as nearby in the chunk that holds the
        /// tile. Only lights that intersect the screen rectangle anchored at the map's screen
        /// position, and that contain a point 16 units right of and below the tile's top-left
        /// corner, are recalculated. For example, tile (4,2) tests the point (4*TILE_WIDTH+16,
        /// 2*TILE_HEIGHT+16).
        /// </summary>
        public static void HandleStaticLights(Map map, int tileX, int tileY, Tile curTile, Tile newTile)
        {
            Rectangle screenRect = new Rectangle((int)map._screenGameFieldPosition.X, (int)map._screenGameFieldPosition.Y, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_WIDTH);
            Chunk chunk = map.GetChunkAtTile(tileX, tileY);
            List<StaticLightSource> lightSources = chunk.NearbyStaticLightSources;
            foreach (var light in lightSources)
            {
                if (light.IntersectsRect(screenRect) && light.IsPointWithin(new Vector2(tileX * Map.TILE_WIDTH + 16, tileY * Map.TILE_HEIGHT + 16)))
                {
                    light.CalculateLighting();
                }
            }
        }

        /// <summary>
        /// Scans rightward from x+1 to x+6 for a tile with ID 105. The first match turns both tiles
        /// into ID 106, passing true for this tile and false for the partner, and the method
        /// returns false. The scan stops at the map's last column and returns true if nothing
        /// matched. Tiles in between do not block it, and the partner's flip flag is not checked.
        /// For example, x=10 checks columns 11 to 16, while x = numCols-3 checks only two columns.
        /// </summary>
        public static bool PlacedElevatorShaftLeft(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                // Only the column is bounds-checked before GetTileUnsafe; y is passed through as
                // given.
                if (x + i >= map.GetNumCols())
                {
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x + i, y);
                    if (newTile != null)
                    {
                        if (newTile.TileID == 105)    //shaft left 
                        {
                            map.SetTileByID(x, y, 106, true, 0, true);
                            map.SetTileByID(x + i, y, 106, false, 0, true);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Scans rightward up to six columns for the first tile with ID 106 and sets it back to 105
        /// with false, then stops. The flip flag is not checked, and if nothing matches, the
        /// neighbours stay unchanged.
        /// </summary>
        public static void RemovedElevatorShaftLeft(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x + i >= map.GetNumCols())
                {
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x + i, y);
                    if (newTile != null)
                    {
                        if (newTile.TileID == 106)      //shaft right
                        {
                            map.SetTileByID(x + i, y, 105, false, 0, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors PlacedElevatorShaftLeft leftward from x-1 to x-6, stopping below column 0, and
        /// needs the partner to be a flipped 105. An unflipped 105 is skipped and the scan goes on.
        /// On a match, this tile gets 106 with false and the partner 106 with true. For example,
        /// x=3 checks columns 2, 1 and 0, then breaks at i=4.
        /// </summary>
        public static bool PlacedElevatorShaftRight(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x - i < 0)
                {
                    //min bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x - i, y);
                    if (newTile != null)
                    {
                        bool newFlipped = newTile._flipped;
                        if (newTile.TileID == 105)
                        {
                            if (newFlipped)     //find shaft left
                            {
                                map.SetTileByID(x, y, 106, false, 0, true);
                                map.SetTileByID(x - i, y, 106, true, 0, true);
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Scans leftward for the first flipped tile with ID 106 and sets it back to 105 with true.
        /// Unflipped 106 tiles are passed over.
        /// </summary>
        public static void RemovedElevatorShaftRight(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x - i < 0)
                {
                    //min bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x - i, y);
                    if (newTile != null)
                    {
                        bool newFlipped = newTile._flipped;
                        if (newTile.TileID == 106)
                        {
                            if (newFlipped)    //find shaft left
                            {
                                map.SetTileByID(x - i, y, 105, true, 0, true);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like PlacedElevatorShaftLeft with different IDs: a 103 found within six columns to
        /// the right turns both tiles into 104 and the method returns false. It returns true at the
        /// edge or when nothing matches.
        /// </summary>
        public static bool PlacedElevatorTopLeft(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x + i >= map.GetNumCols())
                {
                    //max bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x + i, y);
                    if (newTile != null)
                    {
                        if (newTile.TileID == 103)
                        {
                            map.SetTileByID(x, y, 104, true, 0, true);
                            map.SetTileByID(x + i, y, 104, false, 0, true);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Scans rightward for the first 104 and sets it back to 103 with false; the flip flag is
        /// not checked.
        /// </summary>
        public static void RemovedElevatorTopLeft(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x + i >= map.GetNumCols())
                {
                    //max bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x + i, y);
                    if (newTile != null)
                    {
                        if (newTile.TileID == 104)
                        {
                            map.SetTileByID(x + i, y, 103, false, 0, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans leftward down to column 0 for a flipped 103 and skips unflipped ones. On a match
        /// it sets this tile to 104 with false and the partner to 104 with true, then returns
        /// false.
        /// </summary>
        public static bool PlacedElevatorTopRight(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x - i < 0)
                {
                    //min bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x - i, y);
                    if (newTile != null)
                    {
                        bool newFlipped = newTile._flipped;
                        if (newTile.TileID == 103)
                        {
                            if (newFlipped)
                            {
                                map.SetTileByID(x, y, 104, false, 0, true);
                                map.SetTileByID(x - i, y, 104, true, 0, true);
                                return false;
                            }
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Scans leftward for the first flipped 104 and sets it back to 103 with true, then stops.
        /// </summary>
        public static void RemovedElevatorTopRight(Map map, int x, int y)
        {
            for (int i = 1; i <= ELEVATOR_GAP_MAX_RANGE + 1; i++) //+1 for the iteration
            {
                if (x - i < 0)
                {
                    //min bound
                    break;
                }
                else
                {
                    Tile newTile = map.GetTileUnsafe(x - i, y);
                    if (newTile != null)
                    {
                        bool newFlipped = newTile._flipped;
                        if (newTile.TileID == 104)
                        {
                            if (newFlipped)
                            {
                                map.SetTileByID(x - i, y, 103, true, 0, true);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places a blue light at the tile's centre, x*TILE_WIDTH + TILE_WIDTH/2 using integer
        /// division, and records it under a key such as "3,7" for tile (3,7). The amount argument
        /// is accepted, but the light's values are fixed in this method.
        /// </summary>
        public static void LightTile(Map map, int x, int y, float amount)
        {
            StaticLightSource l = new StaticLightSource(x * Map.TILE_WIDTH + Map.TILE_WIDTH / 2, y * Map.TILE_HEIGHT + Map.TILE_HEIGHT/2, 1, 1, 3f, Color.Blue);
            string tileLocation = x + "," + y;
            // An existing entry is removed first, because Dictionary.Add throws on a duplicate key
            // and the old light would otherwise remain on the map.
            if (_staticLightSourceByLocationDict.ContainsKey(tileLocation))
            {
                UnLightTile(map, x, y);
            }
            map.AddStaticLight(l);
            _staticLightSourceByLocationDict.Add(tileLocation, l);
        }

        /// <summary>
        /// Does nothing when no light is recorded for the coordinate. Otherwise it removes the
        /// light from the map and drops the entry, so LightTile can add a new one there later.
        /// </summary>
        public static void UnLightTile(Map map, int x, int y)
        {
            string tileLocation = x + "," + y;
            if (_staticLightSourceByLocationDict.ContainsKey(tileLocation))
            {
                StaticLightSource l = _staticLightSourceByLocationDict[tileLocation];
                map.RemoveStaticLight(l);
                _staticLightSourceByLocationDict.Remove(tileLocation);
            }
        }
    }
}
