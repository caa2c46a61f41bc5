/*
 * Draws one map tile and its decorations from a single compiled tile sheet, using the shared
 * _compiledTileSheet, _tileOrigin, _rotations and the source rectangles in Graphics. DrawTile
 * paints the base sprite (rotated, flipped or stretched), then the ore overlay, then a crack
 * sprite multiplied onto it when the tile is damaged. DrawTileFringe and DrawTileCovering compare
 * a tile with its row and column neighbours to pick fringe or grass sprites, many of which are
 * placed outside the tile's own square. Every method expects the caller's SpriteBatch to be
 * between Begin and End, and DrawTile ends and restarts that batch when it draws damage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Types;
using SpaceGame.Utils;

namespace SpaceGame {
	partial class Map {
		/// <summary>
		/// Stretching tiles hand all drawing to Tile.DrawStretch; every other tile is drawn rotated
		/// by _rotations[_rotByte] about _tileOrigin, mirrored when _flipped is set.
		/// </summary>
		private void DrawTile(ref SpriteBatch spriteBatch, int tileLocX, int tileLocY, float drawX, float drawY, Tile tile, Color color) {
			// The early return means stretching tiles get no ore overlay and no damage sprite.
			if (tile.TileData.Stretches) {
				tile.DrawStretch(ref spriteBatch, ref _compiledTileSheet, this, tileLocX, tileLocY, drawX, drawY);
				return;
			} else {
				if (tile._flipped) {
					// The position is shifted by _tileOrigin because XNA rotates about the origin
					// and also places the origin at the given position, so adding it back keeps
					// the sprite's top-left corner at (drawX, drawY).
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + _tileOrigin.X, drawY + _tileOrigin.Y), tile.SpriteBounds, color, _rotations[tile._rotByte], _tileOrigin, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
				} else {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + _tileOrigin.X, drawY + _tileOrigin.Y), tile.SpriteBounds, color, _rotations[tile._rotByte], _tileOrigin, 1.0f, SpriteEffects.None, 0.0f);
				}
			}

			// The overlay follows the base sprite so it lands on top, and it is not rotated with
			// the tile.
			DrawTileOverlay(ref spriteBatch, drawX, drawY, tile);

			// Health values 3, 2 and 1 select the crack sprites _damageOverlay1, _damageOverlay2
			// and _damageOverlay3 in that order.
			if (tile.Health < 4) {	//need to do some fancy blending here
				BlendState bgBlendState = new BlendState();
				// With Zero and SourceColor combined by Add, the result is destination times
				// source colour, so white parts of the crack sprite leave the tile unchanged and
				// darker parts darken it.
				bgBlendState.ColorSourceBlend = Blend.Zero;
				bgBlendState.ColorDestinationBlend = Blend.SourceColor;
				bgBlendState.ColorBlendFunction = BlendFunction.Add;
				// A blend state can only be set in Begin, so the current batch is flushed first;
				// everything queued before this tile is drawn with the old state at this point.
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Deferred, bgBlendState);

				Rectangle bounds;
				switch (tile.Health) {
					case 3: bounds = _damageOverlay1; break;
					case 2: bounds = _damageOverlay2; break;
					case 1: bounds = _damageOverlay3; break;
					default: return;
				}

				spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + _tileOrigin.X, drawY + _tileOrigin.Y), bounds, Color.White, 0.0f, _tileOrigin, 1.0f, SpriteEffects.None, 0.0f);

				// A plain Begin restores the default sort mode and alpha blending so the caller
				// can keep drawing into the same batch.
				spriteBatch.End();            //return to the default blendstate for future rendering up in this joint
				spriteBatch.Begin();
			}
		}

		/// <summary>
		/// Edge fringes are drawn on each of the four sides where the neighbour is null, or has a
		/// different TileID and a lower FringePriority. Neighbours with equal priority get no
		/// fringe from either side. Left and right fringes reuse the horizontal fringe sprites
		/// rotated by 90 degrees.
		/// </summary>
		private void DrawTileFringe(ref SpriteBatch spriteBatch, ref Tile[,] tiles, int tileLocX, int tileLocY, float drawX, float drawY, Tile tile, Color color) {
			if (tile.HasFringe) {
				// Column indexes go through MathUtils.LoopInt with the column count, while row
				// indexes are range-checked explicitly below, so the top and bottom rows get no
				// fringe beyond the map.
				int tileLocX1 = MathUtils.LoopInt(GetNumCols(), tileLocX);
				int tileLocX2 = MathUtils.LoopInt(GetNumCols(), tileLocX - 1);
				int tileLocX3 = MathUtils.LoopInt(GetNumCols(), tileLocX + 1);

				// For the left and right edges, the sprite variant depends on the tiles above and
				// below; for the top and bottom edges it depends on the tiles to the left and
				// right.
				Tile tile1 = tiles[tileLocY, tileLocX2];
				if (tile1 == null || (tile.TileID != tile1.TileID && tile.FringePriority > tile1.FringePriority)) {  //if the tile next to us to the left is null, OR we don't match it and have a higher priority than it, then draw the edge fringe
					bool isSet = false;
					if (!isSet) {                                                    //check left
						Tile tile2 = (tileLocY == 0 ? null : tiles[tileLocY - 1, tileLocX1]);
						Tile tile3 = (tileLocY == (GetNumRows() - 1) ? null : tiles[tileLocY + 1, tileLocX1]);

						// The variant is chosen in this order. If both neighbours along the edge
						// share this TileID, the centre sprite is used. If only the first (above)
						// shares it, the flipped edge sprite is used. If the second is null or
						// differs, the plain edge sprite is used. In the remaining case, where
						// only the second matches, the single sprite is used.
						if (tile2 != null && tile2.TileID == tile.TileID && tile3 != null && tile3.TileID == tile.TileID) {                //center fringe
							// A 90 degree rotation about the top-left corner turns the sprite
							// clockwise, so its height now extends to the left of drawX and the
							// fringe sits just outside the tile's left edge.
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), tile.TileData.CenterFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						} else if (tile2 != null && tile2.TileID == tile.TileID) {                                                              //edge fringe neIGHBOR TO LEFT
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), tile.TileData.EdgeFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 0.0f);
						} else if (tile3 == null || tile3.TileID != tile.TileID) {															//edge fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), tile.TileData.EdgeFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						} else {																											//single fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), tile.TileData.SingleFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						}
					}
				}

				Tile tile4 = tiles[tileLocY, tileLocX3];
				if (tile4 == null || (tile.TileID != tile4.TileID && tile.FringePriority > tile4.FringePriority)) {  //if the tile next to us to the right is null, OR we don't match it and have a higher priority than it, then draw the edge fringe
					bool isSet = false;
					if (!isSet) {                                                    //check right
						Tile tile5 = (tileLocY == 0 ? null : tiles[tileLocY - 1, tileLocX1]);
						Tile tile6 = (tileLocY == (GetNumRows() - 1) ? null : tiles[tileLocY + 1, tileLocX1]);

						if (tile5 != null && tile5.TileID == tile.TileID && tile6 != null && tile6.TileID == tile.TileID) {                //center fringe
							// Adding the sprite height to the right edge undoes the leftward
							// extent caused by the rotation; for example, with a tile width of 16,
							// drawX 100 and a fringe height 4, the position is 120 and the fringe
							// covers x 116 to 120.
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH + tile.TileData.CenterFringeBounds.Height, drawY), tile.TileData.CenterFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						} else if (tile5 != null && tile5.TileID == tile.TileID) {                                                              //edge fringe neIGHBOR TO LEFT
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH + tile.TileData.EdgeFringeBounds.Height, drawY), tile.TileData.EdgeFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						} else if (tile6 == null || tile6.TileID != tile.TileID) {															//edge fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH + tile.TileData.EdgeFringeBounds.Height, drawY), tile.TileData.EdgeFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
						} else {																											//single fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH + tile.TileData.SingleFringeBounds.Height, drawY), tile.TileData.SingleFringeBounds, color, (float)GeomUtils.DegreeToRadian(90), Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						}
					}
				}

				// Row 0 has no row above it, so no top fringe is drawn there.
				if (tileLocY > 0) {																		//if we are not on the top row of this map
					Tile tile7 = tiles[tileLocY - 1, tileLocX1]; //if the tile above us is null, OR we don't match it and have a higher priority than it, then draw the edge fringe
					if (tile7 == null || (tile.TileID != tile7.TileID && tile.FringePriority > tile7.FringePriority)) {
						
						Tile tile8 = tiles[tileLocY, tileLocX2];
						Tile tile9 = tiles[tileLocY, tileLocX3];
						if (tile8 != null && tile8.TileID == tile.TileID && tile9 != null && tile9.TileID == tile.TileID) {							//center fringe
							// Subtracting the fringe height puts the sprite's bottom edge on the
							// tile's top edge.
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - tile.TileData.CenterFringeBounds.Height), tile.TileData.CenterFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
						} else if (tile8 != null && tile8.TileID == tile.TileID) {																//edge fringe neIGHBOR TO LEFT
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - tile.TileData.EdgeFringeBounds.Height), tile.TileData.EdgeFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						} else if (tile9 == null || tile9.TileID != tile.TileID) {																//edge fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - tile.TileData.EdgeFringeBounds.Height), tile.TileData.EdgeFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
						} else {	//single fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - tile.TileData.SingleFringeBounds.Height), tile.TileData.SingleFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
						}
					}
				}

				// The last row has no row below it, so no bottom fringe is drawn there.
				if (tileLocY < (GetNumRows() - 1)) {																		//if we are not on the bottom row
					Tile tile10 = tiles[tileLocY + 1, tileLocX1];
					if (tile10 == null || (tile.TileID != tile10.TileID && tile.FringePriority > tile10.FringePriority)) {
						Tile tile11 = tiles[tileLocY, tileLocX2];
						Tile tile12 = tiles[tileLocY, tileLocX3];
						if (tile11 != null && tile11.TileID == tile.TileID && tile12 != null && tile12.TileID == tile.TileID) {							//center fringe
							// Bottom fringes start at the tile's bottom edge and are flipped
							// vertically so the same sprites that serve the top edge face
							// downwards.
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY + TILE_HEIGHT), tile.TileData.CenterFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						} else if (tile11 != null && tile11.TileID == tile.TileID) {																//edge fringe neIGHBOR TO LEFT
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY + TILE_HEIGHT), tile.TileData.EdgeFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally, 0.0f);
						} else if (tile12 == null || tile12.TileID != tile.TileID) {																//edge fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY + TILE_HEIGHT), tile.TileData.EdgeFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						} else {	//single fringe
							spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY + TILE_HEIGHT), tile.TileData.SingleFringeBounds, color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
						}
					}
				}
			}
		}


		private void DrawTileCovering(ref SpriteBatch spriteBatch, ref Tile[,] tiles, int tileLocX, int tileLocY, float drawX, float drawY, Tile tile) {
			// realX is normalised only when tileLocX lies outside 0 to GetNumCols() - 1, so
			// callers may pass columns just beyond either side.
			int realX = tileLocX;
			if (tileLocX < 0) realX = MathUtils.LoopInt(GetNumCols(), tileLocX);
			if (tileLocX >= GetNumCols()) realX = MathUtils.LoopInt(GetNumCols(), tileLocX);

			// Only GRASS and DIRT_PLANTED coverings draw anything; any other CoveringType draws
			// nothing.
			if (tile.CoveringType != CoveringType.NULL) {
				if (tile.CoveringType == CoveringType.GRASS) {
					DrawGrasslikeCovering(ref spriteBatch, ref tiles, realX, tileLocY, tile, drawX, drawY, Graphics._grassCenterFringe, Graphics._grassCenterOverlay, Graphics._grassSideFringeTop, Graphics._grassEdgeFringe, Graphics._grassEdgeOverlay);
				} else if (tile.CoveringType == CoveringType.DIRT_PLANTED) {
					DrawSingleCovering(ref spriteBatch, ref tiles, realX, tileLocY, tile, drawX, drawY, Graphics._dirtPlantedSprite);
				}
			}
		}

		private void DrawSingleCovering(ref SpriteBatch spriteBatch, ref Tile[,] tiles, int correctedX, int tileLocY, Tile tile, float drawX, float drawY, Rectangle spriteBounds) {
			// The sprite's bottom edge sits on the tile's top edge, so a planted-dirt covering
			// rises above the tile.
			spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - spriteBounds.Height), spriteBounds, Color.White);
		}

		/// <summary>
		/// The sprites are chosen by which horizontal neighbours on the same row share this tile's
		/// CoveringType. A neighbour that is null or is _dummyTile counts as open space and gets an
		/// extra side fringe hanging past the tile's edge. A solid neighbour with a different
		/// covering only switches to the edge fringe and edge overlay.
		/// </summary>
		private void DrawGrasslikeCovering(ref SpriteBatch spriteBatch, ref Tile[,] tiles, int correctedX, int tileLocY, Tile tile, float drawX, float drawY, Rectangle centerFringe, Rectangle centerOverlay, Rectangle sideFringeTop, Rectangle edgeFringe, Rectangle edgeOverlay) {
			Tile leftTile = null;
			int leftTileX = MathUtils.LoopInt(GetNumCols(), correctedX - 1);
			leftTile = tiles[tileLocY, leftTileX];

			Tile rightTile = null;
			int rightTileX = MathUtils.LoopInt(GetNumCols(), correctedX + 1);
			rightTile = tiles[tileLocY, rightTileX];

			// With a match on both sides the covering continues, so only the centre fringe above
			// the tile and the centre overlay on it are drawn.
			if (leftTile != null && leftTile.CoveringType == tile.CoveringType && rightTile != null && rightTile.CoveringType == tile.CoveringType) {
				spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - centerFringe.Height), centerFringe, Color.White);
				spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), centerOverlay, Color.White);
			} else if (leftTile != null && leftTile.CoveringType == tile.CoveringType) {
				if (rightTile == null || rightTile == _dummyTile) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - sideFringeTop.Height), sideFringeTop, Color.White);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), centerOverlay, Color.White);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH, drawY), Graphics._grassSideFringe, Color.White);
				} else {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - edgeFringe.Height), edgeFringe, Color.White);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), edgeOverlay, Color.White);
				}
			} else if (rightTile != null && rightTile.CoveringType == tile.CoveringType) {
				if (leftTile == null || leftTile == _dummyTile) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX - 1, drawY - sideFringeTop.Height), sideFringeTop, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), centerOverlay, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX - Graphics._grassSideFringe.Width, drawY), Graphics._grassSideFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
				} else {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - edgeFringe.Height), edgeFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), edgeOverlay, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
				}
			} else {
				if ((leftTile == null || leftTile == _dummyTile)) {
					if ((rightTile == null || rightTile == _dummyTile)) {
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH, drawY), Graphics._grassSideFringe, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - centerFringe.Height), centerFringe, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), centerOverlay, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX - Graphics._grassSideFringe.Width, drawY), Graphics._grassSideFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
					} else {
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - edgeFringe.Height), edgeFringe, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), edgeOverlay, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX - Graphics._grassSideFringe.Width, drawY), Graphics._grassSideFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
					}
				} else {
					if (rightTile == null || rightTile == _dummyTile) {
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - edgeFringe.Height), edgeFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), edgeOverlay, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX + TILE_WIDTH, drawY), Graphics._grassSideFringe, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
					} else {
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY - Graphics._grassSingleFringe.Height), Graphics._grassCenterFringe, Color.White);
						spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._grassSingleOverlay, Color.White);
					}
				}
			}
		}

		/// <summary>
		/// The ore overlay is drawn at the tile's top-left with no rotation. Its mirroring comes
		/// only from _flipOverlayX and _flipOverlayY, not from the base tile's _flipped or
		/// _rotByte.
		/// </summary>
		private void DrawTileOverlay(ref SpriteBatch spriteBatch, float drawX, float drawY, Tile tile) {
			if (tile.OverlayType != OverlayType.NULL) {
				// The two flags combine freely, so all four mirror states are reachable; for
				// example, X set and Y clear gives FlipHorizontally alone.
				SpriteEffects flipEffect = SpriteEffects.None;
				if (tile._flipOverlayX && tile._flipOverlayY) {
					flipEffect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
				} else if (tile._flipOverlayX) {
					flipEffect = SpriteEffects.FlipHorizontally;
				} else if (tile._flipOverlayY) {
					flipEffect = SpriteEffects.FlipVertically;
				}

				// Each ore type maps to one source rectangle in Graphics, and an OverlayType not
				// listed here draws nothing.
				if (tile.OverlayType == OverlayType.COPPER_ORE) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._copperOreOverlayBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, flipEffect, 0.0f);
				} else if (tile.OverlayType == OverlayType.IRON_ORE) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._ironOreOverlayBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, flipEffect, 0.0f);
				} else if (tile.OverlayType == OverlayType.TIN_ORE) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._tinOreOverlayBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, flipEffect, 0.0f);
				} else if (tile.OverlayType == OverlayType.SILVER_ORE) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._silverOreOverlayBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, flipEffect, 0.0f);
				} else if (tile.OverlayType == OverlayType.ANTHRACITE_ORE) {
					spriteBatch.Draw(_compiledTileSheet, new Vector2(drawX, drawY), Graphics._anthraciteOreOverlayBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, flipEffect, 0.0f);
				}
			}
		}

		/// <summary>
		/// Effects are drawn in the collection's order into the caller's batch without calling
		/// Begin or End here, and screenGameFieldPosition is passed through unchanged to each
		/// effect's own Draw.
		/// </summary>
		public void DrawEffects(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
			foreach (Effects.GameEffect effect in Effects) {
				effect.Draw(spriteBatch, screenGameFieldPosition);
			}
		}
	}
}
