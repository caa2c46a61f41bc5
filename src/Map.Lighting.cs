/*
 * Computes light levels on a grid that splits each map tile into _lightingSubdivisions cells per
 * axis, writing into dynamic arrays (_lightingData, _colorLightingData), static arrays
 * (_staticLightingData, _colorLightingDataStatic, a static source's own light map) or a chunk's
 * own array. The Wu-line radius methods build a square box around the origin and cast a WuLine ray
 * to each cell on its edges. Along each ray, a per-cell helper subtracts a falloff scaled by the
 * step distance, with a larger falloff where the cell's tile blocks light, and hands the remaining
 * strength to the next cell. The ray-stepping variant instead advances a point in fixed world-unit
 * steps. Most helpers wrap X with MathUtils.LoopInt and end a ray once it leaves the map's rows.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using SpaceGame.Entities;

namespace SpaceGame
{
    //holds functions for calculating lighting levels
    partial class Map
    {
        /// <summary>
        /// Lights a square of lighting cells around loc with linear falloff by straight-line
        /// distance, ignoring walls; range is counted in lighting cells.
        /// </summary>
        public void LightRadiusSimple(Vector2 loc, float range)
        {
            // The world position is converted to a lighting-cell index; floor keeps negative
            // positions in the cell below rather than rounding toward zero.
            int tileX = (int)Math.Floor(loc.X / TILE_WIDTH * _lightingSubdivisions);
            int tileY = (int)Math.Floor(loc.Y / TILE_HEIGHT * _lightingSubdivisions);

            // Rounding up makes the scanned square cover a fractional range, e.g. range 2.3 scans
            // 3 cells each way, a 7 by 7 square.
            int lightRange = (int)Math.Ceiling(range);

            // No wrapping or bounds check happens here; every offset pair goes straight to
            // GetLightLevel and SetLightLevel.
            for (int offsetX = tileX - lightRange; offsetX <= tileX + lightRange; offsetX++)
            {
                for (int offsetY = tileY - lightRange; offsetY <= tileY + lightRange; offsetY++)
                {
                    //from 0 to 255
                    float distanceToTile = GeomUtils.distance(loc.X, loc.Y,
                        offsetX * TILE_WIDTH / _lightingSubdivisions + 16,
                        offsetY * TILE_HEIGHT / _lightingSubdivisions + 16);

                    // The divisor is the radius in world units, so a cell at half the radius gets
                    // 0.5 and one at the radius gets 0.
                    float lightMult = 1 - distanceToTile / (range * TILE_WIDTH / _lightingSubdivisions);
                    if (lightMult > 1)
                        lightMult = 1;

                    // The square's corners lie beyond the circular radius and would go negative,
                    // so they are clamped to dark.
                    if (lightMult < 0)
                        lightMult = 0;
                    
                    // For example, lightMult 0.5 gives floor(127.5) = 127.
                    int strength = (int)Math.Floor(255 * lightMult);

                    byte existingLightLevel = GetLightLevel(offsetX, offsetY);

                    // Only raises a cell, so overlapping lights keep the brightest value instead
                    // of the last one drawn.
                    if (existingLightLevel < strength)
                        SetLightLevel(offsetX, offsetY, (byte)strength);
                }
            }
        }

        /// <summary>
        /// Lights the radius around a point, creating static lighting
        /// </summary>
        public void WuColoredLightRadiusStatic(Vector2 origin, float range, Color color)
        {
            // Fractional lighting-cell coordinates are kept so every Wu line starts from the exact
            // origin and not from a cell corner.
            double originX = origin.X / (TILE_WIDTH / _lightingSubdivisions); //the x coordinate in tile-coordinates,
            double originY = origin.Y / (TILE_HEIGHT / _lightingSubdivisions);

            // Truncated lighting-cell origin, used as the previous cell at the start of each ray
            // so the first step's distance is measured from here.
            int originTileX = (int)(origin.X / (TILE_WIDTH / _lightingSubdivisions)); //keeps track of original tile we are lighting from
            int originTileY = (int)(origin.Y / (TILE_HEIGHT / _lightingSubdivisions));

            // The origin's map tile; the cell helper skips falloff for every lighting cell inside
            // this tile, so the whole source tile stays at full strength.
            int originRenderX = (int)Math.Floor(origin.X / TILE_WIDTH); //keeps track of original tile we are lighting from, for solidity determination
            int originRenderY = (int)Math.Floor(origin.Y / TILE_HEIGHT);

            IntPoint originTile = new IntPoint(originTileX, originTileY);

            // Bounds of the square whose edge cells are the ray targets, range tiles each way
            // converted to lighting cells; the casts truncate toward zero.
            int rangeStartX = (int)(originX - range * _lightingSubdivisions);
            int rangeEndX = (int)(originX + range * _lightingSubdivisions);
            int rangeStartY = (int)(originY - range * _lightingSubdivisions);
            int rangeEndY = (int)(originY + range * _lightingSubdivisions);

            // For example range 8 with two subdivisions gives 255 / 8 = 31.875, then 15.9375 per
            // lighting cell.
            double falloffMultiplier = byte.MaxValue / range;
            double multiplierPerSubdivision = falloffMultiplier / _lightingSubdivisions;

            // Continuing the example, these truncate to 47 and 15. The first is passed in the
            // callee's solidFalloff position, so the larger value is what applies in cells that
            // hold a tile and the smaller one in empty cells.
            int airLightFalloff = (int)(multiplierPerSubdivision * 3); //disperses light in air this much
            int solidLightFalloff = (int)(multiplierPerSubdivision); //disperses light in solids this much
            
            // The center and its four neighbours are seeded at full strength so cells next to the
            // origin are lit even when a ray's first step skips them.
            LightCellColoredStatic(byte.MaxValue, color, new IntPoint(originTileX, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light the center
            LightCellColoredStatic(byte.MaxValue, color, new IntPoint(originTileX + 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light adjacent
            LightCellColoredStatic(byte.MaxValue, color, new IntPoint(originTileX - 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCellColoredStatic(byte.MaxValue, color, new IntPoint(originTileX, originTileY + 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCellColoredStatic(byte.MaxValue, color, new IntPoint(originTileX, originTileY - 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);

            //Left edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Rays to every cell on the row at rangeStartY; the next three loops cover the row
                // at rangeEndY and the columns at rangeStartX and rangeEndX, so the four edges
                // surround the origin.
                var cells = WuLine.FindLine(originX, originY, x, rangeStartY);

                // Each ray restarts from the origin; reusing the previous ray's last cell would
                // charge a huge first step.
                IntPoint lastTile = originTile;

                // Every ray starts at full strength regardless of what earlier rays left behind.
                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    // The returned strength carries to the next cell. With falloff 15 per straight
                    // step through empty cells, 255 runs out on the 17th step, so 16 cells are
                    // lit.
                    lightStrength = LightCellColoredStatic(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    // Once strength reaches zero nothing further along this ray can be lit, so the
                    // rest of the line is skipped.
                    if (lightStrength <= 0)
                        break;

                    // Remembers this cell so the next step's falloff is scaled by the distance
                    // between neighbouring cells, 1 straight or about 1.414 diagonally.
                    lastTile = intersection;                    
                }
            }

            //Right edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Rays to the row at rangeEndY, the opposite side of the box from the previous
                // loop.
                var cells = WuLine.FindLine(originX, originY, x, rangeEndY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    // Same strength hand-off as above, writing into the static colour data.
                    lightStrength = LightCellColoredStatic(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Top edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Rays to the column at rangeStartX.
                var cells = WuLine.FindLine(originX, originY, rangeStartX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCellColoredStatic(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Bottom edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Rays to the column at rangeEndX, closing the fourth side of the box.
                var cells = WuLine.FindLine(originX, originY, rangeEndX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCellColoredStatic(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

        }

        /// <summary>
        /// Lights the radius around a point, creating lighting that expires
        /// </summary>
        public void WuColoredLightRadiusDynamic(Vector2 origin, float range, Color color)
        {
            // Reads the player through a static field on SpaceGame, so a player entity must
            // already exist before any dynamic light is drawn.
            PlayerEntity _playerEntity = SpaceGame._playerEntity;
                
            //ignore stuff too far away
            if (!GeomUtils.isWithin(origin.X, origin.Y, _playerEntity.CurGlobalCenter.X, 
                _playerEntity.CurGlobalCenter.Y, 2000 + range))
                return;

            // From here on the steps match the static colour version; only the per-cell helper
            // differs, with LightCellColored writing into _colorLightingData.
            double originX = origin.X / (TILE_WIDTH / _lightingSubdivisions); //the x coordinate in tile-coordinates,
            double originY = origin.Y / (TILE_HEIGHT / _lightingSubdivisions);

            int originTileX = (int)(origin.X / (TILE_WIDTH / _lightingSubdivisions)); //keeps track of original tile we are lighting from
            int originTileY = (int)(origin.Y / (TILE_HEIGHT / _lightingSubdivisions));

            int originRenderX = (int)Math.Floor(origin.X / TILE_WIDTH); //keeps track of original tile we are lighting from, for solidity determination
            int originRenderY = (int)Math.Floor(origin.Y / TILE_HEIGHT);

            IntPoint originTile = new IntPoint(originTileX, originTileY);

            int rangeStartX = (int)(originX - range * _lightingSubdivisions);
            int rangeEndX = (int)(originX + range * _lightingSubdivisions);
            int rangeStartY = (int)(originY - range * _lightingSubdivisions);
            int rangeEndY = (int)(originY + range * _lightingSubdivisions);

            // Same worked falloff numbers as in the static version: range 8 with two subdivisions
            // gives 47 and 15.
            double falloffMultiplier = byte.MaxValue / range;
            double multiplierPerSubdivision = falloffMultiplier / _lightingSubdivisions;

            int airLightFalloff = (int)(multiplierPerSubdivision * 3); //disperses light in air this much
            int solidLightFalloff = (int)(multiplierPerSubdivision); //disperses light in solids this much
            
            // LightCellColored wraps X and rejects rows outside the map, unlike the static colour
            // helper.
            LightCellColored(byte.MaxValue, color, new IntPoint(originTileX, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light the center
            LightCellColored(byte.MaxValue, color, new IntPoint(originTileX + 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light adjacent
            LightCellColored(byte.MaxValue, color, new IntPoint(originTileX - 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCellColored(byte.MaxValue, color, new IntPoint(originTileX, originTileY + 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCellColored(byte.MaxValue, color, new IntPoint(originTileX, originTileY - 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);

            //Left edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeStartY.
                var cells = WuLine.FindLine(originX, originY, x, rangeStartY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    // Each hit compares against the alpha of the existing colour and adds colour
                    // only where the new level is brighter.
                    lightStrength = LightCellColored(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;                    
                }
            }

            //Right edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeEndY.
                var cells = WuLine.FindLine(originX, originY, x, rangeEndY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCellColored(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Top edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeStartX.
                var cells = WuLine.FindLine(originX, originY, rangeStartX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCellColored(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Bottom edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeEndX.
                var cells = WuLine.FindLine(originX, originY, rangeEndX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCellColored(lightStrength, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

        }

        /// <summary>
        /// Writes into _staticLightingData and also fills the source's own light map, which
        /// NaiveLightRadius allocates here.
        /// </summary>
        private void NaiveLightRadiusStatic(Vector2 origin, float range, StaticLightSource lightSource)
        {
            NaiveLightRadius(origin, range,
                ref _staticLightingData, lightSource);
        }

        /// <summary>
        /// Writes into _lightingData with no source, so no per-source light map is built.
        /// </summary>
        private void NaiveLightRadiusDynamic(Vector2 origin, float range)
        {
            NaiveLightRadius(origin, range,
                ref _lightingData, null);
        }

        /// <summary>
        /// Naive method of lighting a radius by casting rays out from the origin.
        /// </summary>
        private void NaiveLightRadius(Vector2 origin, float range, ref byte[,] lightingData, StaticLightSource staticLightSource) 
        {
            //rays from origin out to edge, 360 degrees

            //which lighting tiles does this correspond to
            double originTileX = origin.X / (TILE_WIDTH / _lightingSubdivisions);
            // Origin in fractional lighting cells; only the box bounds use it, because the rays
            // step in world units from the raw origin.
            double originTileY = origin.Y / (TILE_HEIGHT / _lightingSubdivisions);

            // Box of range tiles each way in lighting cells; its edge cells are the ray targets.
            int rangeStartX = (int)(originTileX - range * _lightingSubdivisions);
            int rangeEndX = (int)(originTileX + range * _lightingSubdivisions);
            int rangeStartY = (int)(originTileY - range * _lightingSubdivisions);
            int rangeEndY = (int)(originTileY + range * _lightingSubdivisions);

            // Width and height are end minus start, while the loops below include the end cells,
            // so targets on rangeEndX and rangeEndY fall outside the source's light map and are
            // skipped by the bounds check in NaiveLightRayToTile.
            int rangeWidth = rangeEndX - rangeStartX;
            int rangeHeight = rangeEndY - rangeStartY;

            // The source records where its light map sits in the grid, in lighting cells and in
            // tiles.
            if (staticLightSource != null)
            {
                staticLightSource._lightMapStartX = rangeStartX;
                // Integer division truncates toward zero, so a negative start of -3 with two
                // subdivisions gives tile -1, not -2.
                staticLightSource._lightMapTileStartX = rangeStartX / _lightingSubdivisions;

                staticLightSource._lightMapStartY = rangeStartY;
                staticLightSource._lightMapTileStartY = rangeStartY / _lightingSubdivisions;

                staticLightSource._lightMapWidth = rangeWidth;
                // Tile size is measured from range alone, not from the lighting-cell width above.
                staticLightSource._lightMapTileWidth = (int)range * 2;

                staticLightSource._lightMapHeight = rangeHeight;
                staticLightSource._lightMapTileHeight = (int)range * 2;

                // A fresh array each call, so earlier values in the source's map are dropped; rows
                // come first, matching the [y, x] indexing elsewhere.
                staticLightSource._lightMap = new byte[rangeHeight, rangeWidth];
            }

            // One step per lighting cell's width in world units: 32 with one subdivision, 16 with
            // two.
            int stepAmount = 32 / _lightingSubdivisions; //stepping this far each step

            // 255 spread over the number of steps needed to cross the range; for example, when
            // range * TILE_WIDTH is 160 and the step is 16, that is 10 steps, giving 25 per step
            // in empty cells and 75 in blocked ones.
            int airFalloff = (int)(255.0f / (range * TILE_WIDTH / stepAmount)); //disperses light in air this much
            int solidFalloff = airFalloff * 3; //disperses light in solids this much

            // The four loops aim one ray at each cell along the box's edges: the rows at
            // rangeStartY and rangeEndY, then the columns at rangeStartX and rangeEndX.
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                NaiveLightRayToTile(origin, x, rangeStartY, airFalloff, solidFalloff, stepAmount, ref lightingData, ref staticLightSource);
            }

            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                NaiveLightRayToTile(origin, x, rangeEndY, airFalloff, solidFalloff, stepAmount, ref lightingData, ref staticLightSource);
            }

            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                NaiveLightRayToTile(origin, rangeStartX, y, airFalloff, solidFalloff, stepAmount, ref lightingData, ref staticLightSource);
            }

            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                NaiveLightRayToTile(origin, rangeEndX, y, airFalloff, solidFalloff, stepAmount, ref lightingData, ref staticLightSource);
            }
        }

        /// <summary>
        /// Walks a ray from origin toward the centre of one lighting cell, one step at a time,
        /// until its light runs out or it leaves the grid's rows; the ray is not capped at the
        /// target cell.
        /// </summary>
        private void NaiveLightRayToTile(Vector2 origin, int tileX, int tileY, int airFalloff, int solidFalloff, int stepAmount, ref byte [,] lightingData, ref StaticLightSource staticLightSource)
        {
            // Each ray starts at full strength; falloff is applied after every step.
            int lightLevel = byte.MaxValue;

            // The point moves before the first write, so the origin's own position is never
            // written by step zero.
            Vector2 curPos = origin;

            // Centre of the target cell on a 32-unit grid; with two subdivisions halving it gives
            // tileX * 16 + 8, the centre of a 16-unit lighting cell.
            Vector2 endPos = new Vector2(tileX * 32 + 16,
                tileY * 32 + 16); //gets the middle of the tile

            if (_lightingSubdivisions == 2)
                endPos /= 2;

            // Only the direction is kept; the step length comes from stepAmount.
            float slope = GeomUtils.getAimAngleRad(origin.X, origin.Y, endPos.X, endPos.Y); //val between 0 and 2PI

            // Converts the angle to a direction vector that each step scales by stepAmount.
            Vector2 vec = GeomUtils.angleRadToVector(slope);

            //the map wraps around horizontally
                        
            int unitWidth = GetNumCols() * _lightingSubdivisions;

            // Light only ever decreases and is clamped at zero, so this loop ends once falloff
            // drains it, or earlier on leaving the rows.
            while (lightLevel > 0)
            {
                //go along the vector for a bit
                curPos = curPos + vec * stepAmount;

                // X is floored so negative positions map to negative cells for LoopInt to wrap; Y
                // is only truncated, since rows outside the grid end the ray anyway.
                int cellX = (int)Math.Floor(curPos.X / 32f);
                int cellY = (int)(curPos.Y / 32f);

                int lightingCellX = cellX;
                int lightingCellY = cellY;

                // With two subdivisions the lighting cell is found on a 16-unit grid, while cellX
                // and cellY stay on the 32-unit tile grid used for the solidity test.
                if (_lightingSubdivisions == 2)
                {
                    lightingCellX = (int)Math.Floor(curPos.X / 16f);
                    lightingCellY = (int)(curPos.Y / 16f);
                }

                // Leaving the top or bottom of the grid ends the ray; horizontal overflow is
                // wrapped instead.
                if (lightingCellY < 0 || lightingCellY >= lightingData.GetLength(0))
                    return;

                //shade by distance
                if (!IsTileAllowLight(cellX, cellY))
                {
                    // Blocked tiles drain light three times faster, so a ray passes a few solid
                    // cells before going dark.
                    lightLevel -= solidFalloff;
                }
                else
                {
                    lightLevel -= airFalloff;
                }

                // Clamping keeps the byte cast below from wrapping a negative value to a bright
                // level.
                if (lightLevel < 0)
                    lightLevel = 0;

                
                // Wraps the column into 0 to unitWidth - 1 so rays crossing the map's side edge
                // continue on the other side.
                int wrappedCellX = MathUtils.LoopInt(unitWidth, lightingCellX);

                // Rows are the first index throughout these arrays.
                byte existing = lightingData[lightingCellY, wrappedCellX];

                // Brighter-wins merge, so overlapping rays and lights don't darken cells already
                // lit.
                if ((byte)lightLevel > existing)
                    lightingData[lightingCellY, wrappedCellX] = (byte)lightLevel;

                //set in the static lightsource lightmap too
                if (staticLightSource != null)
                {
                    //only if it is inside the static light source's lightmap
                    if (wrappedCellX >= staticLightSource._lightMapStartX &&
                        wrappedCellX < staticLightSource._lightMapStartX + staticLightSource._lightMapWidth &&
                        lightingCellY >= staticLightSource._lightMapStartY &&
                        lightingCellY < staticLightSource._lightMapStartY + staticLightSource._lightMapHeight)
                    {
                        // The source's map is overwritten, not merged, so the last ray through a
                        // cell decides its stored value there.
                        staticLightSource._lightMap[lightingCellY - staticLightSource._lightMapStartY, wrappedCellX - staticLightSource._lightMapStartX] = (byte)lightLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Same ray-casting scheme as the colour methods, but the helper merges plain levels into
        /// _staticLightingData.
        /// </summary>
        public void WuLightRadiusStatic(Vector2 origin, float range, Color color)
        {
            // Fractional start point for every Wu line.
            double originX = origin.X / (TILE_WIDTH / _lightingSubdivisions); //the x coordinate in tile-coordinates,
            double originY = origin.Y / (TILE_HEIGHT / _lightingSubdivisions);

            int originTileX = (int)(origin.X / (TILE_WIDTH / _lightingSubdivisions)); //keeps track of original tile we are lighting from
            int originTileY = (int)(origin.Y / (TILE_HEIGHT / _lightingSubdivisions));

            int originRenderX = (int)Math.Floor(origin.X / TILE_WIDTH); //keeps track of original tile we are lighting from, for solidity determination
            int originRenderY = (int)Math.Floor(origin.Y / TILE_HEIGHT);

            IntPoint originTile = new IntPoint(originTileX, originTileY);

            int rangeStartX = (int)(originX - range * _lightingSubdivisions);
            int rangeEndX = (int)(originX + range * _lightingSubdivisions);
            int rangeStartY = (int)(originY - range * _lightingSubdivisions);
            int rangeEndY = (int)(originY + range * _lightingSubdivisions);

            // Range 8 with two subdivisions gives 47 and 15 after the truncation below.
            double falloffMultiplier = byte.MaxValue / range;
            double multiplierPerSubdivision = falloffMultiplier / _lightingSubdivisions;

            int airLightFalloff = (int)(multiplierPerSubdivision * 3);
            int solidLightFalloff = (int)(multiplierPerSubdivision);

            // As elsewhere, the 3x value goes to the helper's solidFalloff position, so it applies
            // where the tile blocks light.
            LightCell(byte.MaxValue, _staticLightingData, _colorLightingDataStatic, color, new IntPoint(originTileX, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light the center
            LightCell(byte.MaxValue, _staticLightingData, _colorLightingDataStatic, color, new IntPoint(originTileX + 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light adjacent
            LightCell(byte.MaxValue, _staticLightingData, _colorLightingDataStatic, color, new IntPoint(originTileX - 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCell(byte.MaxValue, _staticLightingData, _colorLightingDataStatic, color, new IntPoint(originTileX, originTileY + 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            LightCell(byte.MaxValue, _staticLightingData, _colorLightingDataStatic, color, new IntPoint(originTileX, originTileY - 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);

            //Left edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeStartY.
                var cells = WuLine.FindLine(originX, originY, x, rangeStartY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    // A zero return means the ray left the map vertically or ran out of light.
                    lightStrength = LightCell(lightStrength, _staticLightingData, _colorLightingDataStatic, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Right edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeEndY.
                var cells = WuLine.FindLine(originX, originY, x, rangeEndY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCell(lightStrength, _staticLightingData, _colorLightingDataStatic, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Top edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeStartX.
                var cells = WuLine.FindLine(originX, originY, rangeStartX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCell(lightStrength, _staticLightingData, _colorLightingDataStatic, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Bottom edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeEndX.
                var cells = WuLine.FindLine(originX, originY, rangeEndX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = LightCell(lightStrength, _staticLightingData, _colorLightingDataStatic, color, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

        }

        /// <summary>
        /// Lights a chunk's own lighting array from one source; being static, it reaches the map
        /// only through the chunk, so the Map instance is never touched directly.
        /// </summary>
        public static void WuChunkedLightRadiusStatic(Chunk chunk, Vector2 origin, float range, Color color)
        {
            // The chunk's area in lighting cells; for example chunk X 2 with a chunk width of 16
            // tiles and two subdivisions starts at cell 64 and spans 32 cells.
            Rectangle chunkLightRect = new Rectangle(chunk.X * CHUNK_TILE_WIDTH * _lightingSubdivisions, chunk.Y * CHUNK_TILE_HEIGHT * _lightingSubdivisions, CHUNK_TILE_WIDTH * _lightingSubdivisions, CHUNK_TILE_HEIGHT * _lightingSubdivisions);

            // Fractional start point for every Wu line.
            double originX = origin.X / (TILE_WIDTH / _lightingSubdivisions); //the x coordinate in tile-coordinates,
            double originY = origin.Y / (TILE_HEIGHT / _lightingSubdivisions);

            int originTileX = (int)(origin.X / (TILE_WIDTH / _lightingSubdivisions)); //keeps track of original tile we are lighting from
            int originTileY = (int)(origin.Y / (TILE_HEIGHT / _lightingSubdivisions));

            int originRenderX = (int)Math.Floor(origin.X / TILE_WIDTH); //keeps track of original tile we are lighting from, for solidity determination
            int originRenderY = (int)Math.Floor(origin.Y / TILE_HEIGHT);

            IntPoint originTile = new IntPoint(originTileX, originTileY);

            int rangeStartX = (int)(originX - range * _lightingSubdivisions);
            int rangeEndX = (int)(originX + range * _lightingSubdivisions);
            int rangeStartY = (int)(originY - range * _lightingSubdivisions);
            int rangeEndY = (int)(originY + range * _lightingSubdivisions);

            // Same falloff derivation as the unchunked versions.
            double falloffMultiplier = byte.MaxValue / range;
            double multiplierPerSubdivision = falloffMultiplier / _lightingSubdivisions;

            int airLightFalloff = (int)(multiplierPerSubdivision * 3);
            int solidLightFalloff = (int)(multiplierPerSubdivision);

            // The chunk's map reference and its _updatedLighting array stand in for the map and
            // lighting array; rays from a light outside this chunk still trace through it.
            ChunkedLightCell(ref chunk._map, chunkLightRect, byte.MaxValue, ref chunk._updatedLighting, new IntPoint(originTileX, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light the center
            ChunkedLightCell(ref chunk._map, chunkLightRect, byte.MaxValue, ref chunk._updatedLighting, new IntPoint(originTileX + 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY); //light adjacent
            ChunkedLightCell(ref chunk._map, chunkLightRect, byte.MaxValue, ref chunk._updatedLighting, new IntPoint(originTileX - 1, originTileY), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            ChunkedLightCell(ref chunk._map, chunkLightRect, byte.MaxValue, ref chunk._updatedLighting, new IntPoint(originTileX, originTileY + 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);
            ChunkedLightCell(ref chunk._map, chunkLightRect, byte.MaxValue, ref chunk._updatedLighting, new IntPoint(originTileX, originTileY - 1), airLightFalloff, solidLightFalloff, originTile, originRenderX, originRenderY);

            //Left edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeStartY.
                var cells = WuLine.FindLine(originX, originY, x, rangeStartY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    // Cells outside the chunk come back with strength unchanged, so a ray keeps
                    // its strength while crossing other chunks.
                    lightStrength = ChunkedLightCell(ref chunk._map, chunkLightRect, lightStrength, ref chunk._updatedLighting, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Right edge down
            for (int x = rangeStartX; x <= rangeEndX; x++)
            {
                // Targets the row at rangeEndY.
                var cells = WuLine.FindLine(originX, originY, x, rangeEndY);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = ChunkedLightCell(ref chunk._map, chunkLightRect, lightStrength, ref chunk._updatedLighting, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Top edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeStartX.
                var cells = WuLine.FindLine(originX, originY, rangeStartX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = ChunkedLightCell(ref chunk._map, chunkLightRect, lightStrength, ref chunk._updatedLighting, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }

            //Bottom edge down
            for (int y = rangeStartY; y <= rangeEndY; y++)
            {
                // Targets the column at rangeEndX.
                var cells = WuLine.FindLine(originX, originY, rangeEndX, y);

                IntPoint lastTile = originTile;

                int lightStrength = byte.MaxValue;

                foreach (IntPoint intersection in cells)
                {
                    lightStrength = ChunkedLightCell(ref chunk._map, chunkLightRect, lightStrength, ref chunk._updatedLighting, intersection, airLightFalloff, solidLightFalloff, lastTile, originRenderX, originRenderY);

                    if (lightStrength <= 0)
                        break;

                    lastTile = intersection;
                }
            }
        }

        //Does lighting if I'm in a chunked world. currently i'm making it so everything can be passed as parameters,
        //ideally this should be a method of map == this, but since we want multithreading behavior it should be R/O accesses 
        //and static
        private static int ChunkedLightCell(ref Map map, Rectangle chunkLightRect, int lightLevel, ref byte[,] lightingData, IntPoint lightingTileLoc, int solidFalloff, int airFalloff, IntPoint lastTile, int originTileX, int originTileY)
        {
            //this bounds check automatically handles wrapping, since chunkrects are wholly contained within or without the entire map
            if (lightingTileLoc.X < chunkLightRect.X || lightingTileLoc.X >= chunkLightRect.X + chunkLightRect.Width || lightingTileLoc.Y < chunkLightRect.Y || lightingTileLoc.Y >= chunkLightRect.Y + chunkLightRect.Height)
            {
                //no point in lighting the neighboring tiles that aren't on this chunk
                return lightLevel;
            }

            // Lighting cells map to tiles by integer division, which truncates toward zero. Before
            // this, any cell outside the chunk rectangle is returned at its incoming level, with
            // no falloff or write.
            IntPoint renderTile = new IntPoint(lightingTileLoc.X / _lightingSubdivisions, lightingTileLoc.Y / _lightingSubdivisions);

            int renderWrappedCellX = MathUtils.LoopInt(map.GetNumCols(), renderTile.X);

            //wrap around since we are using a smaller rect
            int wrappedCellX = MathUtils.LoopInt(map.GetNumCols() * _lightingSubdivisions, lightingTileLoc.X);

            //outside the map vertically
            if (lightingTileLoc.Y < 0 || lightingTileLoc.Y >= map.GetNumRows() * _lightingSubdivisions)
            {
                // Zero ends the calling ray at the top or bottom of the map.
                return 0;
            }

            // Cells in the source's own tile take no falloff.
            if (renderTile.X != originTileX || renderTile.Y != originTileY)
            {
                // Distance from the previous cell: 1 for a straight step, about 1.414 for a
                // diagonal one.
                double distToLighting = GeomUtils.distance(lastTile.X, lastTile.Y, wrappedCellX, lightingTileLoc.Y);

                if (!map.IsTileAllowLight(renderTile.X, renderTile.Y))
                {
                    // With 47 per step in blocked cells, 255 drops to 208, 161, 114, 67 and 20,
                    // and the sixth blocked cell returns 0.
                    lightLevel -= (int)(solidFalloff * distToLighting);
                }

                else
                {
                    lightLevel -= (int)(airFalloff * distToLighting); //falloff by distance
                }

                // Returning zero instead of a negative level keeps the byte cast from wrapping and
                // lets callers stop on <= 0.
                if (lightLevel <= 0)
                {
                    return 0;
                }
            }

            // Grid coordinates become chunk-local indexes by subtracting the rectangle's origin.
            int updatedY = lightingTileLoc.Y - chunkLightRect.Y;

            int updatedXWrapped = wrappedCellX - chunkLightRect.X;

            byte existingLightLevel = lightingData[updatedY, updatedXWrapped];

            // Brighter-wins merge into the chunk's array.
            if ((byte)lightLevel > existingLightLevel)
            {
                lightingData[updatedY, updatedXWrapped] = (byte)lightLevel;
            }

            // The remaining strength is returned so the caller can feed it to the next cell on the
            // ray.
            return lightLevel;
        }

        /// <summary>
        /// Despite the name, this delegates to the fixed-step ray version writing into
        /// _lightingData.
        /// </summary>
        public void WuLightRadiusDynamic(Vector2 origin, float range)
        {
            NaiveLightRadiusDynamic(origin, range);
        }

        /// <summary>
        /// Per-cell step of the Wu ray: applies falloff for the step from lastTile, then merges the
        /// result into lightingData at the wrapped column. Integer division truncates toward zero,
        /// so lighting cell -1 with two subdivisions gives tile 0.
        /// </summary>
        private int LightCell(int lightLevel, byte[,] lightingData, Color [,] colorLightingData, Color lightColor, IntPoint lightingTileLoc, int solidFalloff, int airFalloff, IntPoint lastTile, int originTileX, int originTileY)
        {
            //Render tile starts as the lighting tile
            IntPoint renderTile = new IntPoint(lightingTileLoc.X / _lightingSubdivisions, lightingTileLoc.Y / _lightingSubdivisions);

            // The wrapped tile column is used for both the origin test and the solidity test.
            int renderWrappedCellX = MathUtils.LoopInt(GetNumCols(), renderTile.X);
            // Wrapped lighting column for the array write; LoopInt takes the width in lighting
            // cells.
            int wrappedCellX = MathUtils.LoopInt(GetNumCols() * _lightingSubdivisions, lightingTileLoc.X);

            //above the map
            if (lightingTileLoc.Y < 0)
            {
                // Zero stops the ray above the map.
                return 0;
            }

            //below the map
            else if (lightingTileLoc.Y >= GetNumRows() * _lightingSubdivisions)
            {
                return 0;
            }

            // Falloff is skipped for every cell in the source's tile, so with two subdivisions its
            // 2 by 2 cells stay at full strength.
            if (renderWrappedCellX != originTileX || renderTile.Y != originTileY)
            {
                // Uses unwrapped coordinates; lastTile also comes from the unwrapped ray.
                double distToLighting = GeomUtils.distance(lastTile.X, lastTile.Y, lightingTileLoc.X, lightingTileLoc.Y);

                // The solidity test decides which of the two falloff rates the step pays.
                if (!IsTileAllowLight(renderWrappedCellX, renderTile.Y))
                {
                    lightLevel -= (int)(solidFalloff * distToLighting);
                }

                else
                {
                    lightLevel -= (int)(airFalloff * distToLighting); //falloff by distance
                }

                if (lightLevel <= 0)
                {
                    return 0;
                }
            }

            // Indexes are [row, column] with the wrapped column.
            byte existingLightLevel = lightingData[lightingTileLoc.Y, wrappedCellX];

            if ((byte)lightLevel > existingLightLevel)
            {
                lightingData[lightingTileLoc.Y, wrappedCellX] = (byte)lightLevel;
            }

            // The value returned is the ray's remaining strength, not the stored one, so a ray
            // keeps going through cells already brighter than it.
            return lightLevel;
        }

        /// <summary>
        /// Colour counterpart of LightCell: blocking is any non-null tile from GetTileUnsafe, and
        /// the merge compares against the stored colour's alpha.
        /// </summary>
        private int LightCellColored(int lightLevel, Color lightColor, IntPoint intPoint, int solidFalloff, int airFalloff, IntPoint lastTile, int originTileX, int originTileY)
        {
            //Render tile starts as the lighting tile
            IntPoint renderTile = new IntPoint(intPoint.X / _lightingSubdivisions, intPoint.Y / _lightingSubdivisions);

            int renderWrappedCellX = MathUtils.LoopInt(GetNumCols(), renderTile.X);
            int wrappedCellX = MathUtils.LoopInt(GetNumCols() * _lightingSubdivisions, intPoint.X);

            //outside the map vertically
            if (intPoint.Y < 0 || intPoint.Y >= GetNumRows() * _lightingSubdivisions)
            {
                return 0;
            }

            if (renderTile.X != originTileX || renderTile.Y != originTileY)
            {
                double distToLighting = GeomUtils.distance(lastTile.X, lastTile.Y, intPoint.X, intPoint.Y);

                // Only a tile's presence counts here, unlike the IsTileAllowLight test elsewhere.
                if (GetTileUnsafe(renderWrappedCellX, renderTile.Y) != null)
                {
                    lightLevel -= (int)(solidFalloff * distToLighting);
                }

                else
                {
                    lightLevel -= (int)(airFalloff * distToLighting); //falloff by distance
                }

                if (lightLevel <= 0)
                {
                    return 0;
                }
            }

            // Reads the wrapped column; rows were already checked against the grid.
            Color existingColoredLightLevel = _colorLightingData[intPoint.Y, wrappedCellX];

            // The alpha channel serves as the stored level, so only a brighter pass adds colour.
            if ((byte)lightLevel > existingColoredLightLevel.A)
            {
                AddColoredLightLevel(wrappedCellX, intPoint.Y, lightColor, (byte)lightLevel);
            }

            return lightLevel;
        }

        /// <summary>
        /// Static colour step: no vertical bound or horizontal wrap is applied, so coordinates pass
        /// to GetTileUnsafe and AddColoredLightLevelStatic as given.
        /// </summary>
        private int LightCellColoredStatic(int lightLevel, Color lightColor, IntPoint intPoint, int solidFalloff, int airFalloff, IntPoint lastTile, int originTileX, int originTileY)
        {
            //Render tile starts as the lighting tile
            IntPoint renderTile = new IntPoint(intPoint.X / _lightingSubdivisions, intPoint.Y / _lightingSubdivisions);

            if (renderTile.X != originTileX || renderTile.Y != originTileY)
            {
                double distToLighting = GeomUtils.distance(lastTile.X, lastTile.Y, intPoint.X, intPoint.Y);

                if (GetTileUnsafe(renderTile.X, renderTile.Y) != null)
                {
                    lightLevel -= (int)(solidFalloff * distToLighting);
                }

                else
                {
                    lightLevel -= (int)(airFalloff * distToLighting); //falloff by distance
                }

                if (lightLevel <= 0)
                {
                    return 0;
                }
            }

            // Called for every cell the ray reaches, without comparing against a stored level.
            AddColoredLightLevelStatic(intPoint.X, intPoint.Y, lightColor, (byte)lightLevel);

            return lightLevel;
        }


    }
}
