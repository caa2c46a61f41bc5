/*
 * Moves platformer entities through a tile map. applyForces adds gravity and ground friction to
 * velocity. HandleTileCollisions or handleCollisionsWithEntities then applies the pending
 * displacement in entity.Mod one axis at a time, placing the entity flush against whatever stops
 * it. Each check reports the side it hit through the shared static _collidedSide, which callers
 * clear before a check and read right after it to decide whether to call entity.Collided. Slope
 * tiles are let through by the axis checks and then resolved by placing the entity's bottom center
 * on the surface height computed by GetLowestYAtX.
 */
using System;
using System.Collections.Generic;
using SpaceGame;
using SpaceGame.Entities;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame
{
    /// <summary>
    /// All members are static. The only state carried between steps is _collidedSide, which every
    /// entity shares, so one entity's check must finish and be read before another's starts.
    /// </summary>
    class Physics
    {
        /// <summary>
        /// Added to VelY once per applyForces call, so positive Y points down. It is public and
        /// mutable, so changing it affects every entity at once.
        /// </summary>
        public static float NORMAL_GRAVITY = .45f;
        /// <summary>
        /// Holds "left", "right", "top", "bottom" or null. Checks only write it on a hit, which is
        /// why every caller sets it to null before a check and reads it immediately afterwards.
        /// </summary>
        private static String _collidedSide = null;

        /// <summary>
        /// Changes velocity only; position is updated later by the collision handlers from
        /// entity.Mod.
        /// </summary>
        public static void applyForces(DynamicEntity entity)
        {
            ApplyGravity(entity);
            // Friction is skipped for entities flagged to ignore it, unless DisruptTime is still
            // positive, in which case friction applies anyway.
            if (!entity._ignoreFriction || entity.DisruptTime > 0)
            {
                // Ground friction needs the ground flag, which the collision handlers reset and
                // set through SetOnGround.
                if (entity.isOnGround())
                    ApplyFriction(entity);
            } 
        }

        public static void ApplyGravity(DynamicEntity entity)
        {
            entity.VelY += NORMAL_GRAVITY;
        }

        /// <summary>
        /// Uses a fixed base of 0.4 rather than NORMAL_GRAVITY. For example, a modifier of 0.5 adds
        /// 0.2 to VelY.
        /// </summary>
        public static void ApplyGravity(DynamicEntity entity, float modifier)
        {
            entity.VelY += .4f * modifier;
        }

        public static void ApplyFriction(DynamicEntity entity)
        {
            // With _frictionScale 1 the factor is 0.8, so VelX 3 becomes 2.4. A scale of 0 leaves
            // velocity unchanged, and a scale of 5 gives a factor of 0, stopping the entity in one
            // call.
            float newX = 1.0f - 0.2f * entity._frictionScale;
            entity.VelX *= newX;
            // Small leftover speeds are zeroed so the entity comes to rest instead of creeping
            // forever.
            if (Math.Abs(entity.VelX) < 0.05)
                entity.VelX = 0;
        }

        public static void Apply2DFriction(DynamicEntity entity)
        {
            // Same factor as ApplyFriction, but applied to both axes, with each axis snapped to
            // zero on its own.
            float modFactor = 1.0f - 0.2f * entity._frictionScale;
            entity.VelX *= modFactor;
            entity.VelY *= modFactor;

            if (Math.Abs(entity.VelX) < 0.05)
                entity.VelX = 0;

            if (Math.Abs(entity.VelY) < 0.05)
                entity.VelY = 0;
     
        }

        public static void applyAirFriction(DynamicEntity entity)
        {
            // Scales VelX by 0.9 per call, for example 1.0, 0.9, 0.81. The cutoff of 0.01 is finer
            // than the ground cutoff of 0.05.
            entity.VelX *= .9f;
            if (Math.Abs(entity.VelX) < .01)
                entity.VelX = 0;
        }

        /// <summary>
        /// Returns the X the entity should take after trying to move modX: either flush against the
        /// first tile hit by one of the leading edge points, or X + modX when nothing blocks. On a
        /// hit it also zeroes VelX and records the side and tile. The direction comes from the sign
        /// of VelX, not of modX.
        /// </summary>
        public static float checkCollisionHorizontal(DynamicEntity entity, Map map, float modX)
        {
            // The sign is only passed to DetermineIfIsSlope.
            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            Vector2 centerPoint = new Vector2(entity.X + entity.Width / 2,
                entity.Y + entity.Height / 2);
            
            // Cleared first, so _pressedSide stays set only when this call blocks the move.
            entity._pressedSide = null;
            // When VelX is zero, no points are probed and modX is applied unchecked.
            if (entity.VelX != 0)
            {
                if (entity.VelX < 0)
                {
                    IntPoint[] leftPoints = entity.getLeftPoints();

                    foreach (IntPoint point in leftPoints)
                    {
                        // Each edge point is an offset from the entity's top-left corner, shifted
                        // by the proposed move.
                        IntPoint tileLoc = map.GetTileLocAtPoint(point.X + entity.X + modX, point.Y + entity.Y);

                        Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);

                        if (tileAtPoint != null)
                        {
                            // Any non-null tile blocks here, whatever the slope check returns.
                            tileAtPoint.DetermineIfIsSlope(map, entity, xDirection, tileLoc.X, tileLoc.Y);

                            _collidedSide = "left";
                            entity.VelX = 0;
                            entity._pressedSide = "left";
                            entity._lastTileCollided = tileLoc;
                            // Places the entity's left edge on the tile's right edge. For tile
                            // column 3 the result is 4 × TILE_WIDTH.
                            return tileLoc.X * Map.TILE_WIDTH + Map.TILE_WIDTH;
                        }
                    }
                }
                else
                {
                    IntPoint[] rightPoints = entity.getRightPoints();

                    foreach (IntPoint point in rightPoints)
                    {
                        float locX = point.X + entity.X + modX;
                        float locY = point.Y + entity.Y;

                        IntPoint tileLoc = map.GetTileLocAtPoint(locX, locY);

                        Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);
                        if (tileAtPoint != null)
                        {
                            _collidedSide = "right";
                            entity.VelX = 0;
                            entity._pressedSide = "right";
                            entity._lastTileCollided = tileLoc;

                            // Places the entity's right edge on the tile's left edge, at column ×
                            // TILE_WIDTH − Width.
                            return tileLoc.X * Map.TILE_WIDTH - entity.Width;
                        }
                    }
                }
            }
            return entity.X + modX;
        }

        /// <summary>
        /// Same contract as checkCollisionHorizontal, but solidity comes from map.IsTileWalkable,
        /// and every living entity is also tested at each probe point. For each point, the tile
        /// test runs before the entity tests.
        /// </summary>
        public static float checkCollisionHorizontalWithEntities(DynamicEntity entity, Map map, float modX, List<LivingEntity> livingEntities)
        {
            entity._pressedSide = null;
            if (entity.VelX != 0)
            {
                if (entity.VelX < 0)
                {
                    IntPoint[] leftPoints = entity.getLeftPoints();

                    foreach (IntPoint point in leftPoints)
                    {
                        Vector2 checkPoint = new Vector2(point.X + entity.X + modX, point.Y + entity.Y);
                        IntPoint tileLoc = map.GetTileLocAtPoint(checkPoint.X , checkPoint.Y); 

                        if (!map.IsTileWalkable(tileLoc.X, tileLoc.Y))
                        {
                            _collidedSide = "left";
                            entity.VelX = 0;
                            entity._pressedSide = "left";
                            entity._lastTileCollided = tileLoc;
                            return tileLoc.X * Map.TILE_WIDTH + Map.TILE_WIDTH;
                        }

                        // Each candidate gets a cheap rough-bounds test before the exact bone or
                        // pixel test. Entities that are neither rigged nor sprite-animated are
                        // never hit.
                        foreach (LivingEntity e in livingEntities)
                        {
                            if (e is RiggedEntity)
                            {
                                RiggedEntity re = (RiggedEntity)e;
                                if (re.IsWithinRoughBoundingRadius(checkPoint))
                                {
                                    Demina.Bone bInfo = re.GetBoneAtPoint(checkPoint);
                                    if (bInfo != null)
                                    {
                                        _collidedSide = "left";
                                        entity.VelX = 0;
                                        // On an entity hit the entity keeps its current X, so it
                                        // does not move this step. _bouncedEntity is set and
                                        // _pressedSide stays null. handleCollisionsWithEntities
                                        // reads the flag to switch to tile-only checks.
                                        entity._bouncedEntity = true;
                                        return entity.X; 
                                    }
                                }
                                
                            }
                            else if (e is SpriteAnimatedDynamicEntity)
                            {
                                SpriteAnimatedDynamicEntity re = (SpriteAnimatedDynamicEntity)e;
                                if (re.IsPointWithinRoughBoundingBox(checkPoint))
                                {
                                    // The probe point is truncated to integers for the pixel test.
                                    if (re.IsPointColliding((int)checkPoint.X, (int)checkPoint.Y))
                                    {
                                        _collidedSide = "left";
                                        entity.VelX = 0;
                                        entity._bouncedEntity = true;
                                        return entity.X;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    IntPoint[] rightPoints = entity.getRightPoints();

                    foreach (IntPoint point in rightPoints)
                    {
                        Vector2 checkPoint = new Vector2(point.X + entity.X + modX, point.Y + entity.Y);
                        // The same point as checkPoint, passed component by component.
                        IntPoint tileLoc = map.GetTileLocAtPoint(point.X + entity.X + modX, point.Y + entity.Y); 
                        
                        if(!map.IsTileWalkable(tileLoc.X, tileLoc.Y))
                        {
                            _collidedSide = "right";
                            entity.VelX = 0;
                            entity._pressedSide = "right";
                            entity._lastTileCollided = tileLoc;

                            return tileLoc.X * Map.TILE_WIDTH - entity.Width;
                        }

                        foreach (LivingEntity e in livingEntities)
                        {
                            if (e is RiggedEntity)
                            {
                                RiggedEntity re = (RiggedEntity)e;
                                if (re.IsWithinRoughBoundingRadius(checkPoint))
                                {
                                    Demina.Bone bInfo = re.GetBoneAtPoint(checkPoint);
                                    if (bInfo != null)
                                    {
                                        _collidedSide = "right";
                                        entity.VelX = 0;
                                        entity._bouncedEntity = true;

                                        return entity.X;
                                    }
                                }

                            }
                            else if (e is SpriteAnimatedDynamicEntity)
                            {
                                SpriteAnimatedDynamicEntity re = (SpriteAnimatedDynamicEntity)e;
                                if (re.IsPointWithinRoughBoundingBox(checkPoint))
                                {
                                    if (re.IsPointColliding((int)checkPoint.X, (int)checkPoint.Y))
                                    {
                                        _collidedSide = "right";
                                        entity.VelX = 0;
                                        entity._bouncedEntity = true;

                                        return entity.X;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // Reached when VelX is zero or no point is blocked.
            return entity.X + modX;
        }

        /// <summary>
        /// Vertical counterpart of checkCollisionHorizontal: returns the new Y after trying to move
        /// modY. A null tile counts as empty and any other tile blocks. Only a downward hit marks
        /// the entity as on the ground.
        /// </summary>
        public static float checkCollisionVertical(DynamicEntity entity, Map map, float modY)
        {

            if (entity.VelY != 0)
            {
                if (entity.VelY < 0)
                {
                    IntPoint[] topPoints = entity.getTopPoints();

                    foreach (IntPoint point in topPoints)
                    {
                        float locX = point.X + entity.X;
                        float locY = point.Y + entity.Y + modY;

                        IntPoint tileLoc = map.GetTileLocAtPoint(locX, locY);
                        Tile tileAtPoint = map.GetTileUnsafe((int)tileLoc.X, (int)tileLoc.Y);
                        if (tileAtPoint != null)
                        {
                            _collidedSide = "top";
                            entity.VelY = 0;
                            entity._lastTileCollided = tileLoc;

                            // Puts the entity's top on the bottom edge of the tile: (row + 1) ×
                            // TILE_HEIGHT.
                            return tileLoc.Y * Map.TILE_HEIGHT + Map.TILE_HEIGHT;
                        }
                    }
                }
                else
                {
                    IntPoint[] bottomPoints = entity.getBottomPoints();

                    foreach (IntPoint point in bottomPoints)
                    {
                        float locX = point.X + entity.X;
                        float locY = point.Y + entity.Y + modY;


                        IntPoint tileLoc = map.GetTileLocAtPoint(locX, locY);
                        Tile tileAtPoint = map.GetTileUnsafe((int)tileLoc.X, (int)tileLoc.Y);
                        if (tileAtPoint != null)
                        {
                            _collidedSide = "bottom";
                            entity.VelY = 0;
                            // Only sets the flag; clearing it is left to the caller, for example
                            // the first line of handleCollisionsWithEntities.
                            entity.SetOnGround(true);
                            entity._lastTileCollided = tileLoc;

                            // Puts the entity's bottom on the tile's top edge, so tile row 10
                            // gives Y = 10 × TILE_HEIGHT − Height.
                            return tileLoc.Y * Map.TILE_HEIGHT - entity.Height;
                        }
                    }
                }
            }

            // Reached when VelY is zero or no point is blocked; modY is then applied as is.
            return entity.Y + modY;
        }

        /// <summary>
        /// Vertical version of checkCollisionHorizontalWithEntities: tiles are solid when not
        /// walkable, and living entities at each probe point stop the move without changing Y.
        /// </summary>
        public static float checkCollisionVerticalWithEntities(DynamicEntity entity, Map map, float modY, List<LivingEntity> livingEntities)
        {
           
            if (entity.VelY != 0)
            {
                if (entity.VelY < 0)
                {
                    IntPoint[] topPoints = entity.getTopPoints();

                    foreach (IntPoint point in topPoints)
                    {
                        Vector2 checkPoint = new Vector2(point.X + entity.X, point.Y + entity.Y + modY);
                        IntPoint tileLoc = map.GetTileLocAtPoint(point.X + entity.X, point.Y + entity.Y + modY);
                        
                        if (!map.IsTileWalkable(tileLoc.X, tileLoc.Y))
                        {
                            _collidedSide = "top";
                            entity.VelY = 0;
                            entity._lastTileCollided = tileLoc;

                            return tileLoc.Y * Map.TILE_HEIGHT + Map.TILE_HEIGHT;
                        }

                        foreach (LivingEntity e in livingEntities)
                        {
                            if (e is RiggedEntity)
                            {
                                RiggedEntity re = (RiggedEntity)e;
                                if(re.IsWithinRoughBoundingRadius(checkPoint))
                                {
                                    Demina.Bone bInfo = re.GetBoneAtPoint(checkPoint);
                                    if (bInfo != null)
                                    {
                                        _collidedSide = "top";
                                        entity.VelY = 0;
                                        entity._bouncedEntity = true;
                                        return entity.Y;
                                    }
                                }
                                
                            }
                            else if (e is SpriteAnimatedDynamicEntity)
                            {
                                SpriteAnimatedDynamicEntity re = (SpriteAnimatedDynamicEntity)e;
                                if (re.IsPointWithinRoughBoundingBox(checkPoint))
                                {
                                    if(re.IsPointColliding((int)checkPoint.X, (int)checkPoint.Y))
                                    {
                                        _collidedSide = "top";
                                            entity.VelY = 0;
                                            entity._bouncedEntity = true;
                                            return entity.Y;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    IntPoint[] bottomPoints = entity.getBottomPoints();

                    foreach (IntPoint point in bottomPoints)
                    {
                        Vector2 checkPoint = new Vector2(point.X + entity.X, point.Y + entity.Y + modY);
                        IntPoint tileLoc = map.GetTileLocAtPoint(point.X + entity.X, point.Y + entity.Y + modY);

                        if (!map.IsTileWalkable(tileLoc.X, tileLoc.Y))
                        {
                            _collidedSide = "bottom";
                            entity.VelY = 0;
                            entity.SetOnGround(true);
                            entity._lastTileCollided = tileLoc;

                            return tileLoc.Y * Map.TILE_HEIGHT - entity.Height;
                        }

                        foreach (LivingEntity e in livingEntities)
                        {
                            if (e is RiggedEntity)
                            {
                                RiggedEntity re = (RiggedEntity)e;
                                if (re.IsWithinRoughBoundingRadius(checkPoint))
                                {
                                    Demina.Bone bInfo = re.GetBoneAtPoint(checkPoint);
                                    if (bInfo != null)
                                    {
                                        _collidedSide = "bottom";
                                        entity.VelY = 0;
                                        entity._bouncedEntity = true;
                                        // Landing on an entity zeroes VelY but does not call
                                        // SetOnGround, so the ground flag stays false after an
                                        // entity landing.
                                        return entity.Y;
                                    }
                                }

                            }
                            else if (e is SpriteAnimatedDynamicEntity)
                            {
                                SpriteAnimatedDynamicEntity re = (SpriteAnimatedDynamicEntity)e;
                                if (re.IsPointWithinRoughBoundingBox(checkPoint))
                                {
                                    if (re.IsPointColliding((int)checkPoint.X, (int)checkPoint.Y))
                                    {
                                        _collidedSide = "bottom";
                                        entity.VelY = 0;
                                        entity._bouncedEntity = true;
                                        return entity.Y;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return entity.Y + modY;
        }

        /// <summary>
        /// Returns the Y of the surface line inside the tile at horizontal offset offsetX from the
        /// tile's left edge, one pixel above the surface. The line drops one unit of Y per unit of
        /// X offset.
        /// </summary>
        private static float GetLowestYAtX(DynamicEntity entity, Tile tile, IntPoint slopeSensorBottomCenterEndTileLoc, int direction, float offsetX)
        {
            float result = 0f;

            if (tile.IsSlope)
            {
                if (!tile._flipped)
                {
                    // A non-flipped slope rises to the right. At row 5 and offset 10 the result is
                    // 5H + (H − 10) − 1 = 6H − 11.
                    result = slopeSensorBottomCenterEndTileLoc.Y * Map.TILE_HEIGHT + (Map.TILE_HEIGHT - offsetX) - 1f;
                }
                else
                {
                    // A flipped slope rises to the left. At row 5 and offset 10 the result is 5H +
                    // 9.
                    result = slopeSensorBottomCenterEndTileLoc.Y * Map.TILE_HEIGHT + offsetX - 1f;
                }
            }
            else
            {
                // For a tile that DetermineIfIsSlope accepted but whose IsSlope is false, the
                // movement direction picks which of the two slope shapes to use.
                if (direction == 1)
                {
                    result = slopeSensorBottomCenterEndTileLoc.Y * Map.TILE_HEIGHT + (Map.TILE_HEIGHT - offsetX) - 1f;
                }
                else if (direction == -1)
                {
                    result = slopeSensorBottomCenterEndTileLoc.Y * Map.TILE_HEIGHT + offsetX - 1f;
                }
                else // no direction appreciable
                {
                    // With no horizontal direction, the result is the entity's current bottom
                    // minus VelY, so the snap condition compares against that value instead of a
                    // surface.
                    result = entity.Y + entity.Height - entity.VelY;
                }
            }

            return result;
        }

        /// <summary>
        /// Applies entity.Mod to the position and resolves tile collisions, taking one of two paths
        /// depending on whether the bottom-center sensor starts on a slope. Side results are
        /// gathered into hCollidedSide and vCollidedSide and reported through Collided only at the
        /// end, horizontal first.
        /// </summary>
        public static void HandleTileCollisions(DynamicEntity entity)
        {
            Map map = entity._map;
            float moveX = entity.Mod.X;
            float moveY = entity.Mod.Y;
            string hCollidedSide = null;
            string vCollidedSide = null;
            // The ground flag is rebuilt every step; it ends up true only if some branch below
            // lands the entity.
            entity.SetOnGround(false);

            // The sensor sits one pixel above the bottom edge, so it lies in the entity's last row
            // rather than in the tile below.
            Vector2 slopeSensorBottomCenter = new Vector2(entity.X + entity.Width / 2, entity.Y + entity.Height - 1);
            IntPoint slopeSensorBottomCenterTileLoc = map.GetTileLocAtPoint(slopeSensorBottomCenter.X, slopeSensorBottomCenter.Y);
            Tile slopeSensorBottomCenterTile = map.GetTileUnsafe(slopeSensorBottomCenterTileLoc.X, slopeSensorBottomCenterTileLoc.Y);

            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            // On a slope the axis checks are bypassed. Otherwise the normal per-axis path runs and
            // a slope snap follows.
            if (slopeSensorBottomCenterTile != null && slopeSensorBottomCenterTile.DetermineIfIsSlope(map, entity, xDirection, slopeSensorBottomCenterTileLoc.X, slopeSensorBottomCenterTileLoc.Y))
            {
                // Both axes move unchecked here; the slope test below decides where the entity
                // ends up.
                entity.X += moveX;
                entity.Y += moveY;

                Vector2 newSlopeSensorBottomCenter = new Vector2(entity.X + entity.Width / 2, entity.Y + entity.Height - 1);
                IntPoint newSlopeSensorBottomCenterTileLoc = map.GetTileLocAtPoint(newSlopeSensorBottomCenter.X, newSlopeSensorBottomCenter.Y);
                slopeSensorBottomCenterTile = map.GetTileUnsafe(newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y);

                // If the sensor is still on a slope after the move, the entity is snapped to that
                // slope's surface.
                if (slopeSensorBottomCenterTile != null && slopeSensorBottomCenterTile.DetermineIfIsSlope(map, entity, xDirection, newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y))
                {
                    float offsetX = newSlopeSensorBottomCenter.X - newSlopeSensorBottomCenterTileLoc.X * Map.TILE_WIDTH;

                    float slopeY = GetLowestYAtX(entity, slopeSensorBottomCenterTile, newSlopeSensorBottomCenterTileLoc, xDirection, offsetX);

                    // The snap happens only when the sensor has sunk below the surface. For
                    // example, with slopeY 200 and Height 32, a sensor at 205 moves Y to 168,
                    // leaving the sensor at 199. An entity above the surface keeps falling.
                    if (newSlopeSensorBottomCenter.Y > slopeY - 1f)
                    {
                        _collidedSide = "bottom";
                        entity.VelY = 0;
                        entity._lastTileCollided = newSlopeSensorBottomCenterTileLoc;
                        entity.SetOnGround(true);
                        entity.Y = slopeY - entity.Height;
                    }
                }
                else
                {
                    // The entity has left the slope. The vertical move is undone and redone
                    // through the tile check, while the unchecked horizontal move is kept and no
                    // horizontal side is recorded.
                    _collidedSide = null;
                    entity.Y -= moveY;
                    HandleVerticalAxisTileCollisions(entity, map, moveY);
                    if (_collidedSide != null)
                    {
                        vCollidedSide = _collidedSide;
                        entity._lastCollidedSide = _collidedSide;
                    }

                    // Re-sensing after the vertical check lets the entity land on a neighbouring
                    // slope tile.
                    newSlopeSensorBottomCenter = new Vector2(entity.X + entity.Width / 2, entity.Y + entity.Height - 1);
                    newSlopeSensorBottomCenterTileLoc = map.GetTileLocAtPoint(newSlopeSensorBottomCenter.X, newSlopeSensorBottomCenter.Y);
                    slopeSensorBottomCenterTile = map.GetTileUnsafe(newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y);

                    if (slopeSensorBottomCenterTile != null && slopeSensorBottomCenterTile.DetermineIfIsSlope(map, entity, xDirection, newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y))
                    {
                        float offsetX = newSlopeSensorBottomCenter.X - newSlopeSensorBottomCenterTileLoc.X * Map.TILE_WIDTH;

                        float slopeY = GetLowestYAtX(entity, slopeSensorBottomCenterTile, newSlopeSensorBottomCenterTileLoc, xDirection, offsetX);

                        if (newSlopeSensorBottomCenter.Y > slopeY - 1f)
                        {
                            // Only _collidedSide is set here, not vCollidedSide, so a slope
                            // landing does not trigger Collided. The same holds for the other two
                            // snaps.
                            _collidedSide = "bottom";
                            entity.VelY = 0;
                            entity._lastTileCollided = newSlopeSensorBottomCenterTileLoc;
                            entity.SetOnGround(true);
                            entity.Y = slopeY - entity.Height;
                        }
                    }
                }
            }
            else
            {
                // Horizontal goes first, so the vertical check probes from the already-corrected
                // X.
                _collidedSide = null;
                HandleHorizontalAxisTileCollisions(entity, map, moveX);
                if (_collidedSide != null)
                {
                    hCollidedSide = _collidedSide;
                    entity._lastCollidedSide = _collidedSide;
                }

                _collidedSide = null;
                HandleVerticalAxisTileCollisions(entity, map, moveY);
                if (_collidedSide != null)
                {
                    vCollidedSide = _collidedSide;
                    entity._lastCollidedSide = _collidedSide;
                }

                // Slope tiles pass through both axis checks, and this snap then places the entity
                // on their surface.
                Vector2 newSlopeSensorBottomCenter = new Vector2(entity.X + entity.Width / 2, entity.Y + entity.Height - 1);
                IntPoint newSlopeSensorBottomCenterTileLoc = map.GetTileLocAtPoint(newSlopeSensorBottomCenter.X, newSlopeSensorBottomCenter.Y);
                slopeSensorBottomCenterTile = map.GetTileUnsafe(newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y);

                if (slopeSensorBottomCenterTile != null && slopeSensorBottomCenterTile.DetermineIfIsSlope(map, entity, xDirection, newSlopeSensorBottomCenterTileLoc.X, newSlopeSensorBottomCenterTileLoc.Y))
                {
                    float offsetX = newSlopeSensorBottomCenter.X - newSlopeSensorBottomCenterTileLoc.X * Map.TILE_WIDTH;

                    float slopeY = GetLowestYAtX(entity, slopeSensorBottomCenterTile, newSlopeSensorBottomCenterTileLoc, xDirection, offsetX);

                    if (newSlopeSensorBottomCenter.Y > slopeY - 1f)
                    {
                        _collidedSide = "bottom";
                        entity.VelY = 0;
                        entity._lastTileCollided = newSlopeSensorBottomCenterTileLoc;
                        entity.SetOnGround(true);
                        entity.Y = slopeY - entity.Height;
                    }
                }
            }

            // Horizontal and vertical hits are reported separately, so Collided can run twice in
            // one step.
            if (hCollidedSide != null)
                entity.Collided(hCollidedSide, map);

            if (vCollidedSide != null)
                entity.Collided(vCollidedSide, map);
        }

        /// <summary>
        /// Moves the entity horizontally by moveX, or stops it flush against the first blocking
        /// tile hit by a leading edge point. Writes entity.X directly instead of returning a value.
        /// </summary>
        private static void HandleHorizontalAxisTileCollisions(DynamicEntity entity, Map map, float moveX)
        {
            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            entity._pressedSide = null;
            if (entity.VelX > 0)
            {// moving right
                IntPoint[] rightPoints = entity.getRightPoints();

                foreach (IntPoint point in rightPoints)
                {
                    IntPoint tileLoc = map.GetTileLocAtPoint(entity.X + point.X + moveX, entity.Y + point.Y);
                    Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);
                    // Slope tiles and UpThrough tiles do not block sideways movement. The entity
                    // moves into them, and the slope snap in HandleTileCollisions then lifts it
                    // onto slope surfaces.
                    if (tileAtPoint != null &&
                        !tileAtPoint.DetermineIfIsSlope(map, entity, xDirection, tileLoc.X, tileLoc.Y) &&
                        !tileAtPoint.UpThrough)
                    {
                        _collidedSide = "right";
                        entity.VelX = 0;
                        entity._pressedSide = "right";
                        entity._lastTileCollided = tileLoc;
                        // The first blocking point wins; the rest are not probed.
                        entity.X = tileLoc.X * Map.TILE_WIDTH - entity.Width;
                        return;
                    }
                }
            }
            else if (entity.VelX < 0)
            {// moving left
                IntPoint[] leftPoints = entity.getLeftPoints();

                foreach (IntPoint point in leftPoints)
                {
                    IntPoint tileLoc = map.GetTileLocAtPoint(entity.X + point.X + moveX, entity.Y + point.Y);
                    Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);
                    if (tileAtPoint != null &&
                        !tileAtPoint.DetermineIfIsSlope(map, entity, xDirection, tileLoc.X, tileLoc.Y) &&
                        !tileAtPoint.UpThrough)
                    {
                        _collidedSide = "left";
                        entity.VelX = 0;
                        entity._pressedSide = "left";
                        entity._lastTileCollided = tileLoc;
                        entity.X = tileLoc.X * Map.TILE_WIDTH + Map.TILE_WIDTH;
                        return;
                    }
                }
            }

            // Also reached when VelX is zero, in which case moveX is applied without any probe.
            entity.X += moveX;
        }

        /// <summary>
        /// Moves the entity vertically by moveY, landing it on solid tiles and stopping it under
        /// ceilings. Slope tiles are skipped in both directions, because the slope snap handles
        /// them.
        /// </summary>
        private static void HandleVerticalAxisTileCollisions(DynamicEntity entity, Map map, float moveY)
        {
            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            if (entity.VelY > 0)
            {// moving down
                IntPoint[] bottomPoints = entity.getBottomPoints();

                foreach (IntPoint point in bottomPoints)
                {
                    IntPoint tileLoc = map.GetTileLocAtPoint(entity.X + point.X, entity.Y + point.Y + moveY);
                    Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);
                    // Non-player entities always land on UpThrough tiles; only PlayerEntity can
                    // pass through them.
                    if (tileAtPoint != null && !tileAtPoint.DetermineIfIsSlope(map, entity, xDirection, tileLoc.X, tileLoc.Y))
                    {
                        // check if tileAtPoint is one of those drop-through platforms
                        if (tileAtPoint.UpThrough && entity is PlayerEntity)
                        {
                            // and if it is, check to see if the player was lower than the top of it
                            PlayerEntity player = entity as PlayerEntity;
                            // Finds the tile row of the player's bottom-center point at its last
                            // position. For a platform in row 10, a foot last in row 9 lands (9 ≥
                            // 10 is false), while a foot already in row 10 passes through.
                            IntPoint lastTileLoc = map.GetTileLocAtPoint(player.LastPosition.X + player.Width / 2, player.LastPosition.Y + player.Height - 1);
                            // or if the player is holding down
                            if (lastTileLoc.Y >= tileLoc.Y || player.HoldingDown)
                            {
                                // Moves on to the next bottom point instead of leaving the method,
                                // so another point can still land the entity on a different tile.
                                continue;
                            }
                        }


                        _collidedSide = "bottom";
                        entity.VelY = 0;
                        entity._lastTileCollided = tileLoc;
                        entity.SetOnGround(true);
                        // Places the entity's bottom on the tile's top edge.
                        entity.Y = tileLoc.Y * Map.TILE_HEIGHT - entity.Height;
                        return;
                    }
                }
            }
            else if (entity.VelY < 0)
            {// moving up
                IntPoint[] topPoints = entity.getTopPoints();

                foreach (IntPoint point in topPoints)
                {
                    IntPoint tileLoc = map.GetTileLocAtPoint(entity.X + point.X, entity.Y + point.Y + moveY);
                    Tile tileAtPoint = map.GetTileUnsafe(tileLoc.X, tileLoc.Y);
                    // UpThrough tiles never stop upward movement, so the entity can jump up
                    // through them from below.
                    if (tileAtPoint != null &&
                        !tileAtPoint.DetermineIfIsSlope(map, entity, xDirection, tileLoc.X, tileLoc.Y) &&
                        !tileAtPoint.UpThrough)
                    {
                        _collidedSide = "top";
                        entity.VelY = 0;
                        entity._lastTileCollided = tileLoc;
                        entity.Y = tileLoc.Y * Map.TILE_HEIGHT + Map.TILE_HEIGHT;
                        return;
                    }
                }
            }
            // Reached when nothing blocked or VelY is zero.
            entity.Y += moveY;
        }

        private static void HandleSlopeTileCollisions(DynamicEntity entity, IntPoint curTileLoc, Tile curTile, float moveX, float moveY)
        {


        }

        private static Boolean HandleSlope(DynamicEntity entity, float modX, float modY, Map map)
        {
            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            float locX = entity.X;
            float width = entity.Width;
            float locY = entity.Y + entity.Height - 1;
            // Probes the point X + Width + modX at the new bottom row, using the one-pixel inset
            // for Y only.
            float newLocX = entity.X + entity.Width  + modX;
            float newLocY = entity.Y + entity.Height  + modY - 1;

            // Offsets inside the tile: tileOffsetX locates the probe along the slope; tileOffsetY
            // is not used.
            float tileOffsetX = newLocX % Map.TILE_WIDTH;
            float tileOffsetY = newLocY % Map.TILE_HEIGHT;

            IntPoint tileAtPoint = map.GetTileLocAtPoint(newLocX, newLocY);
            Tile tile = map.GetTileUnsafe(tileAtPoint.X, tileAtPoint.Y);

            if (tile != null && tile.DetermineIfIsSlope(map, entity, xDirection, tileAtPoint.X, tileAtPoint.Y))
            {
                // The slope surface rises one unit per unit of X offset. With an offset of 8, the
                // surface lies at row × TILE_HEIGHT + TILE_HEIGHT − 8.
                float entityHeightOffset = Map.TILE_HEIGHT - tileOffsetX; 

                float resultingY = tileAtPoint.Y * Map.TILE_HEIGHT + entityHeightOffset;

                // Lands only if the entity's current bottom row is already at or below the surface
                // minus one. It then applies modX and places the bottom on the surface, returning
                // true.
                if (locY >= resultingY - 1)
                {
                    _collidedSide = "bottom";
                    entity.VelY = 0;
                    entity.SetOnGround(true);
                    entity._lastTileCollided = tileAtPoint;
                    entity.X = entity.X + modX;
                    entity.Y = resultingY - entity.Height;


                    return true;
                }
            }

            System.Console.WriteLine("NOSLOPE");
            return false;
        }

        /// <summary>
        /// Places the entity on a slope under its bottom-right pixel if it has sunk into the slope.
        /// Otherwise Y is left unchanged.
        /// </summary>
        private static void HandleSlopeY(DynamicEntity entity, Map map)
        {
            int xDirection = 0;
            if (entity.VelX > 0)
                xDirection = 1;
            else if (entity.VelX < 0)
                xDirection = -1;

            // Rounding up to whole pixels selects the last pixel inside the right and bottom
            // edges.
            float locX = (int)Math.Ceiling(entity.X + entity.Width - 1);
            float locY = (int)Math.Ceiling(entity.Y + entity.Height - 1);

            IntPoint tileAtPoint = map.GetTileLocAtPoint(locX, locY);
            Tile tile = map.GetTileUnsafe(tileAtPoint.X, tileAtPoint.Y);

            if (tile != null && tile.DetermineIfIsSlope(map, entity, xDirection, tileAtPoint.X, tileAtPoint.Y))
            {
                float newVert = CheckSlopeVert(entity, map, locX, locY, tileAtPoint);
                // -1 means no contact, so Y is only overwritten on contact.
                if (newVert != -1)
                    entity.Y = newVert;
            }
        }
        /// <summary>
        /// Tests whether the point (locX, locY) lies at or below the surface of the slope tile at
        /// tileAtPoint. On contact it lands the entity and returns the Y that rests its bottom on
        /// that surface; otherwise it returns -1.
        /// </summary>
        private static float CheckSlopeVert(DynamicEntity entity, Map map, float locX, float locY, IntPoint tileAtPoint)
        {
            float tileOffsetY = locY % Map.TILE_HEIGHT;
            float tileOffsetX = locX % Map.TILE_WIDTH;

            // modeY is the surface height inside the tile, measured from its top. With an offset
            // of 8, modeY = TILE_HEIGHT − 8, and contact needs tileOffsetY > TILE_HEIGHT − 9.
            float modeY = Map.TILE_HEIGHT - tileOffsetX;

            if (tileOffsetY > modeY - 1)
            {
                _collidedSide = "bottom";
                entity.VelY = 0;
                entity.SetOnGround(true);
                entity._lastTileCollided = tileAtPoint;
                // The entity's bottom lands at row × TILE_HEIGHT + modeY − 1.
                return tileAtPoint.Y * Map.TILE_HEIGHT - entity.Height + (modeY - 1);
            }

            return -1;
        }


        /// <summary>
        /// Resolves entity.Mod against tiles and living entities, horizontal first and then
        /// vertical from the corrected X. Each axis is reported through Collided as soon as it is
        /// checked.
        /// </summary>
        public static void handleCollisionsWithEntities(DynamicEntity entity, Map map, List<LivingEntity> livingEntities)
        {
            entity.SetOnGround(false);

            // Cleared before each axis so that Collided sees only the side that axis produced.
            _collidedSide = null;
            //for bouncing to work, ignore collisions with entities
            if (!entity._bouncedEntity)
            {
                // Neither check clears _bouncedEntity once set, so after an entity hit the later
                // calls keep using the tile-only variants.
                entity.X = checkCollisionHorizontalWithEntities(entity, map, entity.Mod.X, livingEntities);
            }
            else
            {
                entity.X = checkCollisionHorizontal(entity, map, entity.Mod.X);
            }
            if (_collidedSide != null)
                entity.Collided(_collidedSide, map);

            _collidedSide = null;
            //for bouncing to work, ignore collisions with entities
            if (!entity._bouncedEntity)
            {
                entity.Y = checkCollisionVerticalWithEntities(entity, map, entity.Mod.Y, livingEntities);
            }
            else
            {
                // Only the tile-only variant can set the ground flag on landing; the entity-aware
                // variant sets it only for tile hits.
                entity.Y = checkCollisionVertical(entity, map, entity.Mod.Y);
            }
            if (_collidedSide != null)
                entity.Collided(_collidedSide, map);
        }

    }
}
