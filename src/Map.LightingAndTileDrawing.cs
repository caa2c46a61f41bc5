/*
 * Draws the visible part of the tile map and a darkening or tinting lighting overlay. Every method
 * first rebuilds the same view window: the centre of the render-target rectangle in world pixels,
 * the tile under it, a half-screen span of tiles trimmed for even tile counts, and a sub-tile
 * pixel offset that shifts every draw. The lighting methods walk lighting cells (tile indices
 * times _lightingSubdivisions), open and close their own SpriteBatch, and choose each square's
 * colour from the stored light data, currentLightLevel and the per-column _highestBlockData value.
 * The tile methods call neither Begin nor End, so the batch state is left to the caller. DrawTiles
 * draws base tiles in one pass and fringes and coverings in a second, skipping foreground tiles
 * flagged DrawBehindEntities, which DrawBehindPlayerForegroundItems draws on its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using System;

namespace SpaceGame
{
    partial class Map
    {
		/// <summary>
		/// Draws one translucent square per lighting cell with alpha 255 minus the cell's light
		/// level, so level 255 leaves the scene untouched and level 0 covers it completely. Begin
		/// and End are both called here, so this must run while no other Begin is open on the same
		/// batch. Only subdivision counts 1 and 2 draw anything; any other count produces an empty
		/// Begin/End pair.
		/// </summary>
		public void DrawLighting(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight, int currentLightLevel)
		{
			// The view centre is the render-target origin plus half its size, moved by the camera
			// offset and the current screen shake so the overlay follows the same position the
			// tile passes use.
			var pos = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));
			pos.X += CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
            pos.Y += CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;

            // Math.Floor rather than a cast keeps negative positions on the correct tile: X = -5
            // with 16-wide tiles gives tile -1, where a cast would give 0.
            int tileXofCamera = (int)Math.Floor(pos.X / TILE_WIDTH);
			int tileYofCamera = (int)Math.Floor(pos.Y / TILE_HEIGHT);

			// Half the screen in whole tiles, used as the span on each side of the camera tile;
			// the integer divisions have already truncated before Math.Floor sees the value.
			int totalVerticalTilesScreen = (int)Math.Floor((double)(screenWidth / 2 / TILE_WIDTH));
			int totalHorizontalTilesScreen = (int)Math.Floor((double)(screenHeight / 2 / TILE_HEIGHT));

			int tilesOnScreen = screenWidth / TILE_WIDTH;
			int tilesOnScreenHeight = screenHeight / TILE_HEIGHT;

			// drawFixX starts at 1 here and at 0 in the other methods; an odd tile count across
			// the screen replaces it with half a tile below.
			int drawFixX = 1;
			int drawFixY = 0;

			// Pixels left over after the whole tiles that fit on screen; half of them is
			// subtracted from the drawFix values so the partial tile is split between both edges.
			int remainingScreenSpaceX = screenWidth % TILE_WIDTH;
			int remainingScreenSpaceY = screenHeight % TILE_HEIGHT;

			// An even tile count shortens the span by one; an odd count shifts the grid by half a
			// tile instead. For a 1280-wide screen and 16-wide tiles there are 80 tiles, even, so
			// the span becomes 40 - 1 = 39.
			if (tilesOnScreen % 2 == 0)
				totalVerticalTilesScreen -= 1;
			else
				drawFixX = TILE_WIDTH / 2;

			if (tilesOnScreenHeight % 2 == 0)
				totalHorizontalTilesScreen -= 1;
			else
				drawFixY = TILE_HEIGHT / 2;

			// For a 1290-wide screen and 16-wide tiles the remainder is 10, so drawFixX drops by
			// 5.
			drawFixX -= remainingScreenSpaceX / 2;
			drawFixY -= remainingScreenSpaceY / 2;

            // Tile range around the camera with extra margin; the end margin is +3 for columns and
            // +2 for rows. With a span of 39, columns run from camera - 40 up to, but not
            // including, camera + 42.
            int startX = tileXofCamera - totalVerticalTilesScreen - 1; 
			int startY = tileYofCamera - totalHorizontalTilesScreen - 1;
			int endX = tileXofCamera + totalVerticalTilesScreen + 3;
			int endY = tileYofCamera + totalHorizontalTilesScreen + 2;

            // Converts the tile range to lighting-cell indices: at two subdivisions tile 10
            // becomes cell 20.
            startX *= _lightingSubdivisions; 
			startY *= _lightingSubdivisions;
			endX *= _lightingSubdivisions;
			endY *= _lightingSubdivisions;

            // The loops start oversize cells before the range and stop oversize cells after it.
            int oversizeX = 2; 
			int oversizeY = 2; 

			// Pixel position inside the current tile. C# % keeps the sign of the dividend, so a
			// negative remainder is folded into 0..TILE_WIDTH-1: -5.3 with 16-wide tiles floors to
			// -6, which becomes 10.
			float offsetX = (float)Math.Floor(pos.X % TILE_WIDTH); 
			float offsetY = (float)Math.Floor(pos.Y % TILE_HEIGHT);

			if (offsetX < 0)
				offsetX = TILE_WIDTH - Math.Abs(offsetX);
			if (offsetY < 0)
				offsetY = TILE_HEIGHT - Math.Abs(offsetY);

			// screenRender counts cells from the top-left of the screen; -1 - 2 + 2 puts the first
			// column and row at index -1.
			int screenRenderX = -1 - oversizeX; 
			int screenRenderY = -1 - oversizeY;

            screenRenderX += 2;
            screenRenderY += 2;

            int startScreenRenderX = screenRenderX;

            Color _color = new Color(255, 255, 255);

            // One tile minus one lighting cell: 0 at one subdivision, and half a tile at two (8
            // for 16-wide tiles).
            var _offset = new Vector2(TILE_WIDTH - ((float)TILE_WIDTH / (float)_lightingSubdivisions), TILE_HEIGHT - ((float)TILE_HEIGHT / (float)_lightingSubdivisions));

            // Holds 1 / _lightingSubdivisions; multiplying a cell index by it gives the tile
            // index, so cell 13 at two subdivisions gives 6.5, which floors to tile 6.
            float doubleLightingSubdivisions = 1.0f / _lightingSubdivisions;

            // The loop ends are fixed here with oversize 2; lowering oversizeX and oversizeY later
            // moves only the loop starts.
            int totalEndX = endX + oversizeX;
            int totalEndY = endY + oversizeY;

            // Sub-tile scroll, drawFix values and the cell-size offset are combined into one value
            // that is subtracted from every cell position.
            var offsetPoint = new Vector2(offsetX + drawFixX + _offset.X, offsetY + drawFixY + _offset.Y);

            _color = Color.White;

			// Every draw in both subdivision branches goes into this deferred batch, which is
			// flushed by the End at the bottom of the method.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The combined offset is halved before use, while the per-cell steps below are fixed
            // at 16 and 8 pixels rather than taken from TILE_WIDTH.
            offsetPoint.X = offsetPoint.X / 2.0f;
            offsetPoint.Y = offsetPoint.Y / 2.0f;

            float drawRenderX, drawRenderY;
            int maxVertical;

			Vector2 pos2;
            pos2 = new Vector2();

            // The same 16x16 region of _tileSheet is the darkening square for every draw in the
            // one-subdivision branch.
            var rect6 = new Rectangle(192, 32, 16, 16);

            // One subdivision means one cell per tile; levels come from GetLightLevel and squares
            // are placed 16 pixels apart.
            if (_lightingSubdivisions == 1)
            {
                // Set after totalEndX/totalEndY were computed, so each loop starts one cell before
                // the range while the ends keep their margin of 2. The extra row decrement puts
                // the first row at screen row -2, while the first column stays at -1.
                oversizeX = 1;
                oversizeY = 1;
                screenRenderY--;
                
                for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    for (int x = startX - oversizeX; x < totalEndX; x++ )
                    {
                        // Level 255 would give alpha 0, so that cell is skipped without a draw.
                        byte lightLevel = GetLightLevel(x, y);
                        if (lightLevel >= 255)
                        {
                        }
                        else
                        {
                            // Cell index times 16, minus the shared offset, truncated toward zero
                            // to whole pixels.
                            drawRenderX = (float)(screenRenderX * 16);
                            drawRenderY = (float)(screenRenderY * 16);
                            drawRenderX -= offsetPoint.X;
                            drawRenderY -= offsetPoint.Y;
                            drawRenderX = (int)drawRenderX;
                            drawRenderY = (int)drawRenderY;
                            pos2.X = drawRenderX;
                            pos2.Y = drawRenderY;
                            // maxVertical stays 0 for columns at or below 0 and at or past
                            // WORLD_GEN_WIDTH, so only columns 1..WORLD_GEN_WIDTH-1 read
                            // _highestBlockData.
                            maxVertical = 0;
                            if (x > 0 && x < WORLD_GEN_WIDTH)
                                maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(x) * doubleLightingSubdivisions))];

                            // When the cell's tile row is less than the column's value, alpha uses
                            // the larger of the cell level and currentLightLevel, so the square is
                            // never darker than the current level allows. Cell 100 with current
                            // 180 gives alpha 75; cell 200 gives 55.
                            if (y * doubleLightingSubdivisions < maxVertical)
                            {
                                if (lightLevel > currentLightLevel)
                                {
                                    _color.A = (byte)(255 - lightLevel);
                                    spriteBatch.Draw(_tileSheet, pos2, rect6, _color);
                                }
                                else
                                {
                                    _color.A = (byte)(255 - currentLightLevel);
                                    spriteBatch.Draw(_tileSheet, pos2, rect6, _color);
                                }
                            }
                            else if (y > 0)
                            {
                                _color.A = (byte)(255 - lightLevel);
                                spriteBatch.Draw(_tileSheet, pos2, rect6, _color);
                            }
                            else
                            {
                                _color.A = (byte)(255 - currentLightLevel);
                                spriteBatch.Draw(_tileSheet, pos2, rect6, _color);
                            }
                        }
                        // screenRenderX also advances for skipped cells, keeping each column's
                        // screen position tied to its index.
                        ++screenRenderX;
                    }
                    // Each new row starts back at the first screen column.
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
            else if (_lightingSubdivisions == 2)
            {
                // Size of the lighting grid in cells; at two subdivisions it is twice the world
                // size in each direction.
                int lightingWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
                int lightingHeight = WORLD_GEN_HEIGHT * _lightingSubdivisions;

                for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    // Rows outside the lighting grid draw nothing but still advance screenRenderY,
                    // so the rows after them keep their screen positions.
                    if (y < 0 || y >= lightingHeight)
                    {
                        screenRenderX = startScreenRenderX;
                        ++screenRenderY;
                        continue;
                    }

                    for (int x = startX - oversizeX; x < totalEndX; x++)
                    {
                        // Out-of-range columns are remapped with MathUtils.LoopInt against the
                        // lighting width. The remapped xPos is used only for lookups, while the
                        // screen position still follows x.
                        int xPos = x;
                        if (x < 0)
                            xPos = MathUtils.LoopInt(lightingWidth, x);
                        if (x >= lightingWidth)
                            xPos = MathUtils.LoopInt(lightingWidth, x);

                        // _lightingData is indexed by row first, then column.
                        byte lightLevel = _lightingData[y, xPos];
                        if (lightLevel >= 255)
                        {
                        }
                        else
                        {
                            // Cells are 8 pixels apart. _blackSquare is drawn without a source
                            // rectangle, so it appears at its own texture size.
                            drawRenderX = (float)(screenRenderX * 8);
                            drawRenderY = (float)(screenRenderY * 8);
                            drawRenderX -= offsetPoint.X;
                            drawRenderY -= offsetPoint.Y;
                            drawRenderX = (int)drawRenderX;
                            drawRenderY = (int)drawRenderY;
                            pos2.X = drawRenderX;
                            pos2.Y = drawRenderY;
                            // No range guard here: the column index is xPos times one half,
                            // floored.
                            maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(xPos) * doubleLightingSubdivisions))];

                            if (y * doubleLightingSubdivisions < maxVertical)
                            {
                                if (lightLevel > currentLightLevel)
                                {
                                    _color.A = (byte)(255 - lightLevel);
                                    spriteBatch.Draw(_blackSquare, pos2, _color);
                                }
                                else
                                {
                                    _color.A = (byte)(255 - currentLightLevel);
                                    spriteBatch.Draw(_blackSquare, pos2, _color);
                                }
                            }
                            else if (y > 0)
                            {
                                _color.A = (byte)(255 - lightLevel);
                                spriteBatch.Draw(_blackSquare, pos2, _color);
                            }
                            else
                            {
                                _color.A = (byte)(255 - currentLightLevel);
                                spriteBatch.Draw(_blackSquare, pos2, _color);
                            }
                        }
                        ++screenRenderX;
                    }
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
			// End submits everything queued since Begin.
			spriteBatch.End();
		}

        /// <summary>
        /// Uses the same window set-up as DrawLighting, but the centre leaves out camera offset and
        /// shake, both axes use margins -2 and +3, and screenRender starts at -3. At two
        /// subdivisions it tints _whiteSquare with each cell's stored colour and uses the stored
        /// alpha directly instead of 255 minus a level.
        /// </summary>
        public void DrawColoredLighting(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight, int currentLightLevel)
        {
            // Unlike DrawLighting and the tile methods, this centre includes neither
            // CameraHandler._cameraOffset nor the screen shake.
            var pos = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));

            int tileXofCamera = (int)Math.Floor(pos.X / TILE_WIDTH);
            int tileYofCamera = (int)Math.Floor(pos.Y / TILE_HEIGHT);

            int totalVerticalTilesScreen = (int)Math.Floor((double)(screenWidth / 2 / TILE_WIDTH));
            int totalHorizontalTilesScreen = (int)Math.Floor((double)(screenHeight / 2 / TILE_HEIGHT));

            int tilesOnScreen = screenWidth / TILE_WIDTH;
            int tilesOnScreenHeight = screenHeight / TILE_HEIGHT;

            int drawFixX = 0;
            int drawFixY = 0;

            int remainingScreenSpaceX = screenWidth % TILE_WIDTH;
            int remainingScreenSpaceY = screenHeight % TILE_HEIGHT;

            if (tilesOnScreen % 2 == 0)
                totalVerticalTilesScreen -= 1;
            else
                drawFixX = TILE_WIDTH / 2;

            if (tilesOnScreenHeight % 2 == 0)
                totalHorizontalTilesScreen -= 1;
            else
                drawFixY = TILE_HEIGHT / 2;

            drawFixX -= remainingScreenSpaceX / 2;
            drawFixY -= remainingScreenSpaceY / 2;

            // Same-sized margins on both axes: two tiles before the camera span and three after.
            int startX = tileXofCamera - totalVerticalTilesScreen - 2;
            int startY = tileYofCamera - totalHorizontalTilesScreen - 2;
            int endX = tileXofCamera + totalVerticalTilesScreen + 3;
            int endY = tileYofCamera + totalHorizontalTilesScreen + 3;

            startX *= _lightingSubdivisions;
            startY *= _lightingSubdivisions;
            endX *= _lightingSubdivisions;
            endY *= _lightingSubdivisions;

            int oversizeX = 2;
            int oversizeY = 2;

            float offsetX = (float)Math.Floor(pos.X % TILE_WIDTH);
            float offsetY = (float)Math.Floor(pos.Y % TILE_HEIGHT);

            if (offsetX < 0)
                offsetX = TILE_WIDTH - Math.Abs(offsetX);
            if (offsetY < 0)
                offsetY = TILE_HEIGHT - Math.Abs(offsetY);

            // No +2 adjustment follows here, so the first column and row sit at screen index -3.
            int screenRenderX = -1 - oversizeX;
            int screenRenderY = -1 - oversizeY;

            int startScreenRenderX = screenRenderX;

            Color _color = new Color(255, 255, 255);

            var _offset = new Vector2(TILE_WIDTH - ((float)TILE_WIDTH / (float)_lightingSubdivisions), TILE_HEIGHT - ((float)TILE_HEIGHT / (float)_lightingSubdivisions));

            float doubleLightingSubdivisions = 1.0f / _lightingSubdivisions;

            int totalEndX = endX + oversizeX;
            int totalEndY = endY + oversizeY;

            var offsetPoint = new Vector2(offsetX + drawFixX + _offset.X, offsetY + drawFixY + _offset.Y);

            _color = Color.White;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            offsetPoint.X = offsetPoint.X / 2.0f;
            offsetPoint.Y = offsetPoint.Y / 2.0f;

            float drawRenderX, drawRenderY;
            int maxVertical;

            if (_lightingSubdivisions == 1)
            {
                // The same rules as DrawLighting's one-subdivision branch, except that oversize
                // stays 2 and the starting row is not moved.
                for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    for (int x = startX - oversizeX; x < totalEndX; x++)
                    {
                        byte lightLevel = GetLightLevel(x, y);
                        if (lightLevel >= 255)
                        {
                        }
                        else
                        {
                            drawRenderX = (float)(screenRenderX * 16);
                            drawRenderY = (float)(screenRenderY * 16);
                            drawRenderX -= offsetPoint.X;
                            drawRenderY -= offsetPoint.Y;
                            drawRenderX = (int)drawRenderX;
                            drawRenderY = (int)drawRenderY;
                            maxVertical = 0;
                            if (x > 0 && x < WORLD_GEN_WIDTH)
                                maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(x) * doubleLightingSubdivisions))];

                            if (y * doubleLightingSubdivisions < maxVertical)
                            {
                                if (lightLevel > currentLightLevel)
                                {
                                    _color.A = (byte)(255 - lightLevel);
                                    spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                                }
                                else
                                {
                                    _color.A = (byte)(255 - currentLightLevel);
                                    spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                                }
                            }
                            else if (y > 0)
                            {
                                _color.A = (byte)(255 - lightLevel);
                                spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                            }
                            else
                            {
                                _color.A = (byte)(255 - currentLightLevel);
                                spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                            }
                        }
                        ++screenRenderX;
                    }
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
            else if (_lightingSubdivisions == 2)
            {
                 // Lighting grid width in cells; the height check below computes its bound inline.
                 int lightingWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;

                 for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    // Rows outside the grid are skipped while still advancing the screen row.
                    if (y < 0 || y >= WORLD_GEN_HEIGHT * _lightingSubdivisions)
                    {
                        screenRenderX = startScreenRenderX;
                        ++screenRenderY;
                        continue;
                    }

                    for (int x = startX - oversizeX; x < totalEndX; x++)
                    {
                        // Columns outside the grid are skipped, not remapped, though screenRenderX
                        // still advances so the later columns line up.
                        if (x < 0 || x >= lightingWidth)
                        {
                            screenRenderX++;
                            continue;
                        }

                        // No level-255 skip here: every in-range cell is drawn, carrying its
                        // stored RGB and alpha.
                        Color lightLevel = _colorLightingData[y, x];

                        drawRenderX = (float)(screenRenderX * 8);
                        drawRenderY = (float)(screenRenderY * 8);
                        drawRenderX -= offsetPoint.X;
                        drawRenderY -= offsetPoint.Y;
                        drawRenderX = (int)drawRenderX;
                        drawRenderY = (int)drawRenderY;
                        // x is already limited to 0..lightingWidth-1, and half of it floored gives
                        // the tile column used for the height lookup.
                        maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(x) * doubleLightingSubdivisions))];

                        // _color is reused across cells; RGB is copied from the cell and only A is
                        // chosen by the branches below.
                        _color.R = lightLevel.R;
                        _color.G = lightLevel.G;
                        _color.B = lightLevel.B;

                        // Here alpha is the larger of the stored alpha and currentLightLevel, with
                        // no inversion: stored 40 with current 90 gives 90.
                        if (y * doubleLightingSubdivisions < maxVertical)
                        {
                            if (lightLevel.A > currentLightLevel)
                            {
                                _color.A = lightLevel.A;
                                spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), _color);
                            }
                            else
                            {
                                _color.A = (byte)(currentLightLevel);
                                spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), _color);
                            }
                        }
                        else if (y > 0)
                        {
                            _color.A = lightLevel.A;
                            spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), _color);
                        }
                        else
                        {
                            _color.A = (byte)(currentLightLevel);
                            spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), _color);
                        }
                        ++screenRenderX;
                    }
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Same window set-up and one-subdivision branch as DrawColoredLighting. At two
        /// subdivisions each square's colour comes from Color.Lerp between the cell's RGB, with
        /// alpha 0, and black, instead of from a chosen alpha.
        /// </summary>
        public void DrawColoredLighting2(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight, int currentLightLevel)
        {
            var pos = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));

            int tileXofCamera = (int)Math.Floor(pos.X / TILE_WIDTH);
            int tileYofCamera = (int)Math.Floor(pos.Y / TILE_HEIGHT);

            int totalVerticalTilesScreen = (int)Math.Floor((double)(screenWidth / 2 / TILE_WIDTH));
            int totalHorizontalTilesScreen = (int)Math.Floor((double)(screenHeight / 2 / TILE_HEIGHT));

            int tilesOnScreen = screenWidth / TILE_WIDTH;
            int tilesOnScreenHeight = screenHeight / TILE_HEIGHT;

            int drawFixX = 0;
            int drawFixY = 0;

            int remainingScreenSpaceX = screenWidth % TILE_WIDTH;
            int remainingScreenSpaceY = screenHeight % TILE_HEIGHT;

            if (tilesOnScreen % 2 == 0)
                totalVerticalTilesScreen -= 1;
            else
                drawFixX = TILE_WIDTH / 2;

            if (tilesOnScreenHeight % 2 == 0)
                totalHorizontalTilesScreen -= 1;
            else
                drawFixY = TILE_HEIGHT / 2;

            drawFixX -= remainingScreenSpaceX / 2;
            drawFixY -= remainingScreenSpaceY / 2;

            int startX = tileXofCamera - totalVerticalTilesScreen - 2;
            int startY = tileYofCamera - totalHorizontalTilesScreen - 2;
            int endX = tileXofCamera + totalVerticalTilesScreen + 3;
            int endY = tileYofCamera + totalHorizontalTilesScreen + 3;

            startX *= _lightingSubdivisions;
            startY *= _lightingSubdivisions;
            endX *= _lightingSubdivisions;
            endY *= _lightingSubdivisions;

            int oversizeX = 2;
            int oversizeY = 2;

            float offsetX = (float)Math.Floor(pos.X % TILE_WIDTH);
            float offsetY = (float)Math.Floor(pos.Y % TILE_HEIGHT);

            if (offsetX < 0)
                offsetX = TILE_WIDTH - Math.Abs(offsetX);
            if (offsetY < 0)
                offsetY = TILE_HEIGHT - Math.Abs(offsetY);

            int screenRenderX = -1 - oversizeX;
            int screenRenderY = -1 - oversizeY;

            int startScreenRenderX = screenRenderX;

            Color _color = new Color(255, 255, 255);

            var _offset = new Vector2(TILE_WIDTH - ((float)TILE_WIDTH / (float)_lightingSubdivisions), TILE_HEIGHT - ((float)TILE_HEIGHT / (float)_lightingSubdivisions));

            float doubleLightingSubdivisions = 1.0f / _lightingSubdivisions;

            int totalEndX = endX + oversizeX;
            int totalEndY = endY + oversizeY;

            var offsetPoint = new Vector2(offsetX + drawFixX + _offset.X, offsetY + drawFixY + _offset.Y);

            _color = Color.White;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            offsetPoint.X = offsetPoint.X / 2.0f;
            offsetPoint.Y = offsetPoint.Y / 2.0f;

            float drawRenderX, drawRenderY;
            int maxVertical;

            if (_lightingSubdivisions == 1)
            {
                for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    for (int x = startX - oversizeX; x < totalEndX; x++)
                    {
                        byte lightLevel = GetLightLevel(x, y);
                        if (lightLevel >= 255)
                        {
                        }
                        else
                        {
                            drawRenderX = (float)(screenRenderX * 16);
                            drawRenderY = (float)(screenRenderY * 16);
                            drawRenderX -= offsetPoint.X;
                            drawRenderY -= offsetPoint.Y;
                            drawRenderX = (int)drawRenderX;
                            drawRenderY = (int)drawRenderY;
                            maxVertical = 0;
                            if (x > 0 && x < WORLD_GEN_WIDTH)
                                maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(x) * doubleLightingSubdivisions))];

                            if (y * doubleLightingSubdivisions < maxVertical)
                            {
                                if (lightLevel > currentLightLevel)
                                {
                                    _color.A = (byte)(255 - lightLevel);
                                    spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                                }
                                else
                                {
                                    _color.A = (byte)(255 - currentLightLevel);
                                    spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                                }
                            }
                            else if (y > 0)
                            {
                                _color.A = (byte)(255 - lightLevel);
                                spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                            }
                            else
                            {
                                _color.A = (byte)(255 - currentLightLevel);
                                spriteBatch.Draw(_tileSheet, new Vector2(drawRenderX, drawRenderY), new Rectangle(192, 32, 16, 16), _color);
                            }
                        }
                        ++screenRenderX;
                    }
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
            else if (_lightingSubdivisions == 2)
            {
                // Rows and columns outside the lighting grid are handled as in
                // DrawColoredLighting: rows are skipped, columns are skipped with the screen
                // column still advanced.
                int lightingWidth = WORLD_GEN_WIDTH * _lightingSubdivisions;
                for (int y = startY - oversizeY; y < totalEndY; y++)
                {
                    if (y < 0 || y >= WORLD_GEN_HEIGHT * _lightingSubdivisions)
                    {
                        screenRenderX = startScreenRenderX;
                        ++screenRenderY;
                        continue;
                    }

                    for (int x = startX - oversizeX; x < totalEndX; x++)
                    {
                        if (x < 0 || x >= lightingWidth)
                        {
                            screenRenderX++;
                            continue;
                        }

                        Color lightLevel = _colorLightingData[y, x];

                        drawRenderX = (float)(screenRenderX * 8);
                        drawRenderY = (float)(screenRenderY * 8);
                        drawRenderX -= offsetPoint.X;
                        drawRenderY -= offsetPoint.Y;
                        drawRenderX = (int)drawRenderX;
                        drawRenderY = (int)drawRenderY;
                        maxVertical = _highestBlockData[(int)Math.Floor((double)((float)(x) * doubleLightingSubdivisions))];

                        if (y * doubleLightingSubdivisions < maxVertical)
                        {
                            // clr is black with alpha 255 - currentLightLevel, the same darkness
                            // DrawLighting would use for the current level.
                            Color clr = new Color(0, 0, 0, 255 - currentLightLevel);

                            // Both branches overwrite the cell alpha with clr.A, so the result
                            // depends only on currentLightLevel and the cell's RGB.
                            if (lightLevel.A < clr.A) //if below ground, use ground light as benchmark
                            {
                                lightLevel.A = clr.A;
                                // Example: current 155 gives clr.A = 100, amount ≈ 0.39 and a lerp
                                // factor of ≈ 0.61. RGB is scaled to about 39% of the cell's, and
                                // alpha moves from 0 toward 100, ending near 60.
                                float amount = (float)lightLevel.A / 255.0f;
                                Color clr2 = new Color((int)lightLevel.R, (int)lightLevel.G, (int)lightLevel.B, 0);
                                Color clr3 = Color.Lerp(clr2, clr, 1.0f - amount);
                                spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), clr3);
                            }
                            else
                            {
                                lightLevel.A = clr.A;
                                float amount = (float)lightLevel.A / 255.0f;
                                Color clr2 = new Color((int)lightLevel.R, (int)lightLevel.G, (int)lightLevel.B, 0);
                                Color clr3 = Color.Lerp(clr2, clr, 1.0f - amount);
                                spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), clr3);
                            }
                        }
                        else
                        {
                            // Rows that are not less than the height value blend toward opaque
                            // black by stored alpha / 255, including row 0. Stored alpha 51 gives
                            // 0.2: RGB keeps 80% and alpha ends near 51.
                            float amount = (float)lightLevel.A / 255.0f;
                            Color clr2 = new Color((int)lightLevel.R, (int)lightLevel.G, (int)lightLevel.B, 0);
                            Color clr3 = Color.Lerp(clr2, Color.Black, amount);
                            spriteBatch.Draw(_whiteSquare, new Vector2(drawRenderX, drawRenderY), clr3);
                        }
                        ++screenRenderX;
                    }
                    screenRenderX = startScreenRenderX;
                    ++screenRenderY;
                }
            }
            spriteBatch.End();
        }

		/// <summary>
		/// Foreground tiles are drawn untinted; tiles flagged DrawBehindEntities are left to
		/// DrawBehindPlayerForegroundItems.
		/// </summary>
		public void DrawForegroundTiles(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
            DrawTiles(spriteBatch, ref _foregroundTiles, rtPosX, rtPosY, rtWidth, rtHeight, screenWidth, screenHeight, Color.White);
		}

		/// <summary>
		/// Grey 120 with full alpha tints these tiles darker than the foreground;
		/// DrawPermanentBackgroundTiles uses the same tint.
		/// </summary>
		public void DrawModifiableBackgroundTiles(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			Color drawColor = new Color(120, 120, 120);
			DrawTiles(spriteBatch, ref _modifiableBackgroundTiles, rtPosX, rtPosY, rtWidth, rtHeight, screenWidth, screenHeight, drawColor);
		}

		/// <summary>
		/// Draws only non-null foreground tiles whose DrawBehindEntities is set, using the same
		/// window as DrawTiles, so that pass and DrawForegroundTiles together cover the foreground
		/// array. This has no tint parameter: Color.White is always passed.
		/// </summary>
		public void DrawBehindPlayerForegroundItems(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			var pos = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));
			pos.X += CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
			pos.Y += CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;

			int tileXofCamera = (int)Math.Floor(pos.X / TILE_WIDTH);
			int tileYofCamera = (int)Math.Floor(pos.Y / TILE_HEIGHT);

			int totalVerticalTilesScreen = (int)Math.Floor((double)(screenWidth / 2 / TILE_WIDTH));
			int totalHorizontalTilesScreen = (int)Math.Floor((double)(screenHeight / 2 / TILE_HEIGHT));

			int tilesOnScreen = screenWidth / TILE_WIDTH;
			int tilesOnScreenHeight = screenHeight / TILE_HEIGHT;

			int drawFixX = 0;
			int drawFixY = 0;

			int remainingScreenSpaceX = screenWidth % TILE_WIDTH;
			int remainingScreenSpaceY = screenHeight % TILE_HEIGHT;

			if (tilesOnScreen % 2 == 0)
				totalVerticalTilesScreen -= 1;
			else
				drawFixX = TILE_WIDTH / 2;

			if (tilesOnScreenHeight % 2 == 0)
				totalHorizontalTilesScreen -= 1;
			else
				drawFixY = TILE_HEIGHT / 2;

			drawFixX -= remainingScreenSpaceX / 2;
			drawFixY -= remainingScreenSpaceY / 2;

			int startX = tileXofCamera - totalVerticalTilesScreen - 2; 
			int startY = tileYofCamera - totalHorizontalTilesScreen - 2;
			int endX = tileXofCamera + totalVerticalTilesScreen + 3;
			int endY = tileYofCamera + totalHorizontalTilesScreen + 3;

			float offsetX = (float)Math.Floor(pos.X % TILE_WIDTH); 
			float offsetY = (float)Math.Floor(pos.Y % TILE_HEIGHT);

			if (offsetX < 0)
				offsetX = TILE_WIDTH - Math.Abs(offsetX);
			if (offsetY < 0)
				offsetY = TILE_HEIGHT - Math.Abs(offsetY);

			// Counters in whole tiles, starting one tile left of and above the screen origin.
			int renderX = -1;
			int renderY = -1;

			// The outer variable x walks tile rows (startY..endY) and the inner y walks columns;
			// DrawTile receives y before x, i.e. column then row.
			for (int x = startY; x < endY; x++)
			{
				for (int y = startX; y < endX; y++)
				{
					int yPos = y;

					// Columns outside 0..GetNumCols()-1 are remapped with MathUtils.LoopInt, while
					// rows outside the map are skipped below.
					if (y < 0)
						yPos = MathUtils.LoopInt((int)GetNumCols(), y);

					if (y >= GetNumCols())
						yPos = MathUtils.LoopInt((int)GetNumCols(), y);

					// Every skip still advances renderX so later tiles in the row keep their pixel
					// column.
					if (x < 0 || x >= GetNumRows())
					{
						++renderX;
						continue;
					}

					// Tile arrays are indexed [row, column], using the remapped column.
					Tile tile = _foregroundTiles[x, yPos];
					if(tile == null)
					{
						++renderX;
						continue;
					}

                    if (!tile.DrawBehindEntities)
                    {
                        ++renderX;
                        continue;
                    }

					// Tile pixel position, not halved as in the lighting passes: renderX 3,
					// 16-wide tiles, offsetX 10 and drawFixX 8 give 48 - 10 - 8 = 30.
					float pixelX = (renderX * TILE_WIDTH) - offsetX - drawFixX;
					float pixelY = (renderY * TILE_HEIGHT) - offsetY - drawFixY;

					Tile t = _foregroundTiles[x, yPos];

					// DrawTile gets the unremapped column y together with the tile read from the
					// remapped column.
					DrawTile(ref spriteBatch, y, x, pixelX, pixelY, t, Color.White);
					++renderX;
				}

				// renderX resets and renderY advances after each row.
				renderX = -1;
				++renderY;
			}
		}

		/// <summary>
		/// Permanent background is drawn with the same grey 120 tint as the modifiable background.
		/// </summary>
		public void DrawPermanentBackgroundTiles(SpriteBatch spriteBatch, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight)
		{
			Color drawColor = new Color(120, 120, 120);
			DrawTiles(spriteBatch, ref _permanentBackgroundTiles, rtPosX, rtPosY, rtWidth, rtHeight, screenWidth, screenHeight, drawColor);
		}

		/// <summary>
		/// Draws one tile array over the view window in two passes. The first pass draws base
		/// tiles. The second runs DrawTileFringe and DrawTileCovering for every non-null tile in
		/// the same window, so all of them are submitted after every base tile in view and land on
		/// top of them when the caller's batch draws in submission order.
		/// </summary>
		public void DrawTiles(SpriteBatch spriteBatch, ref Tile[,] tiles, float rtPosX, float rtPosY, int rtWidth, int rtHeight, int screenWidth, int screenHeight, Color color)
		{
			// Same window set-up as DrawBehindPlayerForegroundItems, including camera offset and
			// screen shake, so the base and behind-entity passes line up pixel for pixel.
			var pos = new Vector2(rtPosX + (rtWidth * 0.5f), rtPosY + (rtHeight * 0.5f));
			pos.X += CameraHandler._cameraOffset.X + CameraHandler._screenShakeOffset.X;
			pos.Y += CameraHandler._cameraOffset.Y + CameraHandler._screenShakeOffset.Y;

			int tileXofCamera = (int)Math.Floor(pos.X / TILE_WIDTH);
			int tileYofCamera = (int)Math.Floor(pos.Y / TILE_HEIGHT);

			int totalVerticalTilesScreen = (int)Math.Floor((double)(screenWidth / 2 / TILE_WIDTH));
			int totalHorizontalTilesScreen = (int)Math.Floor((double)(screenHeight / 2 / TILE_HEIGHT));

			int tilesOnScreen = screenWidth / TILE_WIDTH;
			int tilesOnScreenHeight = screenHeight / TILE_HEIGHT;

			int drawFixX = 0;
			int drawFixY = 0;

			int remainingScreenSpaceX = screenWidth % TILE_WIDTH;
			int remainingScreenSpaceY = screenHeight % TILE_HEIGHT;

			if (tilesOnScreen % 2 == 0)
				totalVerticalTilesScreen -= 1;
			else
				drawFixX = TILE_WIDTH / 2;

			if (tilesOnScreenHeight % 2 == 0)
				totalHorizontalTilesScreen -= 1;
			else
				drawFixY = TILE_HEIGHT / 2;

			drawFixX -= remainingScreenSpaceX / 2;
			drawFixY -= remainingScreenSpaceY / 2;

			int startX = tileXofCamera - totalVerticalTilesScreen - 2; 
			int startY = tileYofCamera - totalHorizontalTilesScreen - 2;
			int endX = tileXofCamera + totalVerticalTilesScreen + 3;
			int endY = tileYofCamera + totalHorizontalTilesScreen + 3;

			float offsetX = (float)Math.Floor(pos.X % TILE_WIDTH); 
			float offsetY = (float)Math.Floor(pos.Y % TILE_HEIGHT);

			if (offsetX < 0)
				offsetX = TILE_WIDTH - Math.Abs(offsetX);
			if (offsetY < 0)
				offsetY = TILE_HEIGHT - Math.Abs(offsetY);

			int renderX = -1;
			int renderY = -1;

			for (int x = startY; x < endY; x++)
			{
				for (int y = startX; y < endX; y++)
				{
					int yPos = y;

					if (y < 0)
						yPos = MathUtils.LoopInt((int)GetNumCols(), y);

					if (y >= GetNumCols())
						yPos = MathUtils.LoopInt((int)GetNumCols(), y);

					if (x < 0 || x >= GetNumRows())
					{
						++renderX;
						continue;
					}

					// Null entries are empty cells and are skipped in both passes.
					Tile t2 = tiles[x, yPos];

					if (t2 == null)
					{
						++renderX;
						continue;
					}

					// Tiles with TileID 999 are not drawn as base tiles, but the second pass still
					// draws fringe and covering for them.
					if (tiles[x, yPos].TileID == 999)
					{
						++renderX;
						continue;
					}

					// Flagged tiles are skipped in every array passed in, not only the foreground.
					if (tiles[x, yPos].DrawBehindEntities)
					{
						++renderX;
						continue;
					}

					float pixelX = (renderX * TILE_WIDTH) - offsetX - drawFixX;
					float pixelY = (renderY * TILE_HEIGHT) - offsetY - drawFixY;

					Tile t = tiles[x, yPos];

					DrawTile(ref spriteBatch, y, x, pixelX, pixelY, t, color);
					++renderX;
				}

				renderX = -1;
				++renderY;
			}

			// The counters are reset so the second pass visits exactly the same cells at the same
			// pixel positions as the first.
			renderX = -1;
			renderY = -1;

			for (int x = startY; x < endY; x++)
			{
				for (int y = startX; y < endX; y++)
				{
					int yPos = y;

					if (y < 0)
						yPos = MathUtils.LoopInt(GetNumCols(), y);

					if (y >= GetNumCols())
						yPos = MathUtils.LoopInt((int)GetNumCols(), y);

					if (x < 0 || x >= GetNumRows())
					{
						++renderX;
						continue;
					}

					float pixelX = (renderX * TILE_WIDTH) - offsetX - drawFixX;
					float pixelY = (renderY * TILE_HEIGHT) - offsetY - drawFixY;

					Tile t = tiles[x, yPos];
					// This pass does not check TileID or DrawBehindEntities. DrawTileFringe
					// receives the tint, while DrawTileCovering is called without one.
					if (t != null)
					{
						DrawTileFringe(ref spriteBatch, ref tiles, y, x, pixelX, pixelY, t, color);
						DrawTileCovering(ref spriteBatch, ref tiles, y, x, pixelX, pixelY, t);
					}

					++renderX;
				}

				renderX = -1;
				++renderY;
			}
		}
	}
}
