/*
 * Runs the map's per-frame simulation and answers tile and position queries. Update picks the
 * lighting grid resolution and applies queued static light changes. It then advances world
 * rotation, the day clock and sun light, active chunks, players, dropped items, burning tiles,
 * decals and effects in a fixed order. IsTileWalkable treats any foreground tile as solid and is
 * shared by the ray-cast point lights, entity settling and the fit tests. The add and remove
 * methods keep shared collections in step: the player dictionary and list, the static light list,
 * the active chunk list and InventoryItem's static local-item collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using log4net;
using SpaceGame.Utils;
using SpaceGame.Particles;
using SpaceGame.UI;
using SpaceGame.Items;
using SpaceGame.Entities;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Data.SQLite;
using SpaceGame.Background;
using ProjectMercury.Emitters;
using SpaceGame.Effects;

namespace SpaceGame
{
    partial class Map
    {

        /// <summary>
        /// Casts a cone of rays from a pixel position into the lighting grid. Each ray's strength
        /// fades near the cone's edges, is cut by solid tiles and falls off over its second half. A
        /// cell is only ever raised to a ray's strength.
        /// </summary>
        public void pointLightDynamic(int posX,int posY, float centerRotation, float angleSpread, float range)
        {
            int xToGo = posX;
            int yToGo = posY;

            int tileX = (posX) / 32;
            int tileY = (posY) / 32;

            // Rotation is offset by -90 degrees and then wrapped with a single add or subtract of
            // 360, so inputs from -270 to 450 land in 0..360; for example 30 becomes -60 and then
            // 300.
            centerRotation -= 90;

            if (centerRotation < 0)
            {
                centerRotation += 360;
            }

            if (centerRotation > 360)
            {
                centerRotation -= 360;
            }

            // Rays are spaced about two degrees apart: angleStep is half the integer part of the
            // spread, and angleStepSize divides the full spread by it. For angleSpread 90,
            // angleStep is 45 and the step is 2, so the loop casts 46 rays from center-45 to
            // center+45, both edges included.
            int angleStep = (int)angleSpread / 2;

            float angleStepSize = (float)angleSpread / angleStep;

            float curAngle = (float)centerRotation - (float)angleSpread / 2;

            // Sampling works on the lighting grid, whose cells are TILE_WIDTH divided by
            // _lightingSubdivisions; the march step shrinks by the same factor.
            int stepAmount = _lightingStepAmount / _lightingSubdivisions;

            float tileWidth = TILE_WIDTH / _lightingSubdivisions;

            float rangeStepAmount = _lightingSubdivisions;
            float endRange = range * rangeStepAmount;
            float endDist = range * 32;

            double percAtEnd = 0.3f;

            // The first 30% of rays fade in from the cone's edge instead of starting at full
            // strength; for angleStep 45 this is floor(13.5) = 13 rays.
            int startNoGradientPixel = (int)Math.Floor(angleStep * percAtEnd);
            // The last rays mirror the fade-in towards the cone's other edge. For angleStep 45,
            // rays from 32 onward fade out.
            int endContinueGradientPixel = angleStep - startNoGradientPixel;

            // Samples per ray: endDist is range times 32 pixels, divided by the step. Step and
            // endRange both depend on _lightingSubdivisions, which Update resets every frame from
            // GameInput.goodLighting.
            int distMax = (int)Math.Floor((endDist / stepAmount));

            //go through each angle
            for (int i = 0; i <= angleStep; i++)
            {
                Vector2 angle = GeomUtils.angleDegToVector(curAngle);
                int multPower = 255;
                // Fade-in for angleStep 45 gives ray i a strength of 255*(i+1)/13, so ray 0 starts
                // at 19 and ray 6 at 137. Ray 12 reaches 255, and ray 13 computes 274, which the
                // clamps in the distance loop bring back to 255 at its first in-bounds sample.
                if (i <= startNoGradientPixel)
                {
                    double percAtStage = (double)(i + 1) / (double)startNoGradientPixel;
                    multPower = (int)Math.Floor(multPower * percAtStage);
                }

                // Fade-out mirrors the fade-in. For angleStep 45, ray 32 keeps 255, ray 38 gets
                // floor(255*(1-6/13)) = 137, and ray 45, the far edge, gets 0.
                if (i >= endContinueGradientPixel)
                {
                    int pixelsFromEnd = (i - endContinueGradientPixel);

                    double percAtStage = 1 - (double)pixelsFromEnd / (double)startNoGradientPixel;
                    multPower = (int)Math.Floor(multPower * percAtStage);
                }


                //go through distance
                for (int j = 0; j < distMax; j++)
                {
                    // Samples march out from the source in steps of stepAmount pixels; j starts at
                    // 0, so the first sample is the source pixel itself.
                    float curX = xToGo + angle.X * (j * stepAmount);
                    float curY = yToGo + angle.Y * (j * stepAmount);

                    // Math.Floor keeps samples left of or above the origin at negative cell
                    // indices instead of rounding them toward 0.
                    int curXTile = (int)Math.Floor((curX / tileWidth));
                    int curYTile = (int)Math.Floor((curY / tileWidth));

                    // The sample whose cell index equals posX/32, posY/32 is forced to full
                    // brightness, whatever the ray's fade. It skips the occlusion and falloff
                    // below.
                    if (curXTile == tileX && curYTile == tileY)
                    {
                        SetLightLevel(curXTile, curYTile, 255);
                    }
                    else
                    {
                        // Only the row is bounds-checked here. Samples in rows outside the
                        // lighting grid are skipped without changing multPower or ending the ray.
                        if (curYTile >= 0 && curYTile < WORLD_GEN_HEIGHT * _lightingSubdivisions)
                        {
                            // The cell is mapped back to a map tile by dividing by
                            // _lightingSubdivisions. A solid tile divides the ray's strength by
                            // 1.2 per sample instead of stopping it, so light bleeds a few samples
                            // into walls: 255 becomes 212, then 176, then 146.
                            if (!IsTileWalkable(curXTile/_lightingSubdivisions, curYTile/_lightingSubdivisions))
                            {
                                multPower = (int)((float)multPower / 1.2f);
                                if (multPower < 0)
                                {
                                    multPower = 0;
                                }
                                if (multPower > 255)
                                {
                                    multPower = 255;
                                }
                            }
                            else
                            {
                                // In open tiles the strength holds for the first half of the ray
                                // and then drops by (int)(255/endRange)*2 per sample. For range 10
                                // with two subdivisions, endRange is 20, so each later sample
                                // loses 12*2 = 24.
                                float percAtEnd3 = ((float)j) / ((float)distMax);
                                if (percAtEnd3 >= 0.5f)
                                {
                                    multPower -= (int)(255f / endRange) * 2;
                                }

                                if (multPower < 0)
                                {
                                    multPower = 0;
                                }
                                if (multPower > 255)
                                {
                                    multPower = 255;
                                }
                            }


                            // A cell keeps the strongest value written to it, so overlapping cones
                            // take the maximum rather than the sum.
                            int curMult = GetLightLevel(curXTile, curYTile);
                            if (multPower > curMult)
                            {
                                SetLightLevel(curXTile, curYTile, (byte)multPower);
                            }

                            // The ray ends once it has no strength left; a ray that starts at 0
                            // still reaches here on its first in-bounds sample.
                            if (multPower <= 0)
                            {
                                break;
                            }
                        }
                    }

                }

                curAngle += angleStepSize;
            }
        }

        /// <summary>
        /// Casts the same cone as pointLightDynamic, with the same fade, occlusion and falloff. It
        /// writes through AddColoredLightLevel with the given color and compares against
        /// GetColoredLightLevel. It also bounds-checks the column against WORLD_GEN_WIDTH times the
        /// subdivisions, so samples off either side of the grid are skipped.
        /// </summary>
        public void pointColoredLightDynamic(int posX, int posY, float centerRotation, float angleSpread, float range, Color color)
        {
            int xToGo = posX;
            int yToGo = posY;

            int tileX = (posX) / 32;
            int tileY = (posY) / 32;

            centerRotation -= 90;

            if (centerRotation < 0)
            {
                centerRotation += 360;
            }

            if (centerRotation > 360)
            {
                centerRotation -= 360;
            }

            int angleStep = (int)angleSpread / 2;

            float angleStepSize = (float)angleSpread / angleStep;

            float curAngle = (float)centerRotation - (float)angleSpread / 2;

            int stepAmount = _lightingStepAmount / _lightingSubdivisions;

            float tileWidth = TILE_WIDTH / _lightingSubdivisions;

            float rangeStepAmount = _lightingSubdivisions;
            float endRange = range * rangeStepAmount;
            float endDist = range * 32;

            double percAtEnd = 0.3f;

            int startNoGradientPixel = (int)Math.Floor(angleStep * percAtEnd);
            int endContinueGradientPixel = angleStep - startNoGradientPixel;

            int distMax = (int)Math.Floor((endDist / stepAmount));

            //go through each angle
            for (int i = 0; i <= angleStep; i++)
            {
                Vector2 angle = GeomUtils.angleDegToVector(curAngle);
                int multPower = 255;
                if (i <= startNoGradientPixel)
                {
                    double percAtStage = (double)(i + 1) / (double)startNoGradientPixel;
                    multPower = (int)Math.Floor(multPower * percAtStage);
                }

                if (i >= endContinueGradientPixel)
                {
                    int pixelsFromEnd = (i - endContinueGradientPixel);

                    double percAtStage = 1 - (double)pixelsFromEnd / (double)startNoGradientPixel;
                    multPower = (int)Math.Floor(multPower * percAtStage);
                }


                //go through distance
                for (int j = 0; j < distMax; j++)
                {
                    float curX = xToGo + angle.X * (j * stepAmount);
                    float curY = yToGo + angle.Y * (j * stepAmount);

                    int curXTile = (int)Math.Floor((curX / tileWidth));
                    int curYTile = (int)Math.Floor((curY / tileWidth));

                    if (curXTile == tileX && curYTile == tileY)
                    {
                        // The source's own cell gets full strength in the given color, without the
                        // comparison used for other cells.
                        AddColoredLightLevel(curXTile, curYTile, color, 255);
                    }
                    else
                    {
                        if (curXTile >= 0 && curXTile < WORLD_GEN_WIDTH*_lightingSubdivisions && curYTile >= 0 && curYTile < WORLD_GEN_HEIGHT * _lightingSubdivisions)
                        {
                            if (!IsTileWalkable(curXTile / _lightingSubdivisions, curYTile / _lightingSubdivisions))
                            {
                                multPower = (int)((float)multPower / 1.2f);
                                if (multPower < 0)
                                {
                                    multPower = 0;
                                }
                                if (multPower > 255)
                                {
                                    multPower = 255;
                                }
                            }
                            else
                            {
                                float percAtEnd3 = ((float)j) / ((float)distMax);
                                if (percAtEnd3 >= 0.5f)
                                {
                                    multPower -= (int)(255f / endRange) * 2;
                                }

                                if (multPower < 0)
                                {
                                    multPower = 0;
                                }
                                if (multPower > 255)
                                {
                                    multPower = 255;
                                }
                            }


                            // A value is written only when this ray is stronger than the level
                            // GetColoredLightLevel reports for the cell.
                            int curMult = GetColoredLightLevel(curXTile, curYTile);
                            if (multPower > curMult)
                            {
                                AddColoredLightLevel(curXTile, curYTile, color, (byte)multPower);
                            }

                            if (multPower <= 0)
                            {
                                break;
                            }
                        }
                    }

                }

                curAngle += angleStepSize;
            }
        }

        /// <summary>
        /// Raised through OnTileChange with the tile coordinates and the new tile value.
        /// </summary>
        public event TileChangeHandler TileChange;

        /// <summary>
        /// Handlers receive the passed map as sender and a new TileChangeEventArgs; with no
        /// subscribers, no event args are created.
        /// </summary>
        protected void OnTileChange(object map, int x, int y, int tileValue)
        {
            if (this.TileChange != null)
            {
                this.TileChange(map, new TileChangeEventArgs(x, y, tileValue));
            }
        }

        public IntPoint GetTileLocAtPoint(Vector2 pos)
        {
            return GetTileLocAtPoint(pos.X, pos.Y);
        }

        /// <summary>
        /// Math.Floor sends points left of or above the origin to negative tiles, so x = -5 gives
        /// tile -1, and x = TILE_WIDTH + 8 gives tile 1.
        /// </summary>
        public IntPoint GetTileLocAtPoint(float x, float y)
        {
            int xTilePos = (int)Math.Floor((float)x / (float)TILE_WIDTH);
            int yTilePos = (int)Math.Floor((float)y / (float)TILE_HEIGHT);

            IntPoint point = new IntPoint(xTilePos, yTilePos);

            return point;
        }

        /// <summary>
        /// Integer division truncates toward zero, so this overload maps a point at -5 to tile 0
        /// while the float overload maps it to -1. The two agree for non-negative coordinates.
        /// </summary>
        public IntPoint GetTileLocAtPoint(IntPoint point)
        {
            int xTilePos = (int)(point.X / TILE_WIDTH);
            int yTilePos = (int)(point.Y / TILE_HEIGHT);

            IntPoint returnPoint = new IntPoint(xTilePos, yTilePos);

            return returnPoint;
        }


        /// <summary>
        /// The tile is stored in the walkableCheckPoint field rather than a local, so after the
        /// call that field holds the last point checked.
        /// </summary>
        public bool IsPointWalkable(Vector2 globalPosition)
        {
            walkableCheckPoint = GetTileLocAtPoint(globalPosition);
            return IsTileWalkable(walkableCheckPoint.X, walkableCheckPoint.Y);
        }

        /// <summary>
        /// Walkable means there is no foreground tile at all: any tile present counts as solid,
        /// whatever its kind. Rows below the world are solid and rows above it are open, so
        /// entities can pass above the top of the map but not through its floor.
        /// </summary>
        public bool IsTileWalkable(int tileX, int tileY)
        {
            if (tileY >= WORLD_GEN_HEIGHT)
            {
                return false;
            }
            if (tileY < 0)
            {
                return true;
            }

            Tile tile = GetTileUnsafe(tileX, tileY);

            if (tile == null)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// A mob may spawn on a tile only when the tile's ID is in _tilesMobCanSpawnOn.
        /// </summary>
        public bool IsTileAllowSpawnMobOn(int tileX, int tileY)
        {
            int tileID = GetTileID(tileX, tileY);
            if (_tilesMobCanSpawnOn.Contains(tileID))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns true only when the spot has no modifiable background tile.
        /// </summary>
        public bool IsBackgroundTileAllowSpawnMob(int tileX, int tileY)
        {
            Tile bgTile = GetModifiableBackgroundTileUnsafe(tileX, tileY);



            if (bgTile == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A tile blocks grabbing only when it exists inside the vertical world bounds and is not
        /// UpThrough. Empty tiles and rows outside the world never block.
        /// </summary>
        public bool IsTileBlockingGrab(int tileX, int tileY)
        {
            if (tileY >= WORLD_GEN_HEIGHT)
            {
                return false;
            }
            if (tileY < 0)
            {
                return false;
            }

            Tile tile = GetTileUnsafe(tileX, tileY);

            if (tile == null)
            {
                return false;
            }

            if (tile.UpThrough)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Light passes through empty tiles, UpThrough tiles and anything above the world. It is
        /// blocked below the world and by every other tile, including _dummyTile.
        /// </summary>
        public bool IsTileAllowLight(int tileX, int tileY)
        {
            if (tileY >= WORLD_GEN_HEIGHT)
            {
                return false;
            }
            if (tileY < 0)
            {
                return true;
            }
            Tile tile = GetTileUnsafe(tileX, tileY);

            if (tile == null)
            {
                return true;
            }

            if (tile.UpThrough)
            {
                return true;
            }

            if (tile == _dummyTile)
            {
                return false;
            }

            return false;
        }

        public void CleanUp()
        {
        }

        /// <summary>
        /// Registering a player replaces any earlier entry with the same PlayerId in both the
        /// dictionary and the _players list, so re-adding a player leaves no stale or duplicate
        /// entry.
        /// </summary>
        public void AddPlayer(PlayerEntity playerEntity)
        {
            if (_playerEntityDictionary.ContainsKey(playerEntity.PlayerId))
            {
                _playerEntityDictionary.Remove(playerEntity.PlayerId);
            }

            _playerEntityDictionary.Add(playerEntity.PlayerId, playerEntity);



            int count = _players.Count();

            // Walking backwards keeps RemoveAt from shifting entries not yet visited, so every
            // list entry with this ID is removed.
            for (int i = count - 1; i >= 0; i--)
            {
                PlayerEntity foundPlayer = _players[i];
                if (foundPlayer.PlayerId == playerEntity.PlayerId)
                {
                    _players.RemoveAt(i);
                }
            }

            _players.Add(playerEntity);
            // The chunk, the held item's map and LastMapName are set before AddedToMap and Moved
            // run, so those callbacks see the player fully attached to this map.
            playerEntity.CurChunk = GetChunkAtPoint(playerEntity.CurGlobalCenter);


            if (playerEntity.HeldItem != null)
            {
                playerEntity.HeldItem._map = this;
            }

            playerEntity.LastMapName = Name;

            playerEntity.AddedToMap(this, true);

            playerEntity.Moved(this, false);
        }

        /// <summary>
        /// The source is stored and the local player's static lighting is rebuilt, colored or
        /// monochrome according to _coloredLighting. The source is then handed to the chunk at its
        /// position; if no chunk is found there, it stays only in the map-wide list.
        /// </summary>
        public void AddStaticLight(StaticLightSource staticLightSource)
        {
            _staticLightSources.Add(staticLightSource);

            if (SpaceGame._playerEntity != null)
            {
                if (_coloredLighting)
                {
                    RefreshStaticColoredLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
                else
                {
                    RefreshStaticLighting(SpaceGame._playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
            }

            Chunk chunk = GetChunkAtPoint(staticLightSource.Pos);

            if (chunk != null)
            {
                chunk.AddStaticLightSource(staticLightSource);
            }
        }

        /// <summary>
        /// Rebuilds static lighting for every player on the map, where AddStaticLight rebuilds it
        /// only for SpaceGame._playerEntity.
        /// </summary>
        public void RemoveStaticLight(StaticLightSource staticLightSource)
        {
            _staticLightSources.Remove(staticLightSource);

            foreach (PlayerEntity playerEntity in _players)
            {
                if (_coloredLighting)
                {
                    RefreshStaticColoredLighting(playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
                else
                {
                    RefreshStaticLighting(playerEntity, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                }
            }
        }

        /// <summary>
        /// Reads the per-column cache _highestBlockData after passing the column through
        /// MathUtils.LoopInt with the column count. GetHighestPermanentBlock does the same with
        /// _highestPermanentBlockData.
        /// </summary>
        public int GetHighestBlock(int tileX)
        {
            //loop the tileX
            int newTileX = MathUtils.LoopInt(GetNumCols(), tileX);

            return _highestBlockData[newTileX];
        }

        public int GetHighestPermanentBlock(int tileX)
        {
            //loop the tileX
            int newTileX = MathUtils.LoopInt(GetNumCols(), tileX);

            return _highestPermanentBlockData[newTileX];
        }

        /// <summary>
        /// Marks the item as local and in the world, attaches it to this map, and registers it in
        /// InventoryItem's static by-ID dictionary and list. The Contains checks make a repeated
        /// add harmless.
        /// </summary>
        public void AddLocalItem(InventoryItem item)
        {
            item.IsLocal = true;
            item.IsInWorld = true;
            item.PlacedInWorld(this);
            item._map = this;
            if (!InventoryItem._localInventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                InventoryItem._localInventoryItemByIdDictionary.Add(item.ItemID, item);
            }
            if (!InventoryItem._localInventoryItems.Contains(item))
            {
                InventoryItem._localInventoryItems.Add(item);
            }
        }

        /// <summary>
        /// Unregisters the item from both static collections; an item not present is ignored.
        /// UpdateLocalItems calls this for dead items while iterating the list backwards.
        /// </summary>
        public void RemoveLocalItem(InventoryItem item)
        {
            if (InventoryItem._localInventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                InventoryItem._localInventoryItemByIdDictionary.Remove(item.ItemID);
            }
            if (InventoryItem._localInventoryItems.Contains(item))
            {
                InventoryItem._localInventoryItems.Remove(item);
            }
        }

        /// <summary>
        /// The lighting grid resolution is chosen every frame: one cell per tile normally, or two
        /// per tile side with GameInput.goodLighting. Two per side halves the cell size and march
        /// step used by the point light methods.
        /// </summary>
        public void Update(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (!GameInput.goodLighting)
            {
                _lightingSubdivisions = 1;
            }
            else
            {
                _lightingSubdivisions = 2;
            }

            // Queued static light changes are applied before anything else updates this frame.
            if (_queuedLightSourcesToUpdate.Count > 0)
            {
                HandleQueuedStaticLightingUpdates();
            }




            // UpdateTime sets LightPercent before UpdateEnvironmentEffects reads it. Chunks are
            // activated inside UpdateActiveChunks, before UpdatePlayers, so activation uses player
            // positions from before this frame's movement.
            UpdateWorldRotation(gameTime);
            UpdateTime(gameTime);
            UpdateActiveChunks(gameTime);
            UpdatePlayers(gameTime);
            HandleMobSpawning(gameTime);
            UpdateLocalItems(gameTime);
            UpdateBurningTiles(gameTime);
            UpdateDecals(gameTime);
            UpdateEffects(gameTime);

            if (MapGenType == MapGenType.NEW_EARTH)
            {
                UpdateEnvironmentEffects(gameTime);
            }

            _biome.Update(gameTime);
        }


        /// <summary>
        /// Spawns at most one glowing particle each time the countdown expires, and only while
        /// LightPercent is 0.4 or lower.
        /// </summary>
        private void UpdateEnvironmentEffects(GameTime gameTime)
        {
            if (LightPercent > 0.4f)
            {
                return;
            }

            _nextBugTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (_nextBugTime <= 0)
            {
                // The next spawn comes after a random 0 to 300 ms.
                _nextBugTime = (float)MathUtils.random.NextDouble() * 300 + 0;

                Vector2 pos = new Vector2(
                            _screenGameFieldPosition.X + (float)MathUtils.random.NextDouble() * SpaceGame.SCREEN_WIDTH,
                            _screenGameFieldPosition.Y + (float)MathUtils.random.NextDouble() * SpaceGame.SCREEN_HEIGHT);

                // A row off the map cancels the spawn. The column passes through MathUtils.LoopInt
                // before it indexes the tile arrays.
                IntPoint tilePos = GetTileLocAtPoint(pos.X, pos.Y);

                int loopTileX = MathUtils.LoopInt(GetNumCols(), tilePos.X);

                if (tilePos.Y < 0 || tilePos.Y >= GetNumRows())
                {
                    return;
                }

                Tile bgOne = _modifiableBackgroundTiles[tilePos.Y, loopTileX];
                Tile bgTwo = _permanentBackgroundTiles[tilePos.Y, loopTileX];
                Tile fgTile = _foregroundTiles[tilePos.Y, loopTileX];

                // A particle appears only in a cell with no foreground, modifiable background or
                // permanent background tile.
                if (bgOne == null && bgTwo == null && fgTile == null)
                {
                    double angle = (MathUtils.random.NextDouble()) * Math.PI * 2;
                    Vector2 vel = GeomUtils.angleRadToVector(angle);

                    // Lifetime argument 1000 with a 500 ms fade-in and a 500 ms fade-out; the
                    // scale is random from 0.20 to 0.65, and the color is yellow or blue with even
                    // odds.
                    ManualParticle mP = new ManualParticle(pos, vel, "pixelated_circle_aura", 1000);
                    mP._fadeIn = true;
                    mP._fadeInAlpha = 1.0f;
                    mP._fadeInTime = 500;
                    mP._fadeOut = true;
                    mP._fadeOutAlpha = 0.0f;
                    mP._fadeOutTime = 500;
                    mP.AffectedByGravity = false;
                    mP.Scale = Vector2.One * ((float)MathUtils.random.NextDouble() * 0.45f + 0.20f);

                    if (MathUtils.random.NextDouble() < 0.5)
                    {
                        mP.Color = _yellowBugColor;
                    }
                    else
                    {
                        mP.Color = _blueBugColor;
                    }
                    
                    _manualParticles.Add(mP);
                }
            }
        }

        /// <summary>
        /// Jumps the clock, parallax and world rotation by timeMS without running the per-frame
        /// updates or HandleSun. _timeMS is not wrapped here; UpdateTime resets it to 0 on its next
        /// run if it has passed the full cycle.
        /// </summary>
        public void SkipTimeForward(float timeMS)
        {
            _timeMS += (int)timeMS;
            _parallaxMap.SkipTimeForward(timeMS);

            WorldRotationDeg += (timeMS / 1000f) * WorldRotationDegreesPerSecond;
            if (WorldRotationDeg >= 360)
            {
                WorldRotationDeg -= 360;
            }
        }

        /// <summary>
        /// Uses TimeSpan.Milliseconds, the 0 to 999 millisecond component of the frame time. For a
        /// 16 ms frame at 10 degrees per second, the world turns 0.16 degrees.
        /// </summary>
        private void UpdateWorldRotation(GameTime gameTime)
        {
            WorldRotationDeg += ((float)gameTime.ElapsedGameTime.Milliseconds / 1000f) * WorldRotationDegreesPerSecond;

            if (WorldRotationDeg >= 360)
            {
                WorldRotationDeg -= 360;
            }
        }

        /// <summary>
        /// HEPHAESTUS maps pin the clock at 0. Elsewhere time advances only while UpdatingTime is
        /// set, and once it passes night + dawn + day + dusk it restarts at 0, dropping any
        /// remainder. HandleSun runs in either case.
        /// </summary>
        private void UpdateTime(GameTime gameTime)
        {
            if(MapGenType == MapGenType.HEPHAESTUS)
            {
                _timeMS = 0;
            } else
            {
                if (UpdatingTime)
                {
                    _timeMS += gameTime.ElapsedGameTime.Milliseconds;
                }
                if (_timeMS > _nightDuration + _dawnDuration + _dayDuration + _duskDuration)
                {
                    _timeMS = 0;
                }
            }
            

            HandleSun();

        }

        /// <summary>
        /// Adds each celestial object's visibility times its LightValue into LightPercent, capping
        /// the total at 1.
        /// </summary>
        public void HandleSun()
        {
            
            LightPercent = 0f;
            foreach (CelestialObject celestialObject in _parallaxMap._celestialObjects)
            {
                // After a 70 degree shift, an object gives full strength within 45 degrees either
                // side of 0. Its strength ramps linearly from 315 down to 270 and from 45 to 90,
                // and is zero between 90 and 270. For example, RotationDeg 130 gives 60 and 1 -
                // 15/45 = 0.67; RotationDeg 10 gives -60, wrapped to 300, and (300-270)/45 = 0.67.
                float curDegree = celestialObject.RotationDeg - 70;
                if (curDegree < 0)
                {
                    curDegree += 360;
                }
                float curPerc = 0;
                if (curDegree > 270)
                {
                    if (curDegree > 315)
                    {
                        curPerc = 1;
                    }
                    else
                    {
                        curPerc = (curDegree - 270f) / 45f;
                    }


                }
                else if (curDegree < 90)
                {
                    if (curDegree < 45)
                    {
                        curPerc = 1;
                    }
                    else
                    {
                        curPerc = 1f - (curDegree - 45f) / 45f;
                    }
                }
                if (curPerc < 0)
                {
                    curPerc = 0;
                }
                if (curPerc > 1)
                {
                    curPerc = 1;
                }

                LightPercent += (curPerc * celestialObject.LightValue);

                if (LightPercent > 1)
                {
                    LightPercent = 1;
                }
            }

        }

        /// <summary>
        /// The player count is read once. Each player gets gravity, then its own update, then
        /// friction, in that order.
        /// </summary>
        private void UpdatePlayers(GameTime gameTime)
        {
            int playersCount = _players.Count();
            for (int i = 0; i < playersCount; i++)
            {
                PlayerEntity curPlayer = _players[i];
                Physics.ApplyGravity(curPlayer);
                curPlayer.Update(gameTime, this);
                Physics.ApplyFriction(curPlayer);


                // Only a running server revives dead players: it clears the flag, calls Respawned
                // and broadcasts the respawn with the player's position.
                if (SpaceGame._server._serverRunning == true)
                {
                    if (curPlayer.IsDead)
                    {
                        curPlayer.IsDead = false;
                        curPlayer.Respawned();

                        SpaceGame._server.SendRemotePlayerRespawn(curPlayer, curPlayer.Pos);
                    }
                }
            }
        }


        /// <summary>
        /// Chunks near players are activated first, which resets their DeactivateDelay; then every
        /// active chunk updates. A chunk whose update leaves IsActive false is dropped, and
        /// iterating backwards keeps those removals from skipping chunks.
        /// </summary>
        private void UpdateActiveChunks(GameTime gameTime)
        {
            ActivateChunksAroundPlayers();

            int chunksCount = _activeChunks.Count();
            for (int i = chunksCount - 1; i >= 0; i--)
            {
                Chunk chunk = _activeChunks[i];

                chunk.Update(gameTime);

                if (!chunk.IsActive)
                {
                    _activeChunks.Remove(chunk);
                }

            }


        }


        /// <summary>
        /// Every chunk around each player has its DeactivateDelay reset, even when it is already
        /// active. The temporary list only stops AddActiveChunk being called twice for chunks that
        /// players share.
        /// </summary>
        public void ActivateChunksAroundPlayers()
        {

            List<Chunk> chunksToActivate = new List<Chunk>();
            foreach (PlayerEntity player in Players)
            {
                List<Chunk> chunks = GetChunkAndSurroundingChunks(player.CurGlobalCenter);


                foreach (Chunk chunk in chunks)
                {
                    chunk.DeactivateDelay = Chunk.DEACTIVATE_CHUNK_DELAY_MS;
                    if (!chunksToActivate.Contains(chunk))
                    {
                        chunksToActivate.Add(chunk);
                    }
                }
            }


            foreach (Chunk chunk in chunksToActivate)
            {
                AddActiveChunk(chunk);
            }
        }


        /// <summary>
        /// Iterates backwards because RemoveLocalItem deletes dead items from this same list.
        /// Friction applies only to items on the ground.
        /// </summary>
        private void UpdateLocalItems(GameTime gameTime)
        {
            int itemsCount = InventoryItem._localInventoryItems.Count();
            for (int i = itemsCount - 1; i >= 0; i--)
            {
                InventoryItem item = InventoryItem._localInventoryItems[i];
                Physics.ApplyGravity(item);
                item.Update(gameTime, this);
                if (item.isOnGround())
                {
                    Physics.ApplyFriction(item);
                }

                if (item.IsDead)
                {
                    RemoveLocalItem(item);
                }
            }
        }


        /// <summary>
        /// Dead entries are collected first and removed after each loop, because a dictionary
        /// cannot be changed while its Values are being enumerated.
        /// </summary>
        private void UpdateBurningTiles(GameTime gameTime)
        {
            List<BurningTreeSegment> treeSegmentToRemove = new List<BurningTreeSegment>();

            foreach (BurningTreeSegment burningTreeSegment in _burningTreeSegments.Values)
            {
                burningTreeSegment.Update(gameTime, this);

                if (burningTreeSegment.IsDead)
                {
                    treeSegmentToRemove.Add(burningTreeSegment);
                }

                // A tree segment breaks at Damage 1 and tiles break at Damage 4. The _broke flag
                // makes each break happen once, even though the entry keeps burning until IsDead;
                // the segment break is sent only by a running server.
                if (burningTreeSegment.Damage >= 1 && burningTreeSegment._broke == false)
                {
                    burningTreeSegment._broke = true;

                    if (SpaceGame._server._serverRunning)
                    {
                        SpaceGame._server.SendBreakTreeAtSegment(burningTreeSegment._treeSegment);
                    }
                }
            }

            foreach (BurningTreeSegment BTS in treeSegmentToRemove)
            {
                _burningTreeSegments.Remove(BTS._treeSegment._Id);
            }

            //FOREGROUND
            {
                List<BurningTile> tilesToRemove = new List<BurningTile>();

                foreach (BurningTile burningTile in _burningTiles.Values)
                {
                    burningTile.Update(gameTime, this);

                    if (burningTile.IsDead)
                    {
                        tilesToRemove.Add(burningTile);
                    }

                    if (burningTile.Damage >= 4 && burningTile._broke == false)
                    {
                        burningTile._broke = true;

                        // Foreground tiles are broken only on a running server, while background
                        // tiles are broken regardless.
                        if (SpaceGame._server._serverRunning)
                        {
                            BreakAndDropTileAt(burningTile.TileX, burningTile.TileY);
                        }
                    }
                }

                foreach (BurningTile BT in tilesToRemove)
                {
                    // Keys are built as x and y joined by a comma, so tile (12, 7) is stored under
                    // 12,7.
                    string key = BT.TileX + "," + BT.TileY;
                    _burningTiles.Remove(key);
                }
            }

            //BACKGROUND
            {
                List<BurningTile> tilesToRemove = new List<BurningTile>();

                foreach (BurningTile burningTile in _burningBackgroundTiles.Values)
                {
                    burningTile.Update(gameTime, this);

                    if (burningTile.IsDead)
                    {
                        tilesToRemove.Add(burningTile);
                    }

                    if (burningTile.Damage >= 4 && burningTile._broke == false)
                    {
                        burningTile._broke = true;

                        BreakAndDropBackgroundTileAt(burningTile.TileX, burningTile.TileY);
                    }
                }

                foreach (BurningTile BT in tilesToRemove)
                {
                    string key = BT.TileX + "," + BT.TileY;
                    _burningBackgroundTiles.Remove(key);
                }
            }
        }

        /// <summary>
        /// Iterates backwards so that removing a dead decal leaves the indices of unvisited decals
        /// valid.
        /// </summary>
        private void UpdateDecals(GameTime gameTime)
        {
            int decalCount = _animatedDecals.Count();

            for (int i = decalCount - 1; i >= 0; i--)
            {
                AnimatedDecal decal = _animatedDecals[i];

                decal.Update(gameTime, this);

                if (decal._isDead)
                {
                    _animatedDecals.Remove(decal);
                }
            }
        }

        /// <summary>
        /// Iterates backwards for the same reason as UpdateDecals: removing dead effects mid-loop
        /// must not shift entries not yet visited.
        /// </summary>
        private void UpdateEffects(GameTime gameTime)
        {
            int effectCount = Effects.Count;

            for (int i = effectCount - 1; i >= 0; i--)
            {
                GameEffect effect = this.Effects[i];

                effect.Update(gameTime, this);

                if (effect.IsDead)
                {
                    this.Effects.Remove(effect);
                }
            }
        }

        /// <summary>
        /// Sets X and Y directly, then calls Moved with the entity's own map and true; AddPlayer
        /// passes false at that point instead.
        /// </summary>
        public void Teleport(LivingEntity livingEntity, Vector2 location)
        {
            livingEntity.X = location.X;
            livingEntity.Y = location.Y;

            livingEntity.Moved(livingEntity._map, true);
        }

        private void HandleMobSpawning(GameTime gameTime)
        {

        }

        /// <summary>
        /// Adding an already active chunk does nothing, so its current delay is left as it is.
        /// </summary>
        public void AddActiveChunk(Chunk chunk)
        {
            if (!_activeChunks.Contains(chunk))
            {
                _activeChunks.Add(chunk);
                chunk.IsActive = true;
                chunk.DeactivateDelay = Chunk.DEACTIVATE_CHUNK_DELAY_MS;
            }
        }

        /// <summary>
        /// The view's top-left is the entity's center minus half the screen, plus the camera and
        /// shake offsets. For X 100, Width 20 and screen width 800, the center is 110, so the left
        /// edge is -290 before offsets. The float field keeps fractions, while the integer field
        /// floors the centered value first.
        /// </summary>
        public void CalculateScreenGameFieldPosition(DynamicEntity playerEntity, int screenWidth, int screenHeight)
        {
            Vector2 entityCenterPoint = new Vector2(playerEntity.X + playerEntity.Width * 0.5f, playerEntity.Y + playerEntity.Height * 0.5f);
            _floatScreenGameFieldPosition.X = entityCenterPoint.X - screenWidth / 2.0f;
            _floatScreenGameFieldPosition.Y = entityCenterPoint.Y - screenHeight / 2.0f;
            _floatScreenGameFieldPosition.X += CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
            _floatScreenGameFieldPosition.Y += CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;

            _screenGameFieldPosition.X = (int)Math.Floor(entityCenterPoint.X - screenWidth / 2.0f);
            _screenGameFieldPosition.Y = (int)Math.Floor(entityCenterPoint.Y - screenHeight / 2.0f);
            _screenGameFieldPosition.X += CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
            _screenGameFieldPosition.Y += CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;
        }

        /// <summary>
        /// Drops an entity onto the first solid tile below it. The scan moves down one pixel at a
        /// time from floor(Y), testing every point from getBottomPoints at each offset. It stops
        /// when a point lands in a non-walkable tile or the scan reaches the world's pixel height.
        /// </summary>
        public void SettleDynamicEntity(DynamicEntity dynamicEntity)
        {
            IntPoint[] bottomPoints = dynamicEntity.getBottomPoints();

            int entityBottomY = (int)Math.Floor(dynamicEntity.Y);
            int entityCenterX = (int)(Math.Floor(dynamicEntity.X));

            int maxBottom = GetNumRows() * TILE_HEIGHT;

            int currentOffset = entityBottomY;

            IntPoint settlePoint = null;
            while (currentOffset < maxBottom && settlePoint == null)
            {
                foreach (IntPoint bottomPoint in bottomPoints)
                {
                    int xPos = (int)Math.Floor((float)((float)entityCenterX + (float)bottomPoint.X) / (float)TILE_WIDTH);
                    int yPos = (int)Math.Floor((float)((float)currentOffset + (float)bottomPoint.Y) / (float)TILE_HEIGHT);

                    if (!IsTileWalkable(xPos, yPos))
                    {
                        settlePoint = new IntPoint(xPos, yPos);
                        break;
                    }
                }

                currentOffset++;
            }

            // Aligns the entity's bottom to the top of the hit tile: a hit in row 10 with Height
            // 40 sets Y to 10 * TILE_HEIGHT - 40. With no hit, Y is left unchanged.
            if (settlePoint != null)
            {
                dynamicEntity.Y = settlePoint.Y * TILE_HEIGHT - dynamicEntity.Height;
            }
        }

        /// <summary>
        /// Tests a box the size of the entity centered on (locX, locY), returning false at the
        /// first non-walkable tile.
        /// </summary>
        public bool CanEntityFit(Entity entity, float locX, float locY)
        {
            //go along all world tiles from subtractedPoint.X to boundsEnd.X and then same for Y using bounds value and return false if we find one non walkable

            int xStart = (int)Math.Floor(locX - entity.Width / 2);
            // Width and Height are integers, so halving truncates: a width of 21 gives a box from
            // locX - 10 to locX + 10.
            int xEnd = (int)Math.Floor(locX + entity.Width / 2);
            int yStart = (int)Math.Floor(locY - entity.Height / 2);
            int yEnd = (int)Math.Floor(locY + entity.Height / 2);

            // Samples the box every tile width and clamps the last sample to the far edge, so
            // every tile the box covers is tested.
            for (int i = xStart; i < xEnd + TILE_WIDTH; i += TILE_WIDTH)
            {
                for (int j = yStart; j < yEnd + TILE_HEIGHT; j += TILE_HEIGHT)
                {
                    int xTile = (int)Math.Floor((float)Math.Min(i, xEnd - 1) / (float)TILE_WIDTH);
                    int yTile = (int)Math.Floor((float)Math.Min(j, yEnd - 1) / (float)TILE_HEIGHT);

                    if (!IsTileWalkable(xTile, yTile))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike CanEntityFit, location is the box's top-left, and the right and bottom edges are
        /// the last pixels inside it. Each axis takes ceil(size / tile) + 1 samples one tile apart,
        /// with the last forced onto the edge pixel, so a box straddling a boundary is tested in
        /// every tile it covers. For Width equal to TILE_WIDTH, that is two samples: xStart and
        /// xStart + TILE_WIDTH - 1.
        /// </summary>
        public bool CanEntityFitPrecise(Entity entity, Vector2 location)
        {
            //go along all world tiles from subtractedPoint.X to boundsEnd.X and then same for Y using bounds value and return false if we find one non walkable
            int xStart = (int)location.X;
            int yStart = (int)location.Y;
            int xEnd = xStart + entity.Width - 1;
            int yEnd = yStart + entity.Height - 1;

            int xTilesOver = (int)Math.Ceiling((float)entity.Width / TILE_WIDTH) + 1;
            int yTilesOver = (int)Math.Ceiling((float)entity.Height / TILE_HEIGHT) + 1;

            for (int i = 0; i < xTilesOver; i++)
            {
                int xPos = xStart + i * TILE_WIDTH;
                if (i == xTilesOver - 1)
                {
                    xPos = xEnd;
                }

                for (int j = 0; j < yTilesOver; j++)
                {
                    int yPos = yStart + j * TILE_HEIGHT;
                    if (j == yTilesOver - 1)
                    {
                        yPos = yEnd;
                    }

                    int xTile = (int)Math.Floor((float)xPos / (float)TILE_WIDTH);
                    int yTile = (int)Math.Floor((float)yPos / (float)TILE_HEIGHT);

                    if (!IsTileWalkable(xTile, yTile))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same sampling as CanEntityFitPrecise, starting from the entity's X and Y, but
        /// collects every sampled tile. Tiles can repeat: in a box aligned to the grid, the edge
        /// sample falls in the same tile as the sample before it.
        /// </summary>
        public List<IntPoint> GetTileLocsEntityIsTouching(Entity entity)
        {
            List<IntPoint> ipList = new List<IntPoint>();

            int xStart = (int)entity.X;
            int yStart = (int)entity.Y;
            int xEnd = xStart + entity.Width - 1;
            int yEnd = yStart + entity.Height - 1;

            int xTilesOver = (int)Math.Ceiling((float)entity.Width / TILE_WIDTH) + 1;
            int yTilesOver = (int)Math.Ceiling((float)entity.Height / TILE_HEIGHT) + 1;

            for (int i = 0; i < xTilesOver; i++)
            {
                int xPos = xStart + i * TILE_WIDTH;
                if (i == xTilesOver - 1)
                {
                    xPos = xEnd;
                }

                for (int j = 0; j < yTilesOver; j++)
                {
                    int yPos = yStart + j * TILE_HEIGHT;

                    if (j == yTilesOver - 1)
                    {
                        yPos = yEnd;
                    }

                    int xTile = (int)Math.Floor((float)xPos / (float)TILE_WIDTH);
                    int yTile = (int)Math.Floor((float)yPos / (float)TILE_HEIGHT);

                    ipList.Add(new IntPoint(xTile, yTile));
                }
            }

            return ipList;
        }
    }
}
