/*
 * Draws the map's tile layers and the players' visuals into a SpriteBatch. The three tile methods
 * share the same viewport setup. From the render target's position and size they find the tile
 * under its center, pick a window of tiles around it that is padded past the screen edges, and
 * step row and column counters that turn each tile into a screen position. The two background
 * layers are drawn with grey tints. The foreground is drawn in white in one pass, then a second
 * pass adds fringe sprites along tile edges based on the neighbouring tiles. The player methods
 * hand drawing to each player, its AIEntity and its held item, passing the map's stored screen
 * field positions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Utils;
using SpaceGame.Types;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame
{
	partial class Map
	{
		#region Map Drawing

		/// <summary>
		/// Draws the foreground tiles, then walks the same tile window again to draw fringes.
		/// Fringes go in a second pass so that they overlap the solid tiles of neighbouring cells
		/// instead of being covered by them.
		/// </summary>
		public void draw(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			// Pixel position of the render target's center in map space; everything below centres
			// the tile grid on this point.
			Vector2 desiredScreenCenterSpot = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));

			// Math.Floor rather than a cast, so negative coordinates round toward the tile to the
			// left or above instead of toward zero.
			int centerTileX = (int)Math.Floor(desiredScreenCenterSpot.X / TILE_WIDTH);
			int centerTileY = (int)Math.Floor(desiredScreenCenterSpot.Y / TILE_HEIGHT);

			// screenWidth / 2 is integer division before the cast, so Floor only acts on an
			// already whole number. This is the count of tiles from the center to the screen edge.
			int minDrawTileX = (int)Math.Floor((double)(screenWidth / 2) / TILE_WIDTH);
			int minDrawTileY = (int)Math.Floor((double)(screenHeight / 2) / TILE_HEIGHT);
			
			// Whole tiles that fit across the screen. The pixels left over go into leftDrawX and
			// upDrawY and are split evenly on both sides further down.
			int numXTilesToDraw = screenWidth / TILE_WIDTH;
			int numYTilesToDraw = screenHeight / TILE_HEIGHT;

			int drawX = 0;
			int drawY = 0;

			int leftDrawX = (screenWidth % TILE_WIDTH);
			int upDrawY = (screenHeight % TILE_HEIGHT);
			

			// Even and odd tile counts are centred differently. Say TILE_WIDTH is 16 and
			// screenWidth is 800. Then 50 tiles fit (even), so minDrawTileX drops from 25 to 24
			// and drawX stays 0. At 816 pixels, 51 tiles fit (odd), so minDrawTileX stays 25 and
			// drawX becomes 8, which shifts the grid half a tile so the center tile sits in the
			// middle.
			if (numXTilesToDraw % 2 == 0)
			{
				minDrawTileX--;
			}
			else
				drawX = TILE_WIDTH / 2;

			if (numYTilesToDraw % 2 == 0)
			{
				minDrawTileY--;
			}
			else
				drawY = TILE_HEIGHT / 2;

			// Half the leftover pixels shift the grid back so that the partial margin is shared by
			// both edges. With 808 pixels and 16-pixel tiles, leftDrawX is 8 and drawX becomes -4.
			drawX -= leftDrawX / 2;
			drawY -= upDrawY / 2;

            // topX is inclusive and botX is exclusive, with 2 extra tiles before the window and 3
            // after it. With the 800-pixel example this loops from center-26 to center+26, which
            // covers partly visible tiles and the fringes that spill from them.
            int topX = (centerTileX - minDrawTileX) - 2;
			int topY = (centerTileY - minDrawTileY) - 2;

            int botX = ((centerTileX + minDrawTileX) + 3);
			int botY = (centerTileY + minDrawTileY) + 3;

			// Sub-tile offset of the center point, which scrolls the grid smoothly between whole
			// tiles.
			float targetDisplayBoxOffsetX = (float)Math.Floor(desiredScreenCenterSpot.X % TILE_WIDTH);
			float targetDisplayBoxOffsetY = (float)Math.Floor(desiredScreenCenterSpot.Y % TILE_HEIGHT);

			// The C# remainder keeps the sign of the dividend. With 16-pixel tiles and center X of
			// -5, it gives -5, which is wrapped to 11. That matches centerTileX being -1, because
			// -16 + 11 = -5.
			if (targetDisplayBoxOffsetX < 0)
			{
				targetDisplayBoxOffsetX = TILE_WIDTH - Math.Abs(targetDisplayBoxOffsetX);
			}

			if (targetDisplayBoxOffsetY < 0)
			{
				targetDisplayBoxOffsetY = TILE_HEIGHT - Math.Abs(targetDisplayBoxOffsetY);
			}

			// Screen-space column and row counters, separate from the map indices i and j.
			// Starting at -1 puts the first looped tile one tile width before the screen origin.
			int xDrawCount = -1;
			int yDrawCount = -1;

			Color drawColor = new Color(255, 255, 255);

			// Rows are i and columns are j, so tile arrays are indexed [row, column].
			for (int i = topY; i < botY; ++i)
			{
				for (int j = topX; j < botX; ++j)
				{
					int tileToDraw = -1;

					// Cells outside the map draw nothing, but they still advance xDrawCount so
					// that later cells in the row keep their screen column.
					if (j < 0 || j >= GetNumCols() || i < 0 || i >= GetNumRows())
					{
						if (i < 0)
						{
							++xDrawCount;
							continue;
						}
						else if (i >= GetNumRows())
						{
							++xDrawCount;
							continue;
						}
						else if (j < 0 || j >= GetNumCols())
						{
							++xDrawCount;
							continue;
						}
						else
							tileToDraw = GetTileID(j - GetNumCols(), i);
					}

					// GetTileID is only reached for cells inside the map.
					if (tileToDraw == -1)
						tileToDraw = GetTileID(j, i);

					// Negative IDs are skipped. ID 0 is treated as air below, so only IDs of 1 and
					// above are drawn.
					if (tileToDraw >= 0)
					{
						// Screen position is counter times tile size, minus the sub-tile offset
						// and the centering shift. With xDrawCount 0, an offset of 11 and drawX of
						// 8, the tile lands at x = -19.
						float tempDrawX = (xDrawCount * TILE_WIDTH) - targetDisplayBoxOffsetX - drawX;
						float tempDrawY = (yDrawCount * TILE_HEIGHT) - targetDisplayBoxOffsetY - drawY;

						//draw tile if we aren't on air tile id
						if (tileToDraw != 0)
						{
							// The sprite comes from the foreground Tile object at the same cell,
							// not from the ID, so the two are expected to agree.
							Tile foreTile = _foregroundTiles[i, j];

							spriteBatch.Draw(	_compiledTileSheet, 
												new Vector2(tempDrawX, tempDrawY), 
												foreTile.SpriteBounds
											, Color.White);

						}
					}

					++xDrawCount;
				}

				// Reset to -1, not 0, so each row starts at the same screen column as the first
				// one.
				xDrawCount = -1;
				++yDrawCount;
			}

			// Both counters are reset so the fringe pass replays exactly the screen positions used
			// by the tile pass.
			xDrawCount = -1;
			yDrawCount = -1;

			for (int i = topY; i < botY; ++i)
			{
				for (int j = topX; j < botX; ++j)
				{
					//stop if we are outside map dimensions
					if (j < 0 || j >= GetNumCols() || i < 0 || i >= GetNumRows())
						++xDrawCount;
					else
					{
						// Both the null check and the HasFringe flag must pass before any fringe
						// is drawn.
						Tile foreTile = _foregroundTiles[i, j];
						float tempDrawX = 0;
						float tempDrawY = 0;

						//we need to check this tile for fringes
						if (foreTile != null && foreTile.HasFringe)
						{
							// Center, edge and single fringe rectangles come from per-TileID
							// config. One edge sprite serves both ends of a run by being flipped.
							TileData fringeData = Config.GetTileConfigData(foreTile.TileID);
							Rectangle centerFringe = fringeData.CenterFringeBounds;
							Rectangle edgeFringe = fringeData.EdgeFringeBounds;
							Rectangle singleFringe = fringeData.SingleFringeBounds;

							// Same position formula as the tile pass, so each fringe lines up with
							// the tile it belongs to.
							tempDrawX = (xDrawCount * TILE_WIDTH) - targetDisplayBoxOffsetX - drawX;
							tempDrawY = (yDrawCount * TILE_HEIGHT) - targetDisplayBoxOffsetY - drawY;

							Tile topTile;
							Tile leftTile;
							Tile rightTile;
							Tile botTile;

							bool leftSame;
							bool rightSame;
							bool topSame;
							bool botSame;

							//Lets not even draw fringe if covering something
							if (foreTile.CoveringType == CoveringType.NULL)
							{
								//Check all fringe types
								topTile = getNeighborTile(j, i, TileNeighbor.Top);

								//Fringe center
								if (topTile == null || topTile == _dummyTile || topTile.FringePriority > foreTile.FringePriority)
								{
									// A top fringe is drawn only with no covering and when the
									// tile above is missing, the dummy tile, or has a higher
									// FringePriority. Its shape depends on whether the left and
									// right neighbours have the same TileID.
									leftTile = getNeighborTile(j, i, TileNeighbor.Left);
									leftSame = true;

									// Null and _dummyTile both count as "not the same", so a run
									// of tiles ends at the map edge.
									if (leftTile == null || leftTile == _dummyTile || leftTile.TileID != foreTile.TileID)
										leftSame = false;

									rightTile = getNeighborTile(j, i, TileNeighbor.Right);
									rightSame = true;

									if (rightTile == null || rightTile == _dummyTile || rightTile.TileID != foreTile.TileID)
										rightSame = false;

									// Both sides the same gives the center piece. Only the left
									// the same means this is the right end of a run, so the edge
									// is flipped horizontally. Only the right the same means the
									// left end, so the edge is unflipped. Neither gives the single
									// piece.
									if (leftSame)
									{
										if (rightSame)
										{
											//Only center fringe
											spriteBatch.Draw(_compiledTileSheet, new Vector2(tempDrawX, tempDrawY - centerFringe.Height), centerFringe, drawColor);
										}
										else
										{
											// Top fringes are raised by their own height so that
											// they sit above the tile.
											spriteBatch.Draw(_compiledTileSheet, new Vector2(tempDrawX, tempDrawY - edgeFringe.Height), edgeFringe, drawColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
										}
									}
									else if(rightSame)
									{
										spriteBatch.Draw(_compiledTileSheet, new Vector2(tempDrawX, tempDrawY - edgeFringe.Height), edgeFringe, drawColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
									}
									else
									{
										// Single piece for a tile with no matching neighbour on
										// either side.
										spriteBatch.Draw(_compiledTileSheet, new Vector2(tempDrawX, tempDrawY - singleFringe.Height), singleFringe, drawColor);
									}

								}	
							}

							//Check all fringe types for covering types so we can lower the other fringes or handle those independantly on a per-case basis
							bool useSideFringe = true;
							// drawWrapSideFringe controls the right-side fringe block and
							// useSideFringe controls the left-side block. The grass branches clear
							// them when their own side sprites already cover that edge.
							bool drawWrapSideFringe = true;

							//Fringe grass
							if (foreTile.CoveringType == CoveringType.GRASS)
							{
								// Grass matching compares CoveringType, not TileID, so grass on
								// different tile types still joins into one run.
								leftTile = getNeighborTile(j, i, TileNeighbor.Left);
								bool leftMatchesGrass = true;

								if (leftTile == null || leftTile == _dummyTile || leftTile.CoveringType != foreTile.CoveringType)
									leftMatchesGrass = false;

								rightTile = getNeighborTile(j, i, TileNeighbor.Right);
								bool rightMatchesGrass = true;

								if (rightTile == null || rightTile == _dummyTile || rightTile.CoveringType != foreTile.CoveringType)
									rightMatchesGrass = false;
								
								//Check neighbors, draw accordingly
								if (leftMatchesGrass)
								{
									// Inside a grass run: the center grass fringe above the tile
									// plus the grass overlay on the tile itself.
									if(rightMatchesGrass)
									{
										spriteBatch.Draw(_compiledTileSheet, 
														 new Vector2(tempDrawX, tempDrawY - Graphics._grassCenterFringe.Height), 
														 Graphics._grassCenterFringe, 
														 drawColor);

										spriteBatch.Draw(_compiledTileSheet,
														 new Vector2(tempDrawX, tempDrawY), 
														 Graphics._grassCenterOverlay, 
														 drawColor);

									}
									else if (rightTile == null || rightTile == _dummyTile)
									{
										// Right end of a run at a missing or dummy neighbour: a
										// side cap on top, the overlay, and a side fringe hanging
										// just past the right edge at x + TILE_WIDTH.
										spriteBatch.Draw(	_compiledTileSheet, 
														 new Vector2(tempDrawX, tempDrawY - Graphics._grassSideFringeTop.Height), 
														 Graphics._grassSideFringeTop, 
														 drawColor);

										spriteBatch.Draw(_compiledTileSheet,
														 new Vector2(tempDrawX, tempDrawY),
														 Graphics._grassCenterOverlay,
														 drawColor);

										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX + TILE_WIDTH, tempDrawY),
															Graphics._grassSideFringe,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.None,
															0.0f
														);

										// The grass side piece already covers the right edge, so
										// the generic right fringe block is skipped for this tile.
										drawWrapSideFringe = false;
										
									}
									else
									{
										// Right neighbour exists but has a different covering. The
										// generic edge fringe is drawn first, then the grass edge
										// fringe and overlay on top of it.
										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX, tempDrawY - edgeFringe.Height), 
															edgeFringe, 
															drawColor, 
															0.0f, 
															Vector2.Zero, 
															1.0f, 
															SpriteEffects.FlipHorizontally, 
															0.0f
														);
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX, tempDrawY - Graphics._grassEdgeFringe.Height),
															Graphics._grassEdgeFringe,
															drawColor
														);
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX, tempDrawY),
															Graphics._grassEdgeOverlay,
															drawColor
														);
									}
								}
								else if(rightMatchesGrass)
								{
									// Mirror of the right-end case. Flipped sprites are placed
									// left of the tile, with the side fringe moved back by its own
									// width so that it ends at the tile's left edge.
									if (leftTile == null || leftTile == _dummyTile)
									{
										// The 1-pixel shift to the left is part of how this
										// flipped cap lines up.
										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX - 1, tempDrawY - Graphics._grassSideFringeTop.Height), 
															Graphics._grassSideFringeTop, 
															drawColor, 
															0.0f, 
															Vector2.Zero, 
															1.0f, 
															SpriteEffects.FlipHorizontally, 
															0.0f
														);

										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX, tempDrawY),
															Graphics._grassCenterOverlay,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.FlipHorizontally,
															0.0f
														);

										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX - Graphics._grassSideFringe.Width, tempDrawY),
															Graphics._grassSideFringe,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.FlipHorizontally,
															0.0f
														);

										// The left-side block is skipped because the flipped grass
										// side piece now covers that edge.
										useSideFringe = false;
									}
									else
									{
										// Left end of a run whose left neighbour has a different
										// covering: the same three sprites as the right-end edge
										// case, mirrored.
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX, tempDrawY - edgeFringe.Height),
															edgeFringe,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.None,
															0.0f
														);
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX, tempDrawY - Graphics._grassEdgeFringe.Height),
															Graphics._grassEdgeFringe,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.FlipHorizontally,
															0.0f
														);
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX, tempDrawY),
															Graphics._grassEdgeOverlay,
															drawColor,
															0.0f,
															Vector2.Zero,
															1.0f,
															SpriteEffects.FlipHorizontally,
															0.0f
														);
									}
								}
								else
								{
									// Isolated grass tile: a single cap moved 2 pixels left, the
									// overlay, and side fringes on both sides.
									spriteBatch.Draw(	_compiledTileSheet, 
														new Vector2(tempDrawX - 2, tempDrawY - Graphics._grassSideFringeTopSingle.Height), 
														Graphics._grassSideFringeTopSingle, 
														drawColor
													);

									spriteBatch.Draw(	_compiledTileSheet,
														new Vector2(tempDrawX, tempDrawY),
														Graphics._grassCenterOverlay,
														drawColor
													);

									spriteBatch.Draw(	_compiledTileSheet,
														new Vector2(tempDrawX + TILE_WIDTH, tempDrawY),
														Graphics._grassSideFringe,
														drawColor,
														0.0f,
														Vector2.Zero,
														1.0f,
														SpriteEffects.None,
														0.0f
													);

									spriteBatch.Draw(	_compiledTileSheet,
														new Vector2(tempDrawX - Graphics._grassSideFringe.Width, tempDrawY),
														Graphics._grassSideFringe,
														drawColor,
														0.0f,
														Vector2.Zero,
														1.0f,
														SpriteEffects.FlipHorizontally,
														0.0f
													);

									// Both side pieces are drawn here, so both generic side blocks
									// are turned off.
									useSideFringe = false;
									drawWrapSideFringe = false;
								}												
							}

							// The bottom fringe is checked for every fringed tile, covered or not.
							// It uses the same neighbour rules as the top fringe.
							botTile = getNeighborTile(j, i, TileNeighbor.Bottom);

							// Bottom fringes start at y + TILE_HEIGHT and use FlipVertically, so
							// they hang below the tile instead of rising above it.
							if (botTile == null || botTile == _dummyTile || botTile.FringePriority > foreTile.FringePriority)
							{
								leftTile = getNeighborTile(j, i, TileNeighbor.Left);
								leftSame = true;

								if(leftTile == null || leftTile == _dummyTile || leftTile.TileID != foreTile.TileID)
									leftSame = false;

								rightTile = getNeighborTile(j, i, TileNeighbor.Right);
								rightSame = true;

								if(rightTile == null || rightTile == _dummyTile || rightTile.TileID != foreTile.TileID)
									rightSame = false;

								if (leftSame)
								{
									if(rightSame)
									{
										// These draws use Color.White directly, not drawColor;
										// both are white here.
										spriteBatch.Draw(_compiledTileSheet, 
														 new Vector2(tempDrawX, tempDrawY + TILE_HEIGHT), 
														 centerFringe, 
														 Color.White, 
														 0.0f, 
														 Vector2.Zero, 
														 1.0f, 
														 SpriteEffects.FlipVertically, 
														 0.0f
													   );
									}
									else
									{
										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX, tempDrawY + TILE_HEIGHT), 
															edgeFringe, 
															Color.White, 
															0.0f, 
															Vector2.Zero, 
															1.0f, 
															(SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically), 
															0.0f
														);
									}
								}
								else if(rightSame)
								{
									spriteBatch.Draw(_compiledTileSheet, 
													 new Vector2(tempDrawX, tempDrawY + TILE_HEIGHT), 
													 edgeFringe, 
													 Color.White, 
													 0.0f, 
													 Vector2.Zero, 
													 1.0f, 
													 SpriteEffects.FlipVertically, 
													 0.0f
													);
								}
								else
								{
									spriteBatch.Draw(	_compiledTileSheet, 
														new Vector2(tempDrawX, tempDrawY + TILE_HEIGHT), 
														singleFringe, 
														Color.White, 
														0.0f, 
														Vector2.Zero, 
														1.0f, 
														SpriteEffects.FlipVertically, 
														0.0f
													);
								}
							}

							// rightTile is fetched again whatever the grass branch stored, so the
							// priority test below always sees the real right neighbour.
							rightTile = getNeighborTile(j, i, TileNeighbor.Right);

							// Right fringes are built from the top-fringe sprites rotated by 90
							// degrees. Whether the pieces above and below match picks center, edge
							// or single.
							if (drawWrapSideFringe)
							{
								// Right fringe only where the right neighbour is missing, the
								// dummy tile, or of higher FringePriority.
								if (rightTile == null || rightTile == _dummyTile || rightTile.FringePriority > foreTile.FringePriority)
								{
									topTile = getNeighborTile(j, i, TileNeighbor.Top);
									topSame = true;

									if (topTile == null || topTile == _dummyTile || topTile.TileID != foreTile.TileID)
										topSame = false;

									botTile = getNeighborTile(j, i, TileNeighbor.Bottom);
									botSame = true;

									if (botTile == null || botTile == _dummyTile || botTile.TileID != foreTile.TileID)
										botSame = false;

									if (topSame)
									{
										// topSame ensures topTile is not null before CoveringType
										// is read. Only a null right neighbour, not the dummy
										// tile, enters this grass-above case.
										if (rightTile == null && topTile.CoveringType == CoveringType.GRASS)
										{
											if (botSame)
											{
												// A 270 degree turn about the top-left origin makes
												// the sprite grow upward and to the right. Anchoring
												// at the tile's bottom-right corner puts it along
												// the right edge.
												spriteBatch.Draw(	_compiledTileSheet, 
																	new Vector2(tempDrawX + TILE_WIDTH, tempDrawY + TILE_HEIGHT), 
																	edgeFringe, 
																	Color.White, 
																	(float)GeomUtils.DegreeToRadian(270), 
																	Vector2.Zero, 
																	1.0f, 
																	(SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically), 
																	0.0f
																);
											}
											else
											{
												// A 90 degree turn makes the sprite extend to the
												// left by its own height. Adding that height after
												// TILE_WIDTH puts it just right of the tile: with
												// 16-pixel tiles and a 4-pixel-high fringe, it spans
												// x+16 to x+20.
												spriteBatch.Draw(	_compiledTileSheet,
																	new Vector2(tempDrawX + TILE_WIDTH + singleFringe.Height, tempDrawY),
																	singleFringe,
																	Color.White,
																	(float)GeomUtils.DegreeToRadian(90),
																	Vector2.Zero,
																	1.0f,
																	SpriteEffects.FlipHorizontally,
																	0.0f
																);
											}
											
										}
										else if (botSame)
										{
											// Tile in the middle of a vertical run gets the center
											// piece on its right side.
											spriteBatch.Draw(	_compiledTileSheet,
																new Vector2(tempDrawX + TILE_WIDTH + centerFringe.Height, tempDrawY),
																centerFringe,
																Color.White,
																(float)GeomUtils.DegreeToRadian(90),
																Vector2.Zero,
																1.0f,
																SpriteEffects.FlipHorizontally,
																0.0f
															);
										}
										else
										{
											spriteBatch.Draw(	_compiledTileSheet,
																new Vector2(tempDrawX + TILE_WIDTH + edgeFringe.Height, tempDrawY),
																edgeFringe,
																Color.White,
																(float)GeomUtils.DegreeToRadian(90),
																Vector2.Zero,
																1.0f,
																SpriteEffects.FlipHorizontally,
																0.0f
															);
										}
									}
									else if (botSame)
									{
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX + TILE_WIDTH + edgeFringe.Height, tempDrawY),
															edgeFringe,
															Color.White,
															(float)GeomUtils.DegreeToRadian(90),
															Vector2.Zero,
															1.0f,
															SpriteEffects.None,
															0.0f
														);
									}
									else
									{
										spriteBatch.Draw(	_compiledTileSheet,
															new Vector2(tempDrawX + TILE_WIDTH + singleFringe.Height, tempDrawY),
															singleFringe,
															Color.White,
															(float)GeomUtils.DegreeToRadian(90),
															Vector2.Zero,
															1.0f,
															SpriteEffects.FlipHorizontally,
															0.0f
														);
									}
									
								}	
							}
							

							// The left fringe mirrors the right one. It is anchored at the tile's
							// own x, so the 90 degree turn makes it extend left, outside the tile.
							leftTile = getNeighborTile(j, i, TileNeighbor.Left);

							// Cleared by grass branches that already drew a flipped side piece on
							// the left.
							if (useSideFringe)
							{
								// Drawn only where the left neighbour is missing, the dummy tile,
								// or of higher FringePriority.
								if (leftTile == null || leftTile == _dummyTile || leftTile.FringePriority > foreTile.FringePriority)
								{
									topTile = getNeighborTile(j, i, TileNeighbor.Top);
									topSame = true;

									if(topTile == null || topTile == _dummyTile || topTile.TileID != foreTile.TileID)
										topSame = false;

									botTile = getNeighborTile(j, i, TileNeighbor.Bottom);
									botSame = true;

									if (botTile == null || botTile == _dummyTile || botTile.TileID != foreTile.TileID)
										botSame = false;

									if (topSame)
									{
										// As on the right, topSame makes topTile non-null here,
										// and only a null left neighbour enters this case.
										if (leftTile == null && topTile.CoveringType == CoveringType.GRASS)
										{
											if(botSame)
												spriteBatch.Draw(	_compiledTileSheet, 
																	new Vector2(tempDrawX - edgeFringe.Height, tempDrawY + TILE_HEIGHT), 
																	edgeFringe, 
																	Color.White, 
																	(float)GeomUtils.DegreeToRadian(270), 
																	Vector2.Zero, 
																	1.0f, 
																	SpriteEffects.FlipHorizontally, 
																	0.0f
																);
											else
											{
												// Rotated 90 degrees and flipped vertically, so the
												// single piece faces left.
												spriteBatch.Draw(	_compiledTileSheet, 
																	new Vector2(tempDrawX, tempDrawY), 
																	singleFringe, 
																	Color.White, 
																	(float)GeomUtils.DegreeToRadian(90), 
																	Vector2.Zero, 
																	1.0f, 
																	SpriteEffects.FlipVertically, 
																	0.0f
																);
											}
										}
										else if (botSame)
										{
											// Middle of a vertical run: the center piece on the
											// left edge.
											spriteBatch.Draw(_compiledTileSheet, 
															 new Vector2(tempDrawX, tempDrawY), 
															 centerFringe, 
															 Color.White, 
															 (float)GeomUtils.DegreeToRadian(90), 
															 Vector2.Zero, 
															 1.0f, 
															 SpriteEffects.FlipVertically, 
															 0.0f
															);
										}
										else
										{
											spriteBatch.Draw(	_compiledTileSheet, 
																new Vector2(tempDrawX, tempDrawY), 
																edgeFringe, 
																Color.White, 
																(float)GeomUtils.DegreeToRadian(90), 
																Vector2.Zero, 
																1.0f, 
																(SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically), 
																0.0f
															);
										}
									}
									else if (botSame)
									{
										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX, tempDrawY), 
															edgeFringe, 
															Color.White, 
															(float)GeomUtils.DegreeToRadian(90), 
															Vector2.Zero, 
															1.0f, 
															SpriteEffects.FlipVertically, 
															0.0f
														);
									}
									else
									{
										spriteBatch.Draw(	_compiledTileSheet, 
															new Vector2(tempDrawX, tempDrawY), 
															singleFringe, 
															Color.White, 
															(float)GeomUtils.DegreeToRadian(90), 
															Vector2.Zero, 
															1.0f, 
															SpriteEffects.FlipVertically, 
															0.0f
														);
									}
								}
							}

						}

						// Counted only for in-map cells here. Out-of-map cells are counted in the
						// branch above, so each cell advances exactly once.
						++xDrawCount;
					}
				}

				// Column counter goes back to -1 for the next row, matching the tile pass.
				xDrawCount = -1;
				++yDrawCount;
			}

		}

		/// <summary>
		/// Draws the permanent background layer over the same tile window as draw, darkened by a
		/// 120 grey tint.
		/// </summary>
		public void DrawPermanentBackground(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			Vector2 desiredScreenCenterSpot = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));

			int centerTileX = (int)Math.Floor(desiredScreenCenterSpot.X / TILE_WIDTH);
			int centerTileY = (int)Math.Floor(desiredScreenCenterSpot.Y / TILE_HEIGHT);

			int minDrawTileX = (int)Math.Floor((double)(screenWidth / 2) / TILE_WIDTH);
			int minDrawTileY = (int)Math.Floor((double)(screenHeight / 2) / TILE_HEIGHT);

			int numXTilesToDraw = screenWidth / TILE_WIDTH;
			int numYTilesToDraw = screenHeight / TILE_HEIGHT;

			int drawX = 0;
			int drawY = 0;

			int leftDrawX = (screenWidth % TILE_WIDTH);
			int upDrawY = (screenHeight % TILE_HEIGHT);


			if (numXTilesToDraw % 2 == 0)
			{
				minDrawTileX--;
			}
			else
				drawX = TILE_WIDTH / 2;

			if (numYTilesToDraw % 2 == 0)
			{
				minDrawTileY--;
			}
			else
				drawY = TILE_HEIGHT / 2;

			drawX -= leftDrawX / 2;
			drawY -= upDrawY / 2;

			int topX = (centerTileX - minDrawTileX) - 2;
			int topY = (centerTileY - minDrawTileY) - 2;

			int botX = ((centerTileX + minDrawTileX) + 3);
			int botY = (centerTileY + minDrawTileY) + 3;

			float targetDisplayBoxOffsetX = (float)Math.Floor(desiredScreenCenterSpot.X % TILE_WIDTH);
			float targetDisplayBoxOffsetY = (float)Math.Floor(desiredScreenCenterSpot.Y % TILE_HEIGHT);

			if (targetDisplayBoxOffsetX < 0)
			{
				targetDisplayBoxOffsetX = TILE_WIDTH - Math.Abs(targetDisplayBoxOffsetX);
			}

			if (targetDisplayBoxOffsetY < 0)
			{
				targetDisplayBoxOffsetY = TILE_HEIGHT - Math.Abs(targetDisplayBoxOffsetY);
			}

			int xDrawCount = -1;
			int yDrawCount = -1;

			// The tint multiplies the sprite colours, so this layer appears darker than the
			// foreground.
			Color drawColor = new Color(120, 120, 120);


			for (int i = topY; i < botY; ++i)
			{
				for (int j = topX; j < botX; ++j)
				{
					// Out-of-map cells still advance the column counter so in-map cells keep their
					// screen positions.
					if (j < 0 || j >= GetNumCols() || i < 0 || i >= GetNumRows())
						++xDrawCount;
					else
					{
						// Only null is skipped here. Unlike the modifiable layer, there is no
						// TileID check.
						Tile tile = GetPermanentBackgroundTile(j, i);
						
						//Air conditioning
						if (tile != null)
						{
							float tempDrawX = (xDrawCount * TILE_WIDTH) - targetDisplayBoxOffsetX - drawX;
							float tempDrawY = (yDrawCount * TILE_HEIGHT) - targetDisplayBoxOffsetY - drawY;

							spriteBatch.Draw(_compiledTileSheet, new Vector2(tempDrawX, tempDrawY), tile.SpriteBounds, drawColor);
						}
						
						// Advanced whether or not a tile was drawn, so empty cells still take up a
						// column.
						++xDrawCount;
					}
				}

				// Per-row reset, the same as in the foreground passes.
				xDrawCount = -1;
				++yDrawCount;
			}
		}
	
		/// <summary>
		/// Draws the modifiable background layer with the shared viewport setup. Its 140 tint is
		/// slightly lighter than the permanent layer.
		/// </summary>
		public void DrawModifiableBackground(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			Vector2 desiredScreenCenterSpot = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));

			int centerTileX = (int)Math.Floor(desiredScreenCenterSpot.X / TILE_WIDTH);
			int centerTileY = (int)Math.Floor(desiredScreenCenterSpot.Y / TILE_HEIGHT);

			int minDrawTileX = (int)Math.Floor((double)(screenWidth / 2) / TILE_WIDTH);
			int minDrawTileY = (int)Math.Floor((double)(screenHeight / 2) / TILE_HEIGHT);

			int numXTilesToDraw = screenWidth / TILE_WIDTH;
			int numYTilesToDraw = screenHeight / TILE_HEIGHT;

			int drawX = 0;
			int drawY = 0;

			int leftDrawX = (screenWidth % TILE_WIDTH);
			int upDrawY = (screenHeight % TILE_HEIGHT);


			if (numXTilesToDraw % 2 == 0)
			{
				minDrawTileX--;
			}
			else
				drawX = TILE_WIDTH / 2;

			if (numYTilesToDraw % 2 == 0)
			{
				minDrawTileY--;
			}
			else
				drawY = TILE_HEIGHT / 2;

			drawX -= leftDrawX / 2;
			drawY -= upDrawY / 2;

			int topX = (centerTileX - minDrawTileX) - 2;
			int topY = (centerTileY - minDrawTileY) - 2;

			int botX = ((centerTileX + minDrawTileX) + 3);
			int botY = (centerTileY + minDrawTileY) + 3;

			float targetDisplayBoxOffsetX = (float)Math.Floor(desiredScreenCenterSpot.X % TILE_WIDTH);
			float targetDisplayBoxOffsetY = (float)Math.Floor(desiredScreenCenterSpot.Y % TILE_HEIGHT);

			if (targetDisplayBoxOffsetX < 0)
			{
				targetDisplayBoxOffsetX = TILE_WIDTH - Math.Abs(targetDisplayBoxOffsetX);
			}

			if (targetDisplayBoxOffsetY < 0)
			{
				targetDisplayBoxOffsetY = TILE_HEIGHT - Math.Abs(targetDisplayBoxOffsetY);
			}

			int xDrawCount = -1;
			int yDrawCount = -1;


			// A lighter grey than the permanent background, so the two background layers can be
			// told apart.
			Color drawColor = new Color(140, 140, 140);


			for (int i = topY; i < botY; ++i)
			{
				for (int j = topX; j < botX; ++j)
				{
					if (j < 0 || j >= GetNumCols() || i < 0 || i >= GetNumRows())
						++xDrawCount;
					else
					{
						// Read straight from the array as [row, column]; cells with TileID 0 or
						// lower are not drawn.
						Tile tile = _modifiableBackgroundTiles[i, j];

						//Air conditioning
						if (tile != null && tile.TileID > 0)
						{
							float tempDrawX = (xDrawCount * TILE_WIDTH) - targetDisplayBoxOffsetX - drawX;
							float tempDrawY = (yDrawCount * TILE_HEIGHT) - targetDisplayBoxOffsetY - drawY;

							spriteBatch.Draw(	_compiledTileSheet,
												new Vector2(tempDrawX, tempDrawY),
												tile.SpriteBounds,
												drawColor
											);
						}

						++xDrawCount;
					}
				}

				xDrawCount = -1;
				++yDrawCount;
			}
		}

		#endregion

		/// <summary>
		/// Each player is drawn, then its AIEntity. The player gets the float field position while
		/// the AIEntity and held items get _screenGameFieldPosition.
		/// </summary>
		public void DrawPlayers(SpriteBatch spriteBatch, GameTime gameTime)
		{
			foreach (PlayerEntity player in _players)
			{
				player.Draw(spriteBatch, _floatScreenGameFieldPosition);
				player.AIEntity.Draw(spriteBatch, _screenGameFieldPosition);
			}
		}

		/// <summary>
		/// Gives each held item the chance to draw effects below other entities. Players with no
		/// held item are skipped.
		/// </summary>
		public void DrawPlayerWeaponEffectsUnderEntities(SpriteBatch spriteBatch)
		{
			foreach (PlayerEntity player in _players)
			{
				Entities.HeldItems.HeldItem heldItem = player.HeldItem;
				
				if(heldItem != null)
					heldItem.DrawEffectUnderEntities(spriteBatch, _screenGameFieldPosition, player);
			}
		}

		/// <summary>
		/// Same loop as the method above, but calls DrawEffectUnderPlayer, a separate layer the
		/// caller can draw at a different point.
		/// </summary>
		public void DrawPlayerWeaponEffectsUnderPlayer(SpriteBatch spriteBatch)
		{
			foreach (PlayerEntity player in _players)
			{
				Entities.HeldItems.HeldItem heldItem = player.HeldItem;

				if (heldItem != null)
					heldItem.DrawEffectUnderPlayer(spriteBatch, _screenGameFieldPosition, player);
			}
		}
	}
}
