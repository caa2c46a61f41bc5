/*
 * Handles what happens when a foreground or background tile is broken, keeps registries of burning
 * tiles and tree segments, and maintains the map's lighting grids. The lighting grids are indexed
 * [y, x] in light cells, where each tile spans _lightingSubdivisions cells per axis. Static light
 * from placed sources is written into _staticLightingData and _colorLightingDataStatic. The
 * per-frame grids _lightingData and _colorLightingData are reset from those static copies before
 * other light, such as the sun passes, is raised on top with a max rule. Static light maps for
 * individual sources are built on the thread pool and merged once a source is no longer dirty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SpaceGame.Entities.Items.Weapons;
using SpaceGame.Utils;
using System.Threading;
using SpaceGame.Background;
using SignsOfLife.XML;
using SpaceGame.Entities;
using Microsoft.Xna.Framework.Content;
using SpaceGame.Entities.Mobs;
using SpaceGame.ThreadStates;
using System.Security.Cryptography;
using SpaceGame.Entities.Items;
using SpaceGame.UI;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Types;
using SpaceGame.Dialogue;

namespace SpaceGame
{
    partial class Map
    {
        /// <summary>
        /// Removes the foreground tile at the given tile coordinates and spawns its drops as world
        /// items, unless the tile is occupied, in which case nothing changes.
        /// </summary>
        public void BreakAndDropTileAt(int tileX, int tileY)
        {
            // The tile is read before it is cleared further down, because its overlay is still
            // needed to choose a drop after the tile has gone.
            Tile brokenTile = GetTileUnsafe(tileX, tileY);

            // The map wraps horizontally, so the column is wrapped before it is used for the tile
            // lookup, the clear and the spawn positions.
            int loopedTileX = MathUtils.LoopInt(this.GetNumCols(), tileX);

            // An occupied tile is left in place and drops nothing.
            if (IsTileOccupied(tileX, tileY))
            {
                return;
            }
            else
            {
                TileData tileConfigData = null;
                // The config must be fetched by ID before SetTile clears the tile, because once
                // the tile is cleared this position no longer yields that ID.
                tileConfigData = Config.GetTileConfigData(this.GetTileID(loopedTileX, tileY));
                SetTile(loopedTileX, tileY, null, true);

                // Becomes true if any configured drop succeeds; in that case the overlay drop and
                // the block's own drop are skipped.
                bool dropedBlockSpecificItem = false;

                // Configured drops are rolled only while the server is running, so with no server
                // the code falls through to the overlay and block drops.
                if (tileConfigData != null && tileConfigData.Drops.Count > 0 && SpaceGame._server._serverRunning)
                {
                    foreach (TileDrop drop in tileConfigData.Drops)
                    {
                        // Each drop is rolled on its own, so several can spawn from one tile. For
                        // example, a _dropChance of 0.25 succeeds when the roll is below 0.25,
                        // about one time in four.
                        double roll = MathUtils.random.NextDouble();

                        if (roll < drop._dropChance)
                        {
                            var newItem = Entities.Items.InventoryItemHandler.GetNewItemByItemType(drop._itemType);

                            // The horizontal jitter is a random fraction of half the amount by
                            // which the item is wider than a tile. For example, an item 16 pixels
                            // wider than a tile is shifted by up to 8 pixels, and a second coin
                            // flip picks the direction. An item no wider than a tile gets a jitter
                            // of zero or one that points the other way.
                            float offsetX = (float)MathUtils.random.NextDouble() * ((newItem.Width - Map.TILE_WIDTH) / 2);

                            if (MathUtils.random.NextDouble() > 0.5)
                            {
                                offsetX = -offsetX;
                            }

                            // The spawn position is the tile's centre in pixels minus half the
                            // item's size, so the item is centred on the tile before the jitter is
                            // added.
                            this.AddNewItem(loopedTileX * TILE_WIDTH + TILE_WIDTH / 2 - newItem.Width / 2 + offsetX, tileY * TILE_HEIGHT + TILE_HEIGHT / 2 - newItem.Height / 2, newItem);
                            dropedBlockSpecificItem = true;
                        }

                    }
                }

                // Fallback when no configured drop succeeded: the tile's overlay item drops first,
                // if it has one, and then the block item named by the tile's DropId.
                if (dropedBlockSpecificItem == false)
                {
                    if (brokenTile != null)
                    {
                        if (brokenTile.OverlayType != OverlayType.NULL)
                        {
                            // Only a positive drop ID stands for an item. A null item from the
                            // handler is skipped.
                            int dropId = brokenTile.OverlayType.GetDropID();
                            if (dropId > 0)
                            {
                                var newItem = Entities.Items.InventoryItemHandler.GetNewItemByItemTypeID(dropId);

                                if (newItem != null)
                                {
                                    float offsetX = (float)MathUtils.random.NextDouble() * ((newItem.Width - Map.TILE_WIDTH) / 2);

                                    if (MathUtils.random.NextDouble() > 0.5)
                                    {
                                        offsetX = -offsetX;
                                    }

                                    this.AddNewItem(loopedTileX * TILE_WIDTH + TILE_WIDTH / 2 - newItem.Width / 2 + offsetX, tileY * TILE_HEIGHT + TILE_HEIGHT / 2 - newItem.Height / 2, newItem);
                                }
                            }
                        }
                    }

                    // spawn the tile they broke (if its valid)
                    if (tileConfigData != null)
                    {
                        // DropId points to another tile config, which lets a block drop a
                        // different block type. The dropped item is a BlockItem built from that
                        // config.
                        TileData tileData = Config.GetTileConfigData(tileConfigData.DropId);

                        if (tileData != null)
                        {
                            InventoryItem newItem = new BlockItem(tileData);
                            float offsetX = (float)MathUtils.random.NextDouble() * ((newItem.Width - Map.TILE_WIDTH) / 2);

                            if (MathUtils.random.NextDouble() > 0.5)
                            {
                                offsetX = -offsetX;
                            }

                            this.AddNewItem(loopedTileX * TILE_WIDTH + TILE_WIDTH / 2 - newItem.Width / 2 + offsetX, tileY * TILE_HEIGHT + TILE_HEIGHT / 2 - newItem.Height / 2, newItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the background tile at the given coordinates and drops the block named by its
        /// config's DropId. Unlike the foreground version, it skips the occupancy check, the server
        /// check and the extra drop tables, and it returns early when no tile is present.
        /// </summary>
        public void BreakAndDropBackgroundTileAt(int tileX, int tileY)
        {
            Tile brokenTile = GetModifiableBackgroundTileUnsafe(tileX, tileY);

            int loopedTileX = MathUtils.LoopInt(this.GetNumCols(), tileX);

            if (brokenTile == null)
            {
                return;
            }
            else
            {
                // The tile is cleared before its drop is spawned. The config is looked up from the
                // tile object already in hand, so the clear does not affect that lookup.
                SetModifiableBackgroundTile(loopedTileX, tileY, null, true);

                // spawn the tile they broke (if its valid)
                TileData tileConfigData = Config.GetTileConfigData(brokenTile.TileID);

                if (tileConfigData != null)
                {
                    TileData tileData = Config.GetTileConfigData(tileConfigData.DropId);

                    if (tileData != null)
                    {
                        InventoryItem newItem = new BlockItem(tileData);
                        float offsetX = (float)MathUtils.random.NextDouble() * ((newItem.Width - Map.TILE_WIDTH) / 2);

                        if (MathUtils.random.NextDouble() > 0.5)
                        {
                            offsetX = -offsetX;
                        }

                        this.AddNewItem(loopedTileX * TILE_WIDTH + TILE_WIDTH / 2 - newItem.Width / 2 + offsetX, tileY * TILE_HEIGHT + TILE_HEIGHT / 2 - newItem.Height / 2, newItem);
                    }
                }
            }
        }

        /// <summary>
        /// Queues a dialogue box in the map's _dialogBoxes list.
        /// </summary>
        public void AddDialogBox(DialogueBox dialogueBox)
        {
            _dialogBoxes.Add(dialogueBox);
        }

        /// <summary>
        /// Queues an animated decal in the map's _animatedDecals list.
        /// </summary>
        public void AddAnimatedDecal(AnimatedDecal animatedDecal)
        {
            _animatedDecals.Add(animatedDecal);
        }

        /// <summary>
        /// Forwards the player position and screen offset to the parallax background so it can
        /// update each frame.
        /// </summary>
        public void UpdateParallax(GameTime gameTime, PlayerEntity playerEntity, Vector2 screenGameFieldPosition)
        {
            this._parallaxMap.Update(gameTime, playerEntity, screenGameFieldPosition);
        }
        
        /// <summary>
        /// Starts or continues burning a foreground tile. Repeated calls for the same coordinates
        /// reuse one BurningTile entry, so each call adds to that tile's existing burn.
        /// </summary>
        public void BurnTile(Tile tile, int tileX, int tileY, float speedMultiplier, float power)
        {
            // The key is the coordinates joined with a comma, e.g. "12,40". The coordinates are
            // used exactly as given, so the caller decides whether they are wrapped.
            string hash = tileX + "," + tileY;

            BurningTile burningTile;
            if (this._burningTiles.ContainsKey(hash))
            {
                burningTile = this._burningTiles[hash];
            }
            else
            {
                // A new entry is seeded with the tile's density, and the current density is passed
                // again on every Burn call.
                burningTile = new BurningTile(tileX, tileY, tile.GetDensity());
                this._burningTiles.Add(hash, burningTile);
            }

            burningTile.Burn(speedMultiplier, power, tile.GetDensity());
        }

        /// <summary>
        /// Same pattern as BurnTile, keyed by the segment's _Id, so each segment has at most one
        /// BurningTreeSegment entry.
        /// </summary>
        public void BurnTreeSegment(TreeSegment treeSegment)
        {
            BurningTreeSegment burningTreeSegment;
            if (this._burningTreeSegments.ContainsKey(treeSegment._Id))
            {
                burningTreeSegment = this._burningTreeSegments[treeSegment._Id];
            }
            else
            {
                burningTreeSegment = new BurningTreeSegment(treeSegment);
                this._burningTreeSegments.Add(treeSegment._Id, burningTreeSegment);
            }

            burningTreeSegment.Burn();
        }

        /// <summary>
        /// Background counterpart of BurnTile. It keeps its own dictionary, so a foreground tile
        /// and a background tile at the same coordinates burn independently.
        /// </summary>
        public void BurnBackgroundTile(Tile tile, int tileX, int tileY, float speedMultiplier, float power)
        {
            string hash = tileX + "," + tileY;

            BurningTile burningTile;
            if (this._burningBackgroundTiles.ContainsKey(hash))
            {
                burningTile = this._burningBackgroundTiles[hash];
            }
            else
            {
                burningTile = new BurningTile(tileX, tileY, tile.GetDensity());
                this._burningBackgroundTiles.Add(hash, burningTile);
            }

            burningTile.Burn(speedMultiplier, power, tile.GetDensity());
        }

        /// <summary>
        /// Casts sunlight straight down each light column around the player. Each column starts at
        /// the top of the terrain, loses light as it passes through each cell, and only ever raises
        /// the value stored in _lightingData. It therefore needs to run after ResetLighting has
        /// restored the static baseline for the frame.
        /// </summary>
        public void CalcSunLightingOptimized(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight, int startingLightLevel)
        {
            // The visible window is the player's centre plus or minus half the screen size plus a
            // 64-pixel margin, converted from pixels to tiles with Math.Floor so that negative
            // positions round downwards.
            this._startingLightLevel = startingLightLevel;
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            // The tile bounds are scaled into light-cell units. For example, with 2 subdivisions,
            // tile 10 becomes cell 20.
            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            // Five extra cells are processed beyond each side of the window, horizontally and at
            // the bottom.
            int invisibleBorderX = 5;
            int invisibleBorderY = 5;
            for (int curTileX = playerTileX - invisibleBorderX; curTileX <= playerTileXMax + invisibleBorderX; curTileX++)
            {
                // the map loops
                int loopedTileX = curTileX;
                // Following the map's looping, columns past either horizontal edge are wrapped
                // with LoopInt over the light-grid width before they are read or written.
                if (curTileX < 0)
                {
                    loopedTileX = MathUtils.LoopInt(this.WORLD_GEN_WIDTH * Map._lightingSubdivisions, curTileX);
                }
                if (curTileX >= this.WORLD_GEN_WIDTH * Map._lightingSubdivisions)
                {
                    loopedTileX = MathUtils.LoopInt(this.WORLD_GEN_WIDTH * Map._lightingSubdivisions, curTileX);
                }

                int lightLevel = startingLightLevel;
                // _highestBlockData is indexed by tile column, so the cell column is divided back
                // by the subdivision count. The scan starts at that block's row in cells. Cells
                // above it are not written here; GetLightLevelAtTile answers for them with full
                // sky light.
                int height = this._highestBlockData[loopedTileX / Map._lightingSubdivisions];
                for (int curTileY = height * _lightingSubdivisions; curTileY <= playerTileYMax + invisibleBorderY; curTileY++)
                {
                    if ((curTileY < 0) || (curTileY >= this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions))
                    {
                        continue;
                    }
                    // Cells whose tile does not allow light cost 45 / _lightingSubdivisions per
                    // cell, and open cells cost 3 / _lightingSubdivisions. Because this is integer
                    // division, with 2 subdivisions the costs are 22 and 1, and with 4 or more
                    // subdivisions open cells cost nothing.
                    if (!this.IsTileAllowLight(loopedTileX / Map._lightingSubdivisions, curTileY / Map._lightingSubdivisions))
                    {
                        lightLevel -= 45 / Map._lightingSubdivisions;
                    }
                    else
                    {
                        lightLevel -= 3 / Map._lightingSubdivisions;
                    }
                    // When the level drops below zero the column has no light left, so the scan
                    // for that column ends.
                    if (lightLevel < 0)
                    {
                        lightLevel = 0;
                        if (lightLevel > this.GetLightLevel(loopedTileX, curTileY))
                        {
                            this.SetLightLevel(loopedTileX, curTileY, (byte)lightLevel);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (lightLevel > this.GetLightLevel(loopedTileX, curTileY))
                    {
                        // Writing only when the new level is higher keeps the brightest of
                        // sunlight and whatever the grid already holds, such as static torch
                        // light.
                        this.SetLightLevel(loopedTileX, curTileY, (byte)lightLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Colored version of the sun pass that writes into _colorLightingData and compares levels
        /// by the alpha channel. Columns outside the map are skipped instead of wrapped.
        /// </summary>
        public void CalcColoredSunLightingOptimized(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight, int startingLightLevel, Color color)
        {
            this._startingLightLevel = startingLightLevel;
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            int invisibleBorderX = 5;
            int invisibleBorderY = 5;
            for (int curTileX = playerTileX - invisibleBorderX; curTileX <= playerTileXMax + invisibleBorderX; curTileX++)
            {
                // Only columns inside the map are processed; the looping map is not wrapped here.
                if (curTileX >= 0 && curTileX < this.WORLD_GEN_WIDTH * Map._lightingSubdivisions)
                {
                    int lightLevel = startingLightLevel;
                    int height = this._highestBlockData[curTileX / Map._lightingSubdivisions];
                    for (int curTileY = height * _lightingSubdivisions; curTileY <= playerTileYMax + invisibleBorderY; curTileY++)
                    {
                        if (curTileY < 0 || curTileY >= this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions)
                        {
                            continue;
                        }
                        if (curTileX < 0 || curTileX >= this.WORLD_GEN_WIDTH * Map._lightingSubdivisions)
                        {
                            continue;
                        }
                        // This pass tests IsTileWalkable instead of IsTileAllowLight. Open cells
                        // cost 6 / _lightingSubdivisions per cell, double the uncolored rate.
                        if (!this.IsTileWalkable(curTileX / Map._lightingSubdivisions, curTileY / Map._lightingSubdivisions))
                        {
                            lightLevel -= 45 / Map._lightingSubdivisions;
                        }
                        else
                        {
                            lightLevel -= 6 / Map._lightingSubdivisions;
                        }
                        if (lightLevel < 0)
                        {
                            // When the light runs out, this pass writes a zero-level entry with
                            // the given color into the cell and then stops the column. The
                            // uncolored pass does not make that write.
                            lightLevel = 0;
                            this.SetColoredLightLevel(curTileX, curTileY, color, (byte)lightLevel);
                            break;
                        }
                        else if (lightLevel > this.GetColoredLightLevel(curTileX, curTileY))
                        {
                            this.SetColoredLightLevel(curTileX, curTileY, color, (byte)lightLevel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the whole static light grid to zero, for example before every static source is
        /// applied again from scratch.
        /// </summary>
        public void ResetStaticLightingFull()
        {
            int totalWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
            int totalHeight = WORLD_GEN_HEIGHT * _lightingSubdivisions;
            
            for (int x = 0; x < totalWidth; x++)
            {
                for (int y = 0; y < totalHeight; y++)
                {
                    _staticLightingData[y, x] = 0;
                }
            }
        }

        /// <summary>
        /// Copies the entire static grid into the dynamic grid, so the dynamic grid starts from the
        /// static baseline. Run it after the static grid is complete; otherwise the copy holds
        /// stale or partial light.
        /// </summary>
        public void ResetDynamicLightingFull()
        {
            int totalWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
            int totalHeight = WORLD_GEN_HEIGHT * _lightingSubdivisions;

            for (int x = 0; x < totalWidth; x++)
            {
                for (int y = 0; y < totalHeight; y++)
                {
                    _lightingData[y, x] = _staticLightingData[y, x];
                }
            }
        }

        /// <summary>
        /// Sets every static colored cell to _blackTransparent.
        /// </summary>
        public void ResetStaticColoredLightingFull()
        {
            int totalWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
            int totalHeight = WORLD_GEN_HEIGHT * _lightingSubdivisions;

            for (int x = 0; x < totalWidth; x++)
            {
                for (int y = 0; y < totalHeight; y++)
                {
                    this._colorLightingDataStatic[y, x] = this._blackTransparent;
                }
            }
        }

        /// <summary>
        /// Copies the whole static colored grid into the dynamic colored grid, the colored
        /// counterpart of ResetDynamicLightingFull.
        /// </summary>
        public void ResetDynamicColoredLightingFull()
        {
            int totalWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
            int totalHeight = WORLD_GEN_HEIGHT * _lightingSubdivisions;

            for (int x = 0; x < totalWidth; x++)
            {
                for (int y = 0; y < totalHeight; y++)
                {
                    _colorLightingData[y, x] = _colorLightingDataStatic[y, x];
                }
            }
        }

        /// <summary>
        /// Restores the dynamic grid from the static grid, but only within the player's visible
        /// window. This clears last frame's moving lights there before new ones are applied.
        /// </summary>
        public void ResetLighting(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight)
        {
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            // Rows are clamped to the grid. Columns are not clamped, because they are wrapped one
            // by one below.
            if (playerTileY < 0)
            {
                playerTileY = 0;
            }
            if (playerTileYMax >= (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions))
            {
                playerTileYMax = (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions) - 1;
            }
            for (int curTileX = playerTileX; curTileX <= playerTileXMax; curTileX++)
            {
                // Each column is wrapped with LoopInt over the grid width, so a window that
                // crosses the map's seam restores cells on both sides.
                int loopedTileX = MathUtils.LoopInt(GetNumCols() * Map._lightingSubdivisions, curTileX);
                for (int curTileY = playerTileY; curTileY <= playerTileYMax; curTileY++)
                {
                    // move it back to static (user will move torch around normally)
                    this._lightingData[curTileY, loopedTileX] = this._staticLightingData[curTileY, loopedTileX];
                }
            }
        }

        /// <summary>
        /// Zeroes the static grid inside the player's visible window, using the same window and
        /// wrapping as ResetLighting. RefreshStaticLighting calls it first so that sources can be
        /// merged back in.
        /// </summary>
        private void ResetStaticLighting(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight)
        {
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            if (playerTileY < 0)
            {
                playerTileY = 0;
            }
            if (playerTileYMax >= (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions))
            {
                playerTileYMax = (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions) - 1;
            }
            for (int curTileX = playerTileX; curTileX <= playerTileXMax; curTileX++)
            {
                int loopedTileX = MathUtils.LoopInt(GetNumCols() * Map._lightingSubdivisions, curTileX);
                for (int curTileY = playerTileY; curTileY <= playerTileYMax; curTileY++)
                {
                    // Zeroing is needed because the merge in RefreshStaticLighting only raises
                    // values; without it, light from a removed source would stay in the grid.
                    this._staticLightingData[curTileY, loopedTileX] = 0;
                }
            }
        }

        #region Lighting

        /// <summary>
        /// Thread-pool worker that builds one source's light map. It expects a StaticLightSource as
        /// its state.
        /// </summary>
        private void ThreadedNaiveLightRadiusStatic(Object stateInfo)
        {
            StaticLightSource staticLightSource = stateInfo as StaticLightSource;

            // The light map is computed before the flags change, so a later RefreshStaticLighting
            // merges it only once the worker has finished.
            NaiveLightRadiusStatic(staticLightSource.CurGlobalCenter, staticLightSource.TileRange, staticLightSource);

            // Clearing _dirty lets RefreshStaticLighting merge the map. Clearing _processing
            // allows the source to be queued again if it becomes dirty later.
            staticLightSource._dirty = false;
            staticLightSource._processing = false;
        }

        /// <summary>
        /// This should be called from a threadpool or something to optimize the lag caused when first loading chunks with torches
        /// </summary>
        public void RefreshStaticLighting(PlayerEntity playerEntity, int screenWidth, int screenHeight)
        {
            // remove everything in that box basically
            this.ResetStaticLighting(playerEntity, screenWidth, screenHeight);

            // The window is rebuilt from the player's nearby chunks and every registered static
            // light source.
            List<Chunk> nearbyChunks = playerEntity.NearbyChunks;

            // Sources are checked once for each nearby chunk. A clean source is therefore merged
            // once per chunk, which gives the same result as a single merge because merging keeps
            // the maximum.
            foreach (Chunk chunk in nearbyChunks)
            {
                foreach (StaticLightSource staticLightSource in this._staticLightSources)
                {
                    // A dirty source contributes nothing on this call. Its map is queued for
                    // rebuilding, and it becomes visible on the first call after the worker clears
                    // _dirty.
                    if (staticLightSource._dirty)
                    {
                        // A dirty source is queued only when its chunk matches this nearby chunk
                        // and no worker already holds it. Setting _processing before queuing
                        // prevents a second worker from starting for the same source.
                        if (!staticLightSource._processing && staticLightSource.CurChunkLoc.X == chunk.X && staticLightSource.CurChunkLoc.Y == chunk.Y)
                        {
                            staticLightSource._processing = true;
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedNaiveLightRadiusStatic), staticLightSource);
                        }
                    }
                    else
                    {
                        // A clean source is merged only when it lies within a screen width plus
                        // its light range in pixels from the player's centre.
                        if (GeomUtils.isWithin(staticLightSource.X, staticLightSource.Y, playerEntity.CurGlobalCenter.X, playerEntity.CurGlobalCenter.Y, SpaceGame.SCREEN_WIDTH + staticLightSource.TileRange * TILE_WIDTH))
                        {
                            // The source's map covers a rectangle of cells that starts at
                            // _lightMapStartX and _lightMapStartY. Each grid cell reads the map at
                            // its offset from that origin.
                            for (int x = staticLightSource._lightMapStartX; x < staticLightSource._lightMapStartX + staticLightSource._lightMapWidth; x++)
                            {
                                for (int y = staticLightSource._lightMapStartY; y < staticLightSource._lightMapStartY + staticLightSource._lightMapHeight; y++)
                                {
                                    byte incomingLightLevel = staticLightSource._lightMap[y - staticLightSource._lightMapStartY, x - staticLightSource._lightMapStartX];

                                    byte existingLightLevel = _staticLightingData[y, x];
                                    // Keeping the brighter value lets overlapping sources combine
                                    // as a maximum instead of a sum. For example, levels 120 and
                                    // 90 in one cell give 120.
                                    if (incomingLightLevel > existingLightLevel)
                                    {
                                        _staticLightingData[y, x] = incomingLightLevel;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static thread-pool worker that rebuilds the _updatedLighting buffer for each chunk in
        /// the given StaticLightingRefreshState, using the colored light of the sources in that
        /// state.
        /// </summary>
        static void ThreadedRefreshStaticLighting(Object stateInfo)
        {
            StaticLightingRefreshState staticLightingRefreshState = (StaticLightingRefreshState)stateInfo;

            int totalWidth = Map.CHUNK_TILE_WIDTH * _lightingSubdivisions;
            int totalHeight = Map.CHUNK_TILE_HEIGHT * _lightingSubdivisions;

            foreach (Chunk chunkToUpdate in staticLightingRefreshState.ChunksToUpdateStaticLighting)
            {
                // Each chunk is marked as not ready before its buffer is rebuilt and marked ready
                // again when it is complete, so a reader that checks HasUpdatedLightingAvailable
                // sees a finished buffer.
                chunkToUpdate.HasUpdatedLightingAvailable = false;

                // The rectangle's origin is the chunk's first tile, for example chunk 3 starts at
                // tile 3 * CHUNK_TILE_WIDTH. Its size comes from CHUNK_WIDTH and CHUNK_HEIGHT.
                Microsoft.Xna.Framework.Rectangle chunkRect = new Microsoft.Xna.Framework.Rectangle(
                    chunkToUpdate.X * Map.CHUNK_TILE_WIDTH, 
                    chunkToUpdate.Y * Map.CHUNK_TILE_HEIGHT, 
                    Map.CHUNK_WIDTH, 
                    Map.CHUNK_HEIGHT);

                // The buffer is chunk-sized in light cells and is cleared before the sources are
                // drawn into it.
                for (int x = 0; x < totalWidth; x++)
                {
                    for (int y = 0; y < totalHeight; y++)
                    {
                        chunkToUpdate._updatedLighting[y, x] = 0;
                    }
                }

                // grab all light sources in nearby chunks
                foreach (StaticLightSource staticLightSource in staticLightingRefreshState.StaticLightSources)
                {
                    // light source exists in the chunk we want to update
                    if (staticLightSource.X / Map.TILE_WIDTH >
                        chunkRect.X &&
                        staticLightSource.X / Map.TILE_WIDTH <
                        chunkRect.X + chunkRect.Width &&
                        staticLightSource.Y / Map.TILE_HEIGHT >
                        chunkRect.Y &&
                        staticLightSource.Y / Map.TILE_HEIGHT <
                        chunkRect.Y + chunkRect.Height)
                    {
                        // A source is drawn only when its tile position lies strictly inside the
                        // rectangle. A source whose tile coordinate equals the rectangle's left or
                        // top edge is left out.
                        WuChunkedLightRadiusStatic(chunkToUpdate, staticLightSource.CurGlobalCenter, staticLightSource.TileRange, staticLightSource.Color);
                    }
                }

                chunkToUpdate.HasUpdatedLightingAvailable = true;
            }
        }

        public void HandleQueuedStaticLightingUpdates()
        {
        }

        /// <summary>
        /// Restores the dynamic colored grid from its static copy inside the player's visible
        /// window.
        /// </summary>
        public void ResetColoredLighting(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight)
        {
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            // Columns are clamped to the grid here instead of wrapped. A window that crosses the
            // map's seam therefore restores only the part inside the grid.
            if (playerTileX < 0)
            {
                playerTileX = 0;
            }
            if (playerTileXMax >= this.WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                playerTileXMax = this.WORLD_GEN_WIDTH * Map._lightingSubdivisions - 1;
            }
            if (playerTileY < 0)
            {
                playerTileY = 0;
            }
            if (playerTileYMax >= (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions))
            {
                playerTileYMax = (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions) - 1;
            }
            for (int curTileX = playerTileX; curTileX <= playerTileXMax; curTileX++)
            {
                for (int curTileY = playerTileY; curTileY <= playerTileYMax; curTileY++)
                {
                    // Every cell in the window is copied, with its color and its alpha level.
                    this._colorLightingData[curTileY, curTileX] = this._colorLightingDataStatic[curTileY, curTileX];
                }
            }
        }

        /// <summary>
        /// Sets the static colored grid to _blackTransparent inside the visible window, clamped on
        /// both axes. RefreshStaticColoredLighting calls it first.
        /// </summary>
        private void ResetStaticColoredLighting(global::SpaceGame.Entities.Entity playerEntity, int screenWidth, int screenHeight)
        {
            // draw tiles relative to player coords
            float playerCoordX = playerEntity.X + playerEntity.Width / 2 - SpaceGame.SCREEN_WIDTH / 2 - 64;
            float playerCoordXMax = playerEntity.X + playerEntity.Width / 2 + SpaceGame.SCREEN_WIDTH / 2 + 64;
            float playerCoordY = playerEntity.Y + playerEntity.Height / 2 - SpaceGame.SCREEN_HEIGHT / 2 - 64;
            float playerCoordYMax = playerEntity.Y + playerEntity.Height / 2 + SpaceGame.SCREEN_HEIGHT / 2 + 64;

            int playerTileX = (int)Math.Floor(playerCoordX / Map.TILE_WIDTH);
            int playerTileXMax = (int)Math.Floor(playerCoordXMax / Map.TILE_WIDTH);
            int playerTileY = (int)Math.Floor(playerCoordY / Map.TILE_HEIGHT);
            int playerTileYMax = (int)Math.Floor(playerCoordYMax / Map.TILE_HEIGHT);

            playerTileX *= Map._lightingSubdivisions;
            playerTileXMax *= Map._lightingSubdivisions;
            playerTileY *= Map._lightingSubdivisions;
            playerTileYMax *= Map._lightingSubdivisions;

            if (playerTileX < 0)
            {
                playerTileX = 0;
            }
            if (playerTileXMax >= this.WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                playerTileXMax = this.WORLD_GEN_WIDTH * Map._lightingSubdivisions - 1;
            }
            if (playerTileY < 0)
            {
                playerTileY = 0;
            }
            if (playerTileYMax >= (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions))
            {
                playerTileYMax = (this.WORLD_GEN_HEIGHT * Map._lightingSubdivisions) - 1;
            }
            for (int curTileX = playerTileX; curTileX <= playerTileXMax; curTileX++)
            {
                for (int curTileY = playerTileY; curTileY <= playerTileYMax; curTileY++)
                {
                    // The window is cleared first so that sources redrawn afterwards do not add to
                    // old values.
                    this._colorLightingDataStatic[curTileY, curTileX] = this._blackTransparent;
                }
            }
        }

        /// <summary>
        /// Rebuilds static colored light around the player on the calling thread. Unlike
        /// RefreshStaticLighting, it uses no dirty flags and no thread pool: every source in a
        /// nearby chunk is redrawn on each call.
        /// </summary>
        public void RefreshStaticColoredLighting(PlayerEntity playerEntity, int screenWidth, int screenHeight)
        {
            // remove everything in that box basically
            this.ResetStaticColoredLighting(playerEntity, screenWidth, screenHeight);

            List<Chunk> nearbyChunks = playerEntity.NearbyChunks;

            foreach (Chunk chunk in nearbyChunks)
            {
                foreach (StaticLightSource staticLightSource in this._staticLightSources)
                {
                    // A source is drawn when its chunk location matches a nearby chunk, with no
                    // distance check.
                    if (staticLightSource.CurChunkLoc.X == chunk.X && staticLightSource.CurChunkLoc.Y == chunk.Y)
                    {
                        // do our lighting
                        this.WuColoredLightRadiusStatic(staticLightSource.CurGlobalCenter, staticLightSource.TileRange, staticLightSource.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the light level for a tile, given in tile coordinates rather than cell
        /// coordinates.
        /// </summary>
        public byte GetLightLevelAtTile(int tileX, int tileY)
        {
            // A row above the column's highest block counts as open sky and gets full sunlight
            // scaled by LightPercent. For example, a LightPercent of 0.5 gives 127, because the
            // cast truncates 127.5.
            if (tileY < this.GetHighestBlock(tileX))
            {
                return (byte)(LightPercent * 255);
            }

            // Otherwise the tile is sampled at its top-left light cell, one of
            // _lightingSubdivisions squared cells that make up the tile.
            int givenTileOriginX = tileX * Map._lightingSubdivisions;
            int givenTileOriginY = tileY * Map._lightingSubdivisions;

            return GetLightLevel(givenTileOriginX, givenTileOriginY);
        }

        /// <summary>
        /// Reads the dynamic grid in cell coordinates. Columns wrap around the looping map, and
        /// rows outside the grid read as 0.
        /// </summary>
        public byte GetLightLevel(int tileX, int tileY)
        {
            int loopedTileX = tileX;

            // LoopInt is called only for out-of-range columns, so in-range reads skip the extra
            // call.
            if (tileX < 0 || tileX >= this.GetNumCols() * Map._lightingSubdivisions)
            {
                loopedTileX = MathUtils.LoopInt(GetNumCols() * Map._lightingSubdivisions, tileX);
            }

            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions)
            {
                return 0;
            }

            return this._lightingData[tileY, loopedTileX];
        }

        /// <summary>
        /// Writes the dynamic grid in cell coordinates, with the same wrapping as GetLightLevel.
        /// Writes to rows outside the grid are ignored.
        /// </summary>
        public void SetLightLevel(int tileX, int tileY, byte lightLevel)
        {
            int loopedTileX = tileX;

            if (tileX < 0 || tileX >= this.GetNumCols() * Map._lightingSubdivisions)
            {
                loopedTileX = MathUtils.LoopInt(GetNumCols() * Map._lightingSubdivisions, tileX);
            }

            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions)
            {
                return;
            }

            this._lightingData[tileY, loopedTileX] = lightLevel;
        }

        /// <summary>
        /// Returns the colored level of a cell, which is stored in the alpha channel. Cells outside
        /// the grid, on either axis, read as 0 with no wrapping.
        /// </summary>
        public byte GetColoredLightLevel(int tileX, int tileY)
        {
            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions || tileX < 0 || tileX >= WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                return 0;
            }

            return this._colorLightingData[tileY, tileX].A;
        }

        /// <summary>
        /// Stores a color in a cell with its alpha replaced by the level. Writes outside the grid
        /// are ignored.
        /// </summary>
        public void SetColoredLightLevel(int tileX, int tileY, Color lightColor, byte lightLevel)
        {
            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions || tileX < 0 || tileX >= WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                return;
            }

            // Color is a struct, so setting A changes only the local copy, not the caller's value.
            lightColor.A = lightLevel;
            this._colorLightingData[tileY, tileX] = lightColor;
        }

        /// <summary>
        /// Blends a color into a dynamic colored cell. RGB channels are summed with the existing
        /// color, and the cell's alpha ends up as lightLevel.
        /// </summary>
        public void AddColoredLightLevel(int tileX, int tileY, Color lightColor, byte lightLevel)
        {
            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions || tileX < 0 || tileX >= WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                return;
            }

            Color sourceColor = this._colorLightingData[tileY, tileX];
            // Each channel sum can reach 510, more than a byte can hold, so every channel goes
            // through ClampIntToByte before it is stored.
            int finalColorR = sourceColor.R + lightColor.R;
            int finalColorG = sourceColor.G + lightColor.G;
            int finalColorB = sourceColor.B + lightColor.B;
            int finalAlpha = sourceColor.A;
            if (finalAlpha > 255 - lightLevel)
            {
                finalAlpha = 255 - lightLevel;
            }
            
            this._colorLightingData[tileY, tileX].R = MathUtils.ClampIntToByte(finalColorR);
            this._colorLightingData[tileY, tileX].G = MathUtils.ClampIntToByte(finalColorG);
            this._colorLightingData[tileY, tileX].B = MathUtils.ClampIntToByte(finalColorB);
            this._colorLightingData[tileY, tileX].A = MathUtils.ClampIntToByte(finalAlpha);

            // This final assignment sets the stored alpha to lightLevel, replacing the value
            // written just above.
            this._colorLightingData[tileY, tileX].A = lightLevel;
        }

        /// <summary>
        /// Same blend as AddColoredLightLevel, but applied to the static colored grid.
        /// </summary>
        public void AddColoredLightLevelStatic(int tileX, int tileY, Color lightColor, byte lightLevel)
        {
            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions || tileX < 0 || tileX >= WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                return;
            }

            Color sourceColor = this._colorLightingDataStatic[tileY, tileX];
            int finalColorR = sourceColor.R + lightColor.R;
            int finalColorG = sourceColor.G + lightColor.G;
            int finalColorB = sourceColor.B + lightColor.B;
            int finalAlpha = sourceColor.A;
            if (finalAlpha > 255 - lightLevel)
            {
                finalAlpha = 255 - lightLevel;
            }

            this._colorLightingDataStatic[tileY, tileX].R = MathUtils.ClampIntToByte(finalColorR);
            this._colorLightingDataStatic[tileY, tileX].G = MathUtils.ClampIntToByte(finalColorG);
            this._colorLightingDataStatic[tileY, tileX].B = MathUtils.ClampIntToByte(finalColorB);
            this._colorLightingDataStatic[tileY, tileX].A = MathUtils.ClampIntToByte(finalAlpha);

            this._colorLightingDataStatic[tileY, tileX].A = lightLevel;
        }

        /// <summary>
        /// Writes one cell of the static grid. Cells outside the grid are ignored, and columns are
        /// not wrapped.
        /// </summary>
        public void SetStaticLightLevel(int tileX, int tileY, byte lightLevel)
        {
            if (tileY < 0 || tileY >= WORLD_GEN_HEIGHT * Map._lightingSubdivisions || tileX < 0 || tileX >= WORLD_GEN_WIDTH * Map._lightingSubdivisions)
            {
                return;
            }

            this._staticLightingData[tileY, tileX] = lightLevel;
        }
        #endregion
    }
}
