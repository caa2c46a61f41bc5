using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Base of bullets, pellets, flares and globs. EntityHandler updates it with
    /// Update(map, gameTime): it flies by its velocity, walking every point of its path so a fast
    /// round cannot skip a thin wall or a small creature. A solid tile calls hitGround; a creature
    /// under the path takes the damage and the projectile dies.
    /// </summary>
    class Projectile : DynamicEntity
    {
        private ProjectileType _projectileType;
        private float _minDamage;
        private float _maxDamage;
        private bool _harmsPlayers = false;
        private bool _harmsMobs = true;

        protected bool _noticesGravity;
        public bool _isColliding;
        protected Rectangle _spriteBounds;

        public Projectile(float x, float y, int width, int height, DynamicEntity owner)
            : base(x, y, width, height)
        {
            Owner = owner;
            // Drawn from the frame it is fired in, before its first update.
            if (owner != null && owner._map != null)
            {
                CurChunk = owner._map.GetChunkAtPoint(GetGlobalCenter());
            }
        }

        /// <summary>
        /// Takes its size from the sprite's bounds.
        /// </summary>
        public Projectile(float x, float y, Rectangle spriteBounds, DynamicEntity owner)
            : this(x, y, spriteBounds.Width, spriteBounds.Height, owner)
        {
            _spriteBounds = spriteBounds;
        }

        public virtual void Update(Map map, GameTime gameTime)
        {
            // A projectile that has struck ground stays where it struck.
            if (_isColliding)
            {
                return;
            }
            if (CurChunk == null)
            {
                CurChunk = map.GetChunkAtPoint(GetGlobalCenter());
            }
            if (_noticesGravity)
            {
                Physics.ApplyGravity(this, 0.5f);
            }

            int lastX = (int)System.Math.Floor(X);
            int lastY = (int)System.Math.Floor(Y);
            Vector2 lastPos = Pos;

            _pos += _vel;

            List<LivingEntity> targets = GetTargets();
            List<IntPoint> linePoints = GeomUtils.bresenham2d(lastX, lastY, (int)System.Math.Floor(X), (int)System.Math.Floor(Y));
            foreach (IntPoint point in linePoints)
            {
                IntPoint tileLoc = map.GetTileLocAtPoint(point.X, point.Y);
                if (!map.IsTileWalkable(tileLoc.X, tileLoc.Y))
                {
                    // Stops where the path entered the tile.
                    X = point.X;
                    Y = point.Y;
                    hitGround();
                    break;
                }

                if (CheckEntityCollisions(new Vector2(point.X, point.Y), targets))
                {
                    X = point.X;
                    Y = point.Y;
                    IsDead = true;
                    break;
                }
            }

            // Moved wraps X around the world and marks the projectile dead once it leaves the
            // loaded chunks.
            if (lastPos != Pos)
            {
                Moved(map, false);
            }
        }

        /// <summary>
        /// Called when the path meets a solid tile; by default the projectile stops there.
        /// </summary>
        protected virtual void hitGround()
        {
            _isColliding = true;
        }

        /// <summary>
        /// Tests the projectile's centre against the creatures near it.
        /// </summary>
        protected void CheckEntityCollisions()
        {
            CheckEntityCollisions(GetGlobalCenter(), GetTargets());
        }

        /// <summary>
        /// The creatures near the projectile that it may harm: mobs, players or both.
        /// </summary>
        private List<LivingEntity> GetTargets()
        {
            List<LivingEntity> targets = new List<LivingEntity>();
            if (_harmsMobs && CurChunk != null)
            {
                targets.AddRange(CurChunk.NearbyMobs);
            }
            if (_harmsPlayers && _map != null)
            {
                targets.AddRange(_map.Players);
            }
            return targets;
        }

        /// <summary>
        /// The first of the targets at the point, other than the owner, takes the projectile's
        /// damage and becomes the entity it is attached to. Returns whether one was hit.
        /// </summary>
        private bool CheckEntityCollisions(Vector2 point, List<LivingEntity> targets)
        {
            foreach (LivingEntity livingEntity in targets)
            {
                if (livingEntity == Owner || livingEntity.Dying || livingEntity.IsDead)
                {
                    continue;
                }
                if (livingEntity.IsAtPointSemiOptimized(point))
                {
                    _isColliding = true;
                    _attachedToDynamicEntity = livingEntity;
                    livingEntity.DamagedByProjectile(Owner, this, new IntPoint((int)point.X, (int)point.Y));
                    return true;
                }
            }
            return false;
        }

        public ProjectileType ProjectileType
        {
            get { return _projectileType; }
            set { _projectileType = value; }
        }

        public float MinDamage
        {
            get { return _minDamage; }
            set { _minDamage = value; }
        }

        public float MaxDamage
        {
            get { return _maxDamage; }
            set { _maxDamage = value; }
        }

        public bool HarmsPlayers
        {
            get { return _harmsPlayers; }
            set { _harmsPlayers = value; }
        }

        public bool HarmsMobs
        {
            get { return _harmsMobs; }
            set { _harmsMobs = value; }
        }
    }
}
