/*
 * Particle that moves in steps no longer than one tile width and stops, by freezing in place, when
 * it enters an unwalkable tile. After moving, it tests whether any player's bone sprite covers its
 * position, then tests rigged mobs near its chunk. On the first bone hit it freezes and attaches
 * itself to that bone. The entity that emitted it is skipped. HitTile, HitPlayer and HitMob are
 * hooks for subclasses; BloodParticle is a fading, shrinking drop built on this class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Demina;
using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame.Particles
{
    class CollisionParticle : ManualParticle
    {
        private Vector2 _attachOffset;

        /// <summary>
        /// Excluded from hit tests so a particle does not strike its own source; when null, every
        /// player and mob is tested.
        /// </summary>
        private Entity _emittingEntity;

        #region constructor
        public CollisionParticle(Entity emittingEntity, Vector2 position, Vector2 velocity, string particleName, int lifeTime)
            : base(position, velocity, particleName, lifeTime)
        {
            _emittingEntity = emittingEntity;
        }
        #endregion

        #region methods
        /// <summary>
        /// Replaces the base update rather than calling it, so ManualParticle's fade-in and
        /// fade-out steps do not run here, and movement becomes stepped collision movement.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            _curTime += gameTime.ElapsedGameTime.Milliseconds;
            // Fraction of life used; e.g. 2500 of 10000 ms gives 0.25.
            float curTimePercent = (float)_curTime / (float)_lifeTime;

            if (curTimePercent >= 1)
            {
                IsDead = true;
                return;
            }

            if (AffectedByGravity)
            {
                _velocity.Y += ManualParticle._gravity;
            }

            if (DoLerpScale)
            {
                _curScale = Vector2.Lerp(_startScale, _endScale, curTimePercent);
            }
            if (DoLerpColor)
            {
                _curColor = Color.Lerp(_startColor, _endColor, curTimePercent * _colorLerpMultiplier);
            }
            if (DoLerpAlpha)
            {
                _curAlpha = MathHelper.Lerp(_startAlpha, _endAlpha, curTimePercent);
            }
            // A frozen particle keeps lerping scale, color and alpha, but skips all movement and
            // every hit test.
            if (_frozenPosition)
                return;

            // Splits the move into equal sub-steps no longer than a tile width so a fast particle
            // cannot jump over a solid tile; e.g. with a tile width of 16, speed 40 gives
            // ceil(2.5) = 3 steps of about 13.3.
            float totalVelLength = Velocity.Length();
            int numCollisionsToCheck = 1;
            if (totalVelLength > Map.TILE_WIDTH)
            {
                numCollisionsToCheck = (int)Math.Ceiling(totalVelLength / Map.TILE_WIDTH);
            }
            Vector2 normVel = Velocity;
            normVel.Normalize();
            float vlen = totalVelLength / numCollisionsToCheck;

            for (int i = 0; i < numCollisionsToCheck; i++)
            {
                // Position advances before the tile test, so on a hit the particle rests inside
                // the blocking tile and the remaining sub-steps are dropped.
                Position += normVel * vlen;

                // Floor rather than an int cast keeps negative coordinates in the right tile, e.g.
                // -3/16 gives tile -1, not 0.
                int tileX = (int)Math.Floor(Position.X / (float)Map.TILE_WIDTH);
                int tileY = (int)Math.Floor(Position.Y / (float)Map.TILE_HEIGHT);
                if (!map.IsTileWalkable(tileX, tileY))
                {
                    HitTile(tileX, tileY);
                    break;
                }
            }

            // Runs even in the update that hit a tile, because the break above only leaves the
            // step loop. Players get an exact bone test with no distance pre-check.
            foreach (PlayerEntity playerEntity in map.Players)
            {
                if (_emittingEntity == null || _emittingEntity != playerEntity)
                {
                    Bone emitPlayerBone = playerEntity.GetBoneAtPoint(Position);
                    if (emitPlayerBone != null)
                    {
                        HitPlayer(playerEntity);
                        FrozenPosition = true;
                        playerEntity.AttachParticleToBone(this, emitPlayerBone);
                        break;
                    }
                }
            }

            // Mobs are only found through the chunk under the particle; outside any chunk, no mob
            // is tested.
            Chunk curChunk = map.GetChunkAtPoint(Position);
            if (curChunk != null)
            {
                foreach (LivingEntity mob in curChunk.NearbyMobs)
                {
                    if (_emittingEntity == null || _emittingEntity != mob)
                    {
                        // Only rigged mobs can be hit. A cheap check against their rough bounding
                        // radius comes before the per-bone pixel test.
                        if (mob is RiggedEntity)
                        {
                            RiggedEntity riggedEntity = mob as RiggedEntity;
                            if (GeomUtils.isWithin(mob.CurGlobalCenter.X, mob.CurGlobalCenter.Y, Position.X, Position.Y, mob.BoundingRadiusRough))
                            {
                                Bone emitMobBone = riggedEntity.GetBoneAtPoint(Position);
                                if (emitMobBone != null)
                                {
                                    HitMob(mob);
                                    FrozenPosition = true;
                                    riggedEntity.AttachParticleToBone(this, emitMobBone);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default only freezes; an override that does not call this leaves the particle moving
        /// after a tile hit.
        /// </summary>
        public virtual void HitTile(int tileX, int tileY)
        {
            FrozenPosition = true;
        }

        /// <summary>
        /// Empty hooks; Update freezes the particle and attaches it to the bone whether or not
        /// these are overridden.
        /// </summary>
        public virtual void HitPlayer(PlayerEntity playerEntity)
        {

        }

        public virtual void HitMob(LivingEntity livingEntity)
        {

        }
        #endregion

        #region properties
        public Vector2 AttachedOffset
        {
            get { return _attachOffset; }
            set { _attachOffset = value; }
        }
        #endregion
    }

    /// <summary>
    /// Blood drop that lives 10000 ms, fading from 0.75 alpha to 0 and shrinking from a random size
    /// to nothing over that span.
    /// </summary>
    class BloodParticle : CollisionParticle
    {
        private static string _particleName = "blood_1";
        #region constructor
        public BloodParticle(Entity emittingEntity, Vector2 position, Vector2 velocity, Color color)
            : base(emittingEntity, position, velocity, _particleName, 10000)
        {
            // DoLerpColor stays off, so this tint holds for the whole life.
            this.Color = color;
            this.DoLerpAlpha = true;
            this._startAlpha = 0.75f;
            this._endAlpha = 0f;
            
            this.DoLerpScale = true;
            // NextDouble lies in [0, 1), so the starting scale falls in [0.04, 0.08).
            float scale = (float)(MathUtils.random.NextDouble() * 0.04 + 0.04);
            this._startScale = new Vector2(scale, scale);
            this._endScale = new Vector2(0f, 0f);
        }
        #endregion
    }
}
