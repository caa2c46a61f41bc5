/*
 * Holds the tile side of the map: explosions that hurt nearby objects and break tiles along rays,
 * registering and removing mobs, bushes and prefabs, turning generated ID arrays into tile grids,
 * tracking the top solid row of each column, and placing tiles with their side effects. Tile grids
 * are indexed [row, col] while most methods take (x, y). Methods differ on bounds: some wrap x and
 * check y, some only wrap x, and some do neither. SetTile and SetModifiableBackgroundTile split on
 * whether the server is running: the host notifies clients and queues the chunk, while a client
 * forwards the change to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Background;
using SpaceGame.Entities;
using SpaceGame.Flora;
using SpaceGame.Generators;
using SpaceGame.Generators.Terrain;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;
using log4net;
using SpaceGame.IO;
using SpaceGame.States;
using SpaceGame.Prefabs;
using SpaceGame.Types;

using SpaceGame.Effects;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Consumables;

namespace SpaceGame
{
	partial class Map
	{
		/// <summary>
		/// Works in three passes. It damages prefabs and mobs whose centers lie within the radius,
		/// then the player, then breaks tiles. For the tiles it casts a ray from the blast tile to
		/// every tile on the border of the blast's bounding box, spending power on distance and on
		/// each tile's density.
		/// </summary>
		public void BetterExplosion(Vector2 center, float power, float tileRange)
		{
			// One tile width is used for both axes, so the radius is circular in pixels; with
			// tileRange 3 and a tile width of 32 it is 96 px.
			float rPixels = tileRange * TILE_WIDTH;
			// Prefabs and mobs are only looked for in the chunks this returns, so the radius test
			// alone does not decide what is hit.
			List<Chunk> affectedChunks = GetChunkAndSurroundingChunks(center);

			//damage prefabs
			foreach (Chunk c in affectedChunks)
			{
				foreach (StaticPrefab sp in c.StaticPrefabs)
				{
					// The test uses the prefab's box center, so a large prefab whose edge reaches
					// into the radius but whose center does not is left alone.
					Vector2 pCenter = new Vector2(sp.X + (sp.Width / 2), sp.Y + (sp.Height / 2));
					if (GeomUtils.isWithin(pCenter.X, pCenter.Y, center.X, center.Y, rPixels))
					{
						sp.DamagedByExplosion();
					}
				}
			}


			//damage mobs
			foreach (Chunk c in affectedChunks)
			{
				//mobs in chunk
				foreach (LivingEntity d in c.Mobs)
				{
					if (GeomUtils.isWithin(d.CurGlobalCenter.X, d.CurGlobalCenter.Y, center.X, center.Y, rPixels))
					{
						// Mob damage is flat within the radius and does not fall off with
						// distance; power 4 deals 40.
						d.DealDamage(power * 10, null);
					}
				}
			}

			//damage the player
			if (GeomUtils.isWithin(SpaceGame._playerEntity.CurGlobalCenter.X, SpaceGame._playerEntity.CurGlobalCenter.Y, center.X, center.Y, rPixels))
			{
				// A player already in the blowBack animation gets Unexploded instead of a second
				// knockback, and takes no damage this time.
				if (SpaceGame._playerEntity._animationPlayer.CurrentAnimation == "blowBack")
				{
					SpaceGame._playerEntity.Unexploded();
				}
				else
				{
					// The knockback is aimed using the player's global mouse position rather than
					// the blast center, and the 15 damage does not depend on power.
					SpaceGame._playerEntity.Exploded(new Vector2(SpaceGame._playerEntity.GlobalMouseX, SpaceGame._playerEntity.GlobalMouseY));
					SpaceGame._playerEntity.DealDamage(15, null);
				}
			}

			// Builds the square of tiles covering the blast. The cast truncates toward zero:
			// center.X 100, rPixels 96 and a width of 32 give start 4/32 = 0 and end 196/32 = 6. X
			// is not clamped because GetTileUnsafe wraps columns.
			int startTileCenterX = (int)((center.X - rPixels) / Map.TILE_WIDTH);
			int endTileCenterX = (int)((center.X + rPixels) / Map.TILE_WIDTH);

			int startTileCenterY = (int)((center.Y - rPixels) / Map.TILE_HEIGHT);
			int endTileCenterY = (int)((center.Y + rPixels) / Map.TILE_HEIGHT);

			// Only rows are clamped, so ray endpoints stay within the grid vertically.
			if (startTileCenterY < 0) startTileCenterY = 0;
			if (endTileCenterY >= GetNumRows()) endTileCenterY = GetNumRows() - 1;
			
			// Collects the perimeter tiles of the square; each one becomes the end point of a ray.
			List<IntPoint> unvisitedPoints = new List<IntPoint>();

			//create points around and bresenham lines to spawn death rays on collision
			//add the box around
			int x;
			int y;
			
			//add the border points
			y = startTileCenterY;
			bool skip;
			// Top edge. The linear duplicate scan keeps a tile that is shared by two edges, such
			// as a corner, from getting two rays.
			for(x=startTileCenterX;x<=endTileCenterX;x++)
			{
				skip = false;
				foreach (IntPoint p in unvisitedPoints)
				{
					if(p.X==x&&p.Y==y)
					{
						skip = true;
						break;
					}
				}
				if (!skip)
				{
					unvisitedPoints.Add(new IntPoint(x, y));
				}
			}		
			// Bottom edge. When the square is one row tall this repeats the top edge, and every
			// tile is skipped as a duplicate.
			y = endTileCenterY;
			for(x=startTileCenterX;x<=endTileCenterX;x++)
			{
				skip = false;
				foreach (IntPoint p in unvisitedPoints)
				{
					if (p.X == x && p.Y == y)
					{
						skip = true;
						break;
					}
				}
				if (!skip)
				{
					unvisitedPoints.Add(new IntPoint(x, y));
				}
			}
			// Left edge; its two corners were already added by the top and bottom edges.
			x = startTileCenterX;
			for (y =  startTileCenterY; y <= endTileCenterY; y++)
			{
				skip = false;
				foreach (IntPoint p in unvisitedPoints)
				{
					if (p.X == x && p.Y == y)
					{
						skip = true;
						break;
					}
				}
				if (!skip)
				{
					unvisitedPoints.Add(new IntPoint(x, y));
				}
			}
			// Right edge; the same corner skipping applies.
			x = endTileCenterX;	
			for (y = startTileCenterY; y <= endTileCenterY; y++)
			{
				skip = false;
				foreach (IntPoint p in unvisitedPoints)
				{
					if (p.X == x && p.Y == y)
					{
						skip = true;
						break;
					}
				}
				if (!skip)
				{
					unvisitedPoints.Add(new IntPoint(x, y));
				}
			}

			foreach (IntPoint pt in unvisitedPoints)
			{
				// The ray is traced in tile coordinates, starting from the tile that holds the
				// exact blast center.
				List<IntPoint> visitedPositions = GeomUtils.bresenham2d((int)center.X / TILE_WIDTH, (int)center.Y / TILE_HEIGHT, pt.X, pt.Y);
				// This is the power lost per tile width travelled, so distance alone drains a ray
				// to zero at tileRange; power 10 and range 5 lose 2 per tile.
				float ratio = (((float)power) / ((float)tileRange));

				float remainingPower = power;
				float rayLen = 0;
				foreach (IntPoint p in visitedPositions)
				{
					int cX2 = (int)p.X * TILE_WIDTH + (TILE_WIDTH / 2);
					int cY2 = (int)p.Y * TILE_HEIGHT + (TILE_HEIGHT / 2);
					// The distance runs from the exact center to each tile center, and change is
					// the length of this step. A diagonal step costs about 1.41 tile widths of
					// power.
					float newRayLen = GeomUtils.distance(center.X, center.Y, cX2, cY2);
					float change = newRayLen - rayLen;
					rayLen = newRayLen;

					// Example: a 32 px step with a tile width of 32 and a ratio of 2 removes 2
					// power before the tile itself is considered.
					remainingPower -= (change / TILE_WIDTH) * ratio;
					Tile tileAtLoc = GetTileUnsafe((int)p.X, (int)p.Y);
					if (tileAtLoc != null)
					{
						// A tile breaks only if the remaining power is at least its density. Its
						// density is subtracted whether or not it broke, so a tile too dense to
						// break also absorbs the ray.
						if (remainingPower >= tileAtLoc.GetDensity())
						{
							BreakAndDropTileAt((int)p.X, (int)p.Y);
						}
						remainingPower -= tileAtLoc.GetDensity();
					}

					// A ray ends as soon as its power runs out, so the tiles beyond a dense block
					// along the same line are spared.
					if (remainingPower <= 0) break;
				}
			}

		}

		/// <summary>
		/// _chunks is indexed [row, col], so dimension 1 counts columns.
		/// </summary>
		public int GetChunkCols()
		{
			return _chunks.GetLength(1);
		}

		/// <summary>
		/// Dimension 0 of _chunks counts rows.
		/// </summary>
		public int GetChunkRows()
		{
			return _chunks.GetLength(0);
		}

		/// <summary>
		/// These are plain accessors over the backing fields; the setters neither validate nor
		/// notify.
		/// </summary>
		public int MapId { get => _mapId; set => _mapId = value; }
		public List<PlayerEntity> Players { get => _players; set => _players = value; }
		public TestFluidSys FluidSimulation { get => _fluidSimulation; set => _fluidSimulation = value; }
		public int TimeMS { get => _timeMS; set => _timeMS = value; }
		public int NumChunksWidth { get => _numChunksWidth; set => _numChunksWidth = value; }
		public int NumChunksHeight { get => _numChunksHeight; set => _numChunksHeight = value; }
		public string Name { get => _name; set => _name = value; }
		public string UniverseName { get => _universeName; set => _universeName = value; }
		public int Seed { get => _seed; set => _seed = value; }
		public int StartingLightLevel { get => _startingLightLevel; set => _startingLightLevel = value; }
		public float CloudDensity { get => _cloudDensity; set => _cloudDensity = value; }
		public int GroundLevelTileY { get => _groundLevelTileY; set => _groundLevelTileY = value; }
		public ParallaxMap ParallaxMap { get => _parallaxMap; set => _parallaxMap = value; }
		public float CloudSpeedPerSecond { get => _cloudSpeedPerSecond; set => _cloudSpeedPerSecond = value; }
		public float WorldRotationDeg { get => _worldRotationDeg; set => _worldRotationDeg = value; }
		public float WorldRotationDegreesPerSecond { get => _worldRotationDegreesPerSecond; set => _worldRotationDegreesPerSecond = value; }
		public List<ManualParticle> ManualParticles { get => _manualParticles; set => _manualParticles = value; }
		public float LightPercent { get => _lightPercent; set => _lightPercent = value; }
		public List<Chunk> ActiveChunks { get => _activeChunks; set => _activeChunks = value; }
		public List<StaticLightSource> StaticLightSources { get => _staticLightSources; set => _staticLightSources = value; }
		public List<GameEffect> Effects { get => _effects; set => _effects = value; }
		
		/// <summary>
		/// Registers a mob in the ID dictionary after AddedToMap. Passing insertIntoDatabase also
		/// assigns a fresh ID first and stores the entity last. A null entity is ignored.
		/// </summary>
		public void AddMobToWorld(LivingEntity livingEntity, bool insertIntoDatabase)
		{
			if (livingEntity == null) return;

			if (insertIntoDatabase)
			{
				// The ID has to exist before the dictionary lookup below, because the dictionary
				// is keyed by LivingEntityID.
				NewSaveHandler.ApplyLivingEntityID(livingEntity);
			}

			livingEntity.AddedToMap(this, false);
			// When the ID is already registered, this entity is pulled out of its current chunk
			// and the old entry is dropped. Because of that, the Add below never throws on a
			// duplicate key.
			if (_livingEntityDictionary.ContainsKey(livingEntity.LivingEntityID))
			{
				if (livingEntity != null) if (livingEntity.CurChunk != null) livingEntity.CurChunk.RemoveMobFromChunk(livingEntity);
				_livingEntityDictionary.Remove(livingEntity.LivingEntityID);
			}
			_livingEntityDictionary.Add(livingEntity.LivingEntityID, livingEntity);
			if (insertIntoDatabase)
			{
				// The database insert runs only after the entity is fully registered in memory.
				NewSaveHandler.InsertLivingEntity(livingEntity);
			}
		}

		/// <summary>
		/// Expects CurChunk to be set. The mob leaves its chunk first, then the ID dictionary; a
		/// missing ID is tolerated.
		/// </summary>
		public void RemoveMob(LivingEntity livingEntity)
		{
			livingEntity.CurChunk.RemoveMobFromChunk(livingEntity);
			if (_livingEntityDictionary.ContainsKey(livingEntity.LivingEntityID))
			{
				_livingEntityDictionary.Remove(livingEntity.LivingEntityID);
			}
			// Only the host saves the world; a joined player's map has no database.
			if (SpaceGame._server._serverRunning)
			{
				NewSaveHandler.RemoveLivingEntity(livingEntity);
			}
		}
		
		/// <summary>
		/// A bush whose base center falls in no chunk is silently dropped, with no IDs assigned and
		/// nothing stored. IDs for the bush, its trunk and each leaf cluster are applied before the
		/// chunk insert, so the saved record carries them.
		/// </summary>
		public void AddBushToWorld(Bush bush, bool insertIntoDatabase)
		{
			Chunk c = GetChunkAtPoint(bush.BaseCenter);
			if (c != null)
			{
				if (insertIntoDatabase)
				{
					NewSaveHandler.ApplyBushID(bush);
					NewSaveHandler.ApplyBushTrunkID(bush.Trunk);
					foreach (BushLeafCluster blc in bush.LeafClusters)
					{
						NewSaveHandler.ApplyBushLeafClusterID(blc);
					}
				}
				bush.CurChunk = c;
				c.AddBush(bush);
				if (insertIntoDatabase)
				{
					NewSaveHandler.InsertNewBush(bush);
				}
			}
		}

		/// <summary>
		/// Items in the bush's chunk that are attached to this bush are detached (not floating,
		/// AttachedBushID -1) before the bush is removed. Only that chunk's NearbyItems are
		/// checked.
		/// </summary>
		public void RemoveBush(Bush bush)
		{
			foreach(InventoryItem item in bush.CurChunk.NearbyItems)
			{
				if (item.AttachedBushID == bush.ID)
				{
					item.Floating = false;
					item.AttachedBushID = -1;
				}
			}

			bush.CurChunk.RemoveBush(bush);
			NewSaveHandler.RemoveBush(bush);
		}

		public void RemoveStaticPrefab(StaticPrefab staticPrefab)
		{
			// CleanUp runs while the prefab is still in its chunk; after that it is removed from
			// the chunk and then from the save data.
			staticPrefab.CleanUp();
			staticPrefab.CurChunk.RemoveStaticPrefab(staticPrefab);
			NewSaveHandler.RemoveStaticPrefab(staticPrefab);
		}

		
		/// <summary>
		/// Produces a height grid the size of the whole world from the seed alone.
		/// </summary>
		protected virtual int[,] GenerateTerrain(int seed)
		{
			HeightGenerator heightGenerator = new HeightGenerator(seed);
			int[,] map = heightGenerator.Generate(GetNumCols(), GetNumRows());
			return map;
		}

		/// <summary>
		/// Returns whatever terrainGenerator produces and prints how long it took in seconds; 2500
		/// ms prints as 2.5.
		/// </summary>
		protected virtual int[,] GenerateLoopingTerrain(int seed,int mapWidth,int mapHeight, TerrainGenerator terrainGenerator)
		{
			DateTime before = System.DateTime.Now;
			int[,] map = terrainGenerator.Generate();
			DateTime after = System.DateTime.Now;
			TimeSpan duration = after - before;
			System.Console.WriteLine("Terrain Generation Time: " + (duration.TotalMilliseconds) / 1000 + " seconds.");
			return map;
		}

		/// <summary>
		/// Converts raw IDs into foreground tiles, with ore overlays taken from the matching cell
		/// of oreMap. ID 300 cells are left empty in the foreground and may get cavern backgrounds
		/// instead.
		/// </summary>
		public void ProcessTiles(int[,] mapArray, byte[,] oreMap)
		{
			MapLoadingState.AddLoadingTextLine("Processing Tiles", "processingtiles", false);
			int numCols = GetNumCols();
			int numRows = GetNumRows();
			for (int col = 0; col < numCols; col++)
			{
				for (int row = 0; row < numRows; row++)
				{
					int id = mapArray[row, col];

					// An ID of zero or below means an empty cell.
					if (id > 0)
					{
						// ID 1 is stored as ID 2.
						if (id == 1)
						{
							id = 2;
						}
						if (id == 300)
						{
							_foregroundTiles[row, col] = null;

							//hand wave of noise!
							float chance = ((((float)row) - 250) / 50.0f);
							if (MathUtils.random.NextDouble() < chance)
							{
								//place a background or crystal here
								TileData cavernStone = Config.GetTileConfigData(300);
								// Half of the placed cells get cavern stone in the modifiable
								// grid; the rest get one of the crystal IDs.
								if (MathUtils.random.NextDouble() < 0.5)
								{
									_modifiableBackgroundTiles[row, col] = new Tile(cavernStone);
								}
								else
								{
									TileData crystal = null;
									double v = MathUtils.random.NextDouble();
									// IDs 304 to 308 each take a 0.15 slice of v; anything from
									// 0.75 up falls to the last branch.
									if (v < 0.15)
									{
										crystal = Config.GetTileConfigData(304);
									}
									else if (v < 0.3)
									{
										crystal = Config.GetTileConfigData(305);
									}
									else if (v < 0.45)
									{
										crystal = Config.GetTileConfigData(306);
									}
									else if (v < 0.6)
									{
										crystal = Config.GetTileConfigData(307);
									}
									else if (v < 0.75)
									{
										crystal = Config.GetTileConfigData(308);
									}
									else if (v < 9)
									{
										crystal = Config.GetTileConfigData(309);
									}

									if (crystal != null)
									{
										_modifiableBackgroundTiles[row, col] = new Tile(crystal);
									}
									else
									{
										_modifiableBackgroundTiles[row, col] = null;
									}
								}
								// Whenever the chance roll succeeds, the permanent background is
								// cavern stone, whichever branch filled the modifiable grid.
								_permanentBackgroundTiles[row, col] = new Tile(cavernStone);
							}
						}
						else
						{
							TileData tileData = Config.GetTileConfigData(id);
							_foregroundTiles[row, col] = new Tile(tileData);
							// The overlay type must be set before HandleOverlay runs. oreMap must
							// have the same dimensions as mapArray.
							_foregroundTiles[row, col].OverlayType = OverlayType.GetMaterialTypeByID(oreMap[row, col]);
							_foregroundTiles[row, col].HandleOverlay();
						}
					}
					else
					{
						_foregroundTiles[row, col] = null;
					}
				}
			}
			MapLoadingState.FinishTextLine("processingtiles");
		}

		/// <summary>
		/// For each column, from the top solid row down, this fills the permanent background with
		/// the most recent of four materials seen in the foreground. Empty cells and other tile
		/// types continue the current pattern, which starts as dirt. For example, a column of dirt,
		/// dirt, stone, empty, ore gives dirt, dirt, stone, stone, stone.
		/// </summary>
		public void GenerateBackgroundData(int[] heightMap)
		{
			MapLoadingState.AddLoadingTextLine("Processing Background", "processingbackground", false);
			int numCols = GetNumCols();
			int numRows = GetNumRows();
			for (int col = 0; col < numCols; col++)
			{
				int row = GetHighestBlock(col);
				TileType backgroundPattern = TileType.TILE_DIRT;

				for (; row < numRows; row++)
				{
					TileType backgroundTile = backgroundPattern;
					Tile t = GetTileUnsafe(col, row);
					if (t != null)
					{
						switch ((TileType)t.TileID)
						{
							case TileType.TILE_DIRT:
								{
									backgroundPattern = TileType.TILE_DIRT;
									backgroundTile = backgroundPattern;
									break;
								}
							case TileType.TILE_SAND:
								{
									backgroundPattern = TileType.TILE_SAND;
									backgroundTile = backgroundPattern;
									break;
								}
							case TileType.TILE_STONE:
								{
									backgroundPattern = TileType.TILE_STONE;
									backgroundTile = backgroundPattern;
									break;
								}
							case TileType.TILE_ASTEROID_ROCK:
								{
									backgroundPattern = TileType.TILE_ASTEROID_ROCK;
									backgroundTile = backgroundPattern;
									break;
								}
						}
					}
					// This overwrites, for these rows, whatever ProcessTiles put into the
					// permanent grid.
					_permanentBackgroundTiles[row, col] = TileHandler.GetNewTileByID((byte)backgroundTile);
				}
			}
			MapLoadingState.FinishTextLine("processingbackground");
		}

		/// <summary>
		/// Scans each column downward for the first tile that is not walkable. If that tile fails
		/// the contiguity check it is deleted and the scan goes on, so small loose pieces above the
		/// surface are removed. A surface tile with ID 2 gets grass. A column with no hit leaves
		/// _highestBlockData unchanged.
		/// </summary>
		public void CalculateHighestBlocks()
		{
			int numCols = GetNumCols();
			int numRows = GetNumRows();
			for (int col = 0; col < numCols; col++)
			{
				int row = 0;

				for (; row < numRows; row++)
				{
					if (!IsTileWalkable(col, row))
					{
						if (HasContiguousTiles(col, row, 3))
						{
							_highestBlockData[col] = row;
							if (_foregroundTiles[row, col].TileID == 2)
							{
								_foregroundTiles[row, col].CoveringType = Types.CoveringType.GRASS;
							}
						}
						else
						{
							// The tile is deleted and the search goes on to the next row down.
							_foregroundTiles[row, col] = null;
							continue;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Records the first non-null permanent background row of each column. An ID 2 background
		/// tile copies grass from a grassy foreground tile in the same cell.
		/// </summary>
		public void CalculateHighestPermanentBlocks()
		{
			int numCols = GetNumCols();
			int numRows = GetNumRows();
			for (int col = 0; col < numCols; col++)
			{
				int row = 0;

				for (; row < numRows; row++)
				{
					Tile curTile = _permanentBackgroundTiles[row, col];
					if (curTile != null )
					{
						_highestPermanentBlockData[col] = row;
						if (curTile.TileID == 2)
						{
							if (_foregroundTiles[row,col] != null)
							{
								if (_foregroundTiles[row, col].CoveringType == Types.CoveringType.GRASS)
								{
									curTile.CoveringType = Types.CoveringType.GRASS;
								}
							}
						}
							// The break sits inside the null check, so the scan stops at the first
							// background tile found.
							break;
					}
				}
			}
		}

		/// <summary>
		/// Only prefabs in the chunk that contains the tile are asked.
		/// </summary>
		public bool IsTileOccupied(int tileX, int tileY)
		{
			Chunk c = GetChunkAtTile(tileX, tileY);
			foreach (StaticPrefab sp in c.StaticPrefabs)
			{
				if (sp.IsTileOccupied(tileX, tileY)) return true;
			}
			return false;
		}

		/// <summary>
		/// Column and row counts come from the world generation constants, not from the array
		/// sizes.
		/// </summary>
		public int GetNumCols()
		{
			return WORLD_GEN_WIDTH;
		}

		public int GetNumRows()
		{
			return WORLD_GEN_HEIGHT;
		}

		public Rectangle GetWorldBounds()
		{
			return _worldBounds;
		}

		/// <summary>
		/// Empty cells and rows outside the map both return 0.
		/// </summary>
		public int GetTileID(int tX, int tY)
		{
			Tile t = GetTileUnsafe(tX, tY);

			if (t == null) return 0; return t.TileID;
		}

		public Tile GetTileUnsafe(int tX, int tY)
		{
			return GetLoopedTileUnsafe(tX, tY);
		}

		/// <summary>
		/// Rows outside the map return null, and x is wrapped into the column range with LoopInt.
		/// </summary>
		public Tile GetLoopedTileUnsafe(int tX, int tY)
		{
			if (tY < 0)
			{
				return null;
			}
			if (tY >= WORLD_GEN_HEIGHT)
			{
				return null;
			}
			tX = MathUtils.LoopInt(WORLD_GEN_WIDTH, tX);
			return _foregroundTiles[tY, tX];
		}

		/// <summary>
		/// Neither index is wrapped or checked, so callers must pass in-range values.
		/// </summary>
		public Tile GetPermanentBackgroundTile(int tX, int tY)
		{
			return _permanentBackgroundTiles[tY, tX];
		}

		public Tile GetModifiableBackgroundTileUnsafe(int tX, int tY)
		{
			return GetLoopedModifiableBackgroundTileUnsafe(tX, tY);
		}

		/// <summary>
		/// Only x is wrapped; y must already be a valid row.
		/// </summary>
		public Tile GetLoopedModifiableBackgroundTileUnsafe(int tX, int tY)
		{
			tX = MathUtils.LoopInt(GetNumCols(), tX);
			return _modifiableBackgroundTiles[tY, tX];
		}

		/// <summary>
		/// Uses a strict bounding-box test, and for sprite-animated entities also a per-pixel
		/// check. The first match in NearbyMobs order is returned. A sprite whose box contains the
		/// point but whose pixels miss does not end the search.
		/// </summary>
		public DynamicEntity DynamicEntityAtPoint(float locX, float locY)
		{
			Chunk c = GetLoopedChunkAtPoint(new Vector2(locX, locY));
			foreach (DynamicEntity d in c.NearbyMobs)
			{
				if (locX > d.X && locX < d.X + d.Width && locY > d.Y && locY < d.Y + d.Height)
				{
					if (d is SpriteAnimatedDynamicEntity)
					{
						SpriteAnimatedDynamicEntity sd = (SpriteAnimatedDynamicEntity)d;
						if (sd.IsPointColliding((int)locX, (int)locY))
						{
							return d;
						}
					}
					else
					{
						return d;
					}
				}
			}

			return null;
		}

		public void SetTileByID(int x, int y, int tileID, bool notifyNetwork)
		{
			SetTileByID(x, y, tileID, false, 0, notifyNetwork);
		}

		/// <summary>
		/// An ID with no tile clears the cell through SetTile. Flip and rotation are set before
		/// placement so that the network message carries them.
		/// </summary>
		public void SetTileByID(int x, int y, int tileID,bool isFlipped, byte rotByte, bool notifyNetwork)
		{
			//convert tileID into actual tile
			Tile t = TileHandler.GetNewTileByID(tileID);
			if (t == null)
			{
				SetTile(x, y, null, notifyNetwork);
				return;
			}
			t._flipped = isFlipped;
			t._rotByte = rotByte;
			SetTile(x, y, t, notifyNetwork);
		}

		/// <summary>
		/// Every change goes through here. It updates covering, scatter, the cached surface and
		/// lighting, then informs TileHandler and the network.
		/// </summary>
		public void SetTile(int x, int y, Tile newTile, bool notifyNetwork)
		{
			// Changes outside the valid rows are ignored.
			if (y < 0 || y >= WORLD_GEN_HEIGHT) return;
			// The unwrapped x is kept so the player distance check below uses the same coordinate
			// space the caller used.
			int requestedX = x;
			x = MathUtils.LoopInt(GetNumCols(), x);

			//see if there is an old tile here:
			Tile t = GetTileUnsafe(x, y);
			if (newTile == null)
			{
				_foregroundTiles[y, x] = null;
			}
			else
			{
				// ID 999 is stored as the shared _dummyTile instance instead of the tile passed
				// in.
				if(newTile.TileID == 999)
				{
					_foregroundTiles[y, x] = _dummyTile;
				}
				else
				{
					_foregroundTiles[y, x] = newTile;
				}
				
				// Placing a tile clears grass or planted covering on the cell at row y+1. A
				// planted covering also releases the seed there.
				if ((y + 1) < GetNumRows())
				{
					Tile aboveTile = _foregroundTiles[y + 1, x];
					if (aboveTile != null)
					{
						if (aboveTile.CoveringType == CoveringType.GRASS)
						{
							aboveTile.CoveringType = CoveringType.NULL;
						}else if( aboveTile.CoveringType == CoveringType.DIRT_PLANTED)
						{
							aboveTile.CoveringType = CoveringType.NULL;
							ReleasePlantedSeedOnTile(x, y + 1);
						}
					}
				}
			}

			//get the chunk to send to the client
			Chunk c = GetChunkAtTile(x, y);

			//if there is a scatter here to go, go ahead and destroy it
			BackgroundObject sObj = c.GetGroundScatterAtTile(x, y);
			// Ground scatter on this tile is removed whether the cell is filled or cleared.
			if (sObj != null)
			{
				c.RemoveGroundScatter(sObj);
			}

			if (newTile == null)
			{
				// An empty cell is reported as ID 0.
				OnTileChange(this, x, y, 0);
			}
			else
			{
				OnTileChange(this, x, y, newTile.TileID);
			}
			Vector2 pos = new Vector2(requestedX * Map.TILE_WIDTH + Map.TILE_WIDTH / 2, y * Map.TILE_HEIGHT + Map.TILE_HEIGHT / 2);

			//update anything using this light information
			if (y <= _highestBlockData[x])
			{
				CalculateHighestBlock(x);
			}

			HandleStaticLightSourcesPotentiallyAffectedByChangeAt(x, y);
			

			PlayerEntity thePlayer = SpaceGame._playerEntity;

			if (thePlayer != null)
			{
				Vector2 playerCenter = thePlayer.GetGlobalCenter();
				// A player within SCREEN_WIDTH pixels of the tile center gets a lighting refresh
				// on their next update.
				if (GeomUtils.isWithin(playerCenter.X, playerCenter.Y, pos.X, pos.Y, SpaceGame.SCREEN_WIDTH))
				{
					thePlayer._refreshStaticLightingNextUpdate = true;
				}
			}

			if (SpaceGame._server._serverRunning)
			{
				// The host always runs ServerChangedBlock. Its result only matters when
				// notifyNetwork is set, and it can suppress the broadcast.
				bool shouldSend = TileHandler.ServerChangedBlock(this, x, y, t, newTile);

				//decide if we're going to send this out
				if (notifyNetwork)
				{
					if (shouldSend)
					{
						if (newTile == null)
						{
							SpaceGame._server.SendRemoteBlockChange(x, y, 0, 0, 0,false,0);
						}
						else
						{
							SpaceGame._server.SendRemoteBlockChange(x, y, newTile.TileID, newTile.CoveringType.GetValue(),newTile.OverlayType.GetValue(), newTile._flipped, newTile._rotByte);
						}
					}
				}


				//notify the client
				TileHandler.ClientChangedBlock(this, x, y, t, newTile);

				//add the chunk to the ones the server will update
				SpaceGame._server.AddChunkToUpdate(c);

				// The return keeps the host from also running the client path below.
				return;
			}

			if (notifyNetwork)
			{
				// A client forwards the change to the server only when asked, but always runs
				// ClientChangedBlock locally.
				SpaceGame._client.SendTileChange(x, y, newTile);
			}
			TileHandler.ClientChangedBlock(this, x, y, t, newTile);
		}

		/// <summary>
		/// Marks planted seeds in the tile's chunk with _planted = 2. A seed qualifies if its
		/// center is strictly inside the tile's column span and within 16 px of a point 16 px right
		/// of the tile's left edge, on the tile's top pixel row.
		/// </summary>
		public void ReleasePlantedSeedOnTile(int tileX, int tileY)
		{
			Chunk c = GetChunkAtTile(tileX, tileY);
			foreach (InventoryItem item in c.NearbyItems)
			{
				if ((item as Seed) != null)
				{
					Seed s = item as Seed;
					if ((s.CurGlobalCenter.X) > (tileX * TILE_WIDTH) && (s.CurGlobalCenter.X) < (tileX * TILE_WIDTH + TILE_WIDTH))
					{
						if (GeomUtils.isWithin(s.CurGlobalCenter.X, s.CurGlobalCenter.Y, (tileX * TILE_WIDTH) + 16, tileY * TILE_HEIGHT, 16))
						{
							s._planted = 2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same placement test as seeds, but on bush base centers. A matching bush breaks
		/// and is then removed from the map and the save data.
		/// </summary>
		public void ReleaseBushOnTile(int tileX, int tileY)
		{
			Chunk c = GetChunkAtTile(tileX, tileY);
			foreach (Bush b in c.NearbyBushes)
			{
				if ((b.BaseCenter.X) > (tileX * TILE_WIDTH) && (b.BaseCenter.X) < (tileX * TILE_WIDTH + TILE_WIDTH))
				{
					if (GeomUtils.isWithin(b.BaseCenter.X, b.BaseCenter.Y, (tileX * TILE_WIDTH) + 16, tileY * TILE_HEIGHT, 16))
					{
						//remove this object from the world
						b.Break();
						c._map.RemoveBush(b);
					}
				}
			}
		}

		/// <summary>
		/// Applies the same placement test to growing plants and destroys each match.
		/// </summary>
		public void ReleaseTreeOnTile(int tileX, int tileY)
		{
			Chunk c = GetChunkAtTile(tileX, tileY);
			foreach (GrowingPlant b in c.GrowingPlants)
			{
				if ((b._baseCenter.X) > (tileX * TILE_WIDTH) && (b._baseCenter.X) < (tileX * TILE_WIDTH + TILE_WIDTH))
				{
					if (GeomUtils.isWithin(b._baseCenter.X, b._baseCenter.Y, (tileX * TILE_WIDTH) + 16, tileY * TILE_HEIGHT, 16))
					{
						b.Destroy(true);
					}
				}
			}
		}

		/// <summary>
		/// Marks as dirty the static lights in this chunk whose light-map rectangle contains the
		/// tile; the rectangle includes its start and excludes its end.
		/// </summary>
		private void HandleStaticLightSourcesPotentiallyAffectedByChangeAt(int tileX, int tileY)
		{
			Chunk c = GetChunkAtTile(tileX, tileY);
			foreach (StaticLightSource s in c.NearbyStaticLightSources)
			{
				if (tileX >= s._lightMapTileStartX && tileX < s._lightMapTileStartX + s._lightMapTileWidth)
				{
					if (tileY >= s._lightMapTileStartY && tileY < s._lightMapTileStartY + s._lightMapTileHeight)
					{
						
						s._dirty = true;
					}
				}
			}
		}

		/// <summary>
		/// Wraps x but does not check y, and has none of SetTile's side effects.
		/// </summary>
		public void SetTileSafe(int x, int y, Tile newTile)
		{
			x = MathUtils.LoopInt(GetNumCols(), x);
			_foregroundTiles[y, x] = newTile;
		}

		/// <summary>
		/// A raw write, with no wrapping and no side effects.
		/// </summary>
		public void SetTileUnsafe(int x, int y, Tile newTile)
		{
			_foregroundTiles[y, x] = newTile;
		}

		/// <summary>
		/// Unlike SetTileByID, an unknown ID is passed on as null, which clears the cell.
		/// </summary>
		public void SetModifiableBackgroundTileByID(int x, int y, int tileID, bool isFlipped,byte rotByte, bool notifyNetwork)
		{
			//convert tileID into actual tile
			Tile t = TileHandler.GetNewTileByID(tileID);
			if (t != null)
			{
				t._flipped = isFlipped;
				t._rotByte = rotByte;
			}
			SetModifiableBackgroundTile(x, y, t, notifyNetwork);
		}

		/// <summary>
		/// Wraps x before the row check. Unlike SetTile it only updates the grid and the network,
		/// with no covering, lighting or surface updates.
		/// </summary>
		public void SetModifiableBackgroundTile(int x, int y, Tile newTile, bool notifyNetwork)
		{
			x = MathUtils.LoopInt(GetNumCols(), x);
			if (y < 0 || y >= WORLD_GEN_HEIGHT) return;

			if (newTile == null)
			{
				_modifiableBackgroundTiles[y, x] = null;
			}
			else
			{
				if (newTile.TileID == 999)
				{
					_modifiableBackgroundTiles[y, x] = _dummyTile;
				}
				else
				{
					_modifiableBackgroundTiles[y, x] = newTile;
				}
			}

			//get the chunk to send to the client
			Chunk c = GetChunkAtTile(x, y);

			if (SpaceGame._server._serverRunning)
			{
				//decide if we're going to send this out
				if (notifyNetwork)
				{
					if (newTile == null)
					{
						SpaceGame._server.SendRemoteBackgroundBlockChange(x, y, 0, false);
					}
					else
					{
						// The host broadcast carries the ID and flip flag but no rotation.
						SpaceGame._server.SendRemoteBackgroundBlockChange(x, y, newTile.TileID, newTile._flipped);
					}
				}
				//add the chunk to the ones the server will update
				SpaceGame._server.AddChunkToUpdate(c);

				return;
			}

			if (notifyNetwork)
			{
				SpaceGame._client.SendBackgroundTileChange(x, y, newTile);
			}
		}

		/// <summary>
		/// A raw write, with no wrapping and no side effects.
		/// </summary>
		public void SetModifiableBackgroundTileUnsafe(int x, int y, Tile newTile)
		{
			_modifiableBackgroundTiles[y, x] = newTile;
		}

		/// <summary>
		/// A raw write, with no wrapping and no side effects.
		/// </summary>
		public void SetPermanentBackgroundTileUnsafe(int x, int y, Tile newTile)
		{
			_permanentBackgroundTiles[y, x] = newTile;
		}

		/**
         * This function will calculate from the top of the map down what is the highest non-effect pixel
         * and returns that pixel.
         */

		public int CalculateHighestBlock(int tileX)
		{
			int yMax = WORLD_GEN_HEIGHT;
			for (int y = 0; y < yMax; y++)
			{
				if (!IsTileWalkable(tileX, y))
				{
					_highestBlockData[tileX] = y;
					return y;
				}
			}
			return yMax;
		}

		/**
         * This function will calculate from the top of the map down what is the highest non-effect pixel
         * and returns that pixel.
         */

		public int CalculateHighestPermanentBlock(int tileX)
		{
			int yMax = WORLD_GEN_HEIGHT;
			for (int y = 0; y < yMax; y++)
			{
				if (_permanentBackgroundTiles[y, tileX] != null)
				{
					_highestPermanentBlockData[tileX] = y;
					return y;
				}
			}
			return yMax;
		}
	}
}
