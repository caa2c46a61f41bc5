/*
 * Drives a bone-animated mob on top of RiggedEntity: terrain awareness, melee hits and a looping
 * animation that one-off animations fall back to. Each frame UpdateAwareness resets the edge,
 * cliff and move-permission flags, then rebuilds them through automatic jumping and the cliff
 * scan, so those flags are only meaningful after it runs. Animation keyframe triggers open and
 * close a melee window in _collisionsEnabled. While it is open, UpdateMelee turns every bone
 * collision point into a world position through GetGlobalBonePosition and hits nearby mobs and
 * players, with a 250 ms cooldown per target held in two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;
using Demina;

namespace SpaceGame.Entities.Mobs
{
    class RiggedMob : RiggedEntity 
    {
        /// <summary>
        /// Milliseconds left before another automatic jump; reloaded from _jumpRepeatDelay after
        /// each jump and counted down only while the mob is moving.
        /// </summary>
        private float _curJumpRepeatDelay = 0f;
        
        private AIState _aiState;

        /// <summary>
        /// Animation restored when a one-off animation completes, with its speed and transition
        /// time; ContinuePersistentAnimation does nothing while the name is null.
        /// </summary>
        private string _persistentAnimation;
        private float _persistentAnimationSpeedMultiplier;
        private float _persistentAnimationTransitionTime;

        /// <summary>
        /// Reset to false at the start of every UpdateAwareness and set again only by HandleCliffs.
        /// </summary>
        private bool _isOnCliff = false;
        private bool _isOnEdge = false;

        private int _maxTileJumpHeight = 2;
        protected float _jumpRepeatDelay = 250;
        /// <summary>
        /// Counted down by Update in elapsed milliseconds and clamped at zero.
        /// </summary>
        protected int lastMeleeDamageTime = 0;
        private Vector2 _lastJumpPos = new Vector2(0, 0);
        protected float animationSpeedMultiplier = 1;
        /// <summary>
        /// Gate for UpdateMelee, opened by the "enableCollisions" keyframe trigger and closed on
        /// "animationComplete".
        /// </summary>
        private bool _collisionsEnabled;
        private List<BoneCollisionPoint> _boneCollisionPoints = new List<BoneCollisionPoint>();
        /// <summary>
        /// Parallel lists: entry i of _damagedRecentlyTimes is the remaining cooldown in ms for
        /// entry i of _damagedRecentlyEntities, so both must always be added to and removed from
        /// together.
        /// </summary>
        private List<LivingEntity> _damagedRecentlyEntities = new List<LivingEntity>();
        private List<int> _damagedRecentlyTimes = new List<int>();
        /// <summary>
        /// Damage per hit to players; other mobs take three times this, and it also scales the
        /// knockback speed given to players.
        /// </summary>
        public float _meleeDamage = 10;
        private int _blockFlinchTime = 1000;

        /// <summary>
        /// Rebuilt each UpdateAwareness; cleared by HandleCliffs at a drop too deep to climb back,
        /// or by ProgressBlocked while pressed against a wall during jump cooldown.
        /// </summary>
        protected bool _canMoveLeft = true;
        protected bool _canMoveRight = true;

        public RiggedMob(int width, int height, float jumpHeight)
            : base(width, height)
        {
            _jumpHeight = jumpHeight;
            DetermineJumpHeight();
        }

        /// <summary>
        /// The base handler runs first. "animationComplete" ends the melee window and returns to
        /// the persistent animation; "enableCollisions" opens the melee window.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            base.KeyframeTriggerEvent(sender, e);

            if (e.TriggerString == "animationComplete")
            {
                CollisionsEnabled = false;
                // Skipped when the persistent animation itself completed, so a looping animation
                // is not re-transitioned into itself.
                if (_animationPlayer.CurrentAnimation != _persistentAnimation)
                {
                    ContinuePersistentAnimation();
                }
            }
            else if (e.TriggerString == "enableCollisions")
            {
                _collisionsEnabled = true;
            }
        }

        /// <summary>
        /// Example: lastMeleeDamageTime 40 with 16 ms frames goes 24, 8, then -8, which is clamped
        /// to 0.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            if (lastMeleeDamageTime > 0)
            {
                lastMeleeDamageTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (lastMeleeDamageTime <= 0)
                {
                    lastMeleeDamageTime = 0;
                }
            }
        }

        /// <summary>
        /// Order matters: flags are reset first, jump handling may then clear a move flag through
        /// ProgressBlocked, and the cliff scan runs last against the same flags.
        /// </summary>
        public void UpdateAwareness(GameTime gameTime)
        {
            _isOnEdge = false;
            _isOnCliff = false;
            _canMoveLeft = true;
            _canMoveRight = true;
            HandleJumpingOverObstacles(gameTime);
            HandleCliffs(gameTime);
        }

        public void UpdateFlyingAwareness(GameTime gameTime)
        {
           
        }

        /// <summary>
        /// Does nothing outside the melee window. Otherwise it ages the hit cooldowns first, then
        /// tests every bone collision point against every nearby mob and every player.
        /// </summary>
        public void UpdateMelee(GameTime gameTime)
        {
            if (!_collisionsEnabled)
            {
                return;
            }
            // Walks backwards so RemoveAt never shifts entries that are still to be visited; for
            // example 250 ms of cooldown at 16 ms per frame expires after 16 frames.
            for (int i = _damagedRecentlyEntities.Count - 1; i >= 0; i--)
            {
                int remainingTime = _damagedRecentlyTimes[i] - gameTime.ElapsedGameTime.Milliseconds;
                if (remainingTime <= 0)
                {
                    _damagedRecentlyEntities.RemoveAt(i);
                    _damagedRecentlyTimes.RemoveAt(i);
                }
                else
                {
                    _damagedRecentlyTimes[i] = remainingTime;
                }
            }
            // A target touched by several bone points in one frame is hit once, because it joins
            // the cooldown list right after the first hit.
            foreach (BoneCollisionPoint mcp in _boneCollisionPoints)
            {
                Vector2 globalCollisionPointOffset = GetGlobalBonePosition(mcp.BoneName, mcp.CollisionPointTextureOffset);
                foreach (LivingEntity mob in _curChunk.NearbyMobs)
                {
                    // The object casts make the comparison by reference, which keeps the mob from
                    // hitting itself.
                    if ((object)mob != (object)this && !_damagedRecentlyEntities.Contains(mob) && mob.IsAtPointSemiOptimized(globalCollisionPointOffset))
                    {
                        // Other mobs take triple damage and get no knockback.
                        mob.DealDamage(_meleeDamage * 3, this);
                        _damagedRecentlyEntities.Add(mob);
                        _damagedRecentlyTimes.Add(250);
                    }
                }
                foreach (PlayerEntity player in _map.Players)
                {
                    if (!_damagedRecentlyEntities.Contains(player) && player.IsAtPointSemiOptimized(globalCollisionPointOffset))
                    {
                        player.DealDamage(_meleeDamage, this);
                        _damagedRecentlyEntities.Add(player);
                        _damagedRecentlyTimes.Add(250);
                        // Knockback direction runs from this mob's center toward the player's
                        // center, converted from radians to degrees to a vector from
                        // angleDegToVector, then scaled by _meleeDamage.
                        float ang = GeomUtils.getAimAngleRad(CurGlobalCenter.X, CurGlobalCenter.Y, player.CurGlobalCenter.X, player.CurGlobalCenter.Y);
                        float deg = (float)(GeomUtils.RadianToDegree(ang));
                        Vector2 finalContinueDiff = GeomUtils.angleDegToVector(deg);
                        player.Velocity = finalContinueDiff * _meleeDamage;
                        // Replaces the vertical part of that knockback with three quarters of this
                        // mob's own vertical velocity.
                        player.VelY = Velocity.Y * 0.75f;
                    }
                }
            }
        }

        /// <summary>
        /// The sprite is flipped when facing right.
        /// </summary>
        protected void Face(int direction)
        {
            Direction = direction;
            isFlipped = direction == 1;
        }

        /// <summary>
        /// True when the target is gone, dead or dying, or farther away than ViewRange.
        /// </summary>
        protected bool HasLostTarget()
        {
            LivingEntity livingTarget = Target as LivingEntity;
            // Target == null is tested first, so the later Target accesses are short-circuited
            // when there is no target.
            return Target == null || Target.IsDead || (livingTarget != null && livingTarget.Dying) ||
                !GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, ViewRange);
        }

        /// <summary>
        /// Source and dest are pixel positions; every point on the Bresenham line between them is
        /// divided down to a tile, and the first tile that is not walkable ends the check with
        /// false.
        /// </summary>
        public bool HasLOSTo(IntPoint source, IntPoint dest, Map map)
        {
            List<IntPoint> points = GeomUtils.bresenham2d(source.X, source.Y, dest.X, dest.Y);
            foreach (IntPoint p in points)
            {
                int xTileLoc = p.X / Map.TILE_WIDTH;
                int yTileLoc = p.Y / Map.TILE_HEIGHT;
                if (!map.IsTileWalkable(xTileLoc, yTileLoc))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only on the ground with nonzero VelX. If the tile under the bottom center is open,
        /// the mob is on an edge; if every tile in the scanned block ahead and below is open too,
        /// the drop counts as a cliff and movement that way is blocked.
        /// </summary>
        protected virtual void HandleCliffs(GameTime gameTime)
        {
            if (!isOnGround())
            {
		        return;
	        }
            Vector2 cliffCheckPoint;
	        if(VelX > 0)
            {
                cliffCheckPoint = new Vector2(X + Width, Y + Height);
	        }
            else if (VelX < 0)
            {
		        cliffCheckPoint = new Vector2(X, Y + Height);
	        }
            else
            {
		        return;
	        }
            // From here the bottom center is the check point; the VelX branches above only decide
            // whether to return.
            cliffCheckPoint = new Vector2(X + (Width / 2), Y + Height);
	        IntPoint cliffTileLoc = _map.GetTileLocAtPoint(cliffCheckPoint.X, cliffCheckPoint.Y);
	        if(!_map.IsTileWalkable(cliffTileLoc.X, cliffTileLoc.Y))
            {
		        return;
	        }
            _isOnEdge = true;
	        // Example: if TILE_WIDTH were 16, a mob 40 wide gives ceil(2.5) = 3 columns to scan.
	        int moveCheckWidth = (int)Math.Ceiling((double)(Width / (float)Map.TILE_WIDTH));
	        // One tile more than the jump height, so a drop counts as a cliff only if the mob
	        // could not jump back up; with _physTileJumpHeight 2, three tiles are checked per
	        // column.
	        int moveCheckHeight = _physTileJumpHeight + 1;
	        for(int i = 0; i < moveCheckWidth; i++)
            {
                int checkX, checkY;
		        if(VelX > 0)
                {
			        checkX = cliffTileLoc.X + i;
		        }
                else if (VelX < 0)
                {
			        checkX = cliffTileLoc.X - i;
		        }
                else
                {
			        return;
		        }
		        for(int j = 0; j < moveCheckHeight; j++)
                {
			        checkY = cliffTileLoc.Y + j;
			        // Any solid tile in range means the drop is shallow, and the mob stays merely
			        // on an edge.
			        if(!_map.IsTileWalkable(checkX, checkY))
                    {
				        return;
			        }
		        }
	        }
            _isOnCliff = true;

	        if(VelX < 0)
            {
                _canMoveLeft = false;
	        }

	        if(VelX > 0)
            {
                _canMoveRight = false;
	        }
        }

        /// <summary>
        /// Jumps automatically when moving, grounded and pressed against a side, at most once per
        /// _jumpRepeatDelay. If it is still pressed while the delay runs, ProgressBlocked stops
        /// movement that way.
        /// </summary>
        public void HandleJumpingOverObstacles(GameTime gameTime)
        {
            bool hasJumped = false;
	        if(isMoving)
            {
                if (_curJumpRepeatDelay > 0)
                {
                    // The cooldown only ticks while moving, so a standing mob keeps whatever delay
                    // it had left.
                    _curJumpRepeatDelay -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
                if (_isOnGround && _pressedSide != null && _curJumpRepeatDelay <= 0)
                {
                    Jump();
                    _curJumpRepeatDelay = _jumpRepeatDelay;
                    hasJumped = true;
                }
	        }
            if (!hasJumped)
            {
                if (_isOnGround && _pressedSide != null && _curJumpRepeatDelay > 0)
                {
                    ProgressBlocked();
                }
            }
        }

        /// <summary>
        /// Blocks the side the mob faces; a Direction other than 1 or -1 changes nothing.
        /// </summary>
        protected virtual void ProgressBlocked()
        {
            if (Direction == 1)
            {
                _canMoveRight = false;
            }
            else if (Direction == -1)
            {
                _canMoveLeft = false;
            }
        }

        /// <summary>
        /// Looks half a tile below the bottom center and, if that tile is open, scans columns
        /// toward the facing side (+i when flipped) checkDepth tiles deep. It jumps and returns
        /// true only when every scanned tile is walkable; a checkDepth of 0 passes as soon as the
        /// first tile is open.
        /// </summary>
        private bool HandleJumpingOverHoles(int checkDepth)
        {
            if(!_isOnGround || !isMoving)
            {
		        return false;
	        }
	        Vector2 checkPos = new Vector2(X + (Width / 2), Y + Height + (Map.TILE_HEIGHT / 2));
	        int tileXPos = (int)Math.Floor((double)(checkPos.X / Map.TILE_WIDTH));
	        int tileYPos = (int)Math.Floor((double)(checkPos.Y / Map.TILE_HEIGHT));
	        if(!_map.IsTileWalkable(tileXPos, tileYPos))
            {
		        return false;
	        }
	        int moveCheckWidth = (int)Math.Ceiling((double)(Width / (float)Map.TILE_WIDTH));
	        int moveCheckHeight = checkDepth;
	        bool passed = true;
	        for(int i = 0; i < moveCheckWidth; i++)
            {
                int checkX, checkY;
		        if(isFlipped)
                {
			        checkX = tileXPos + i;
		        }
                else
                {
			        checkX = tileXPos - i;
		        }
		        for(int j = 0; j < moveCheckHeight; j++)
                {
			        checkY = tileYPos + j;
			        if(!_map.IsTileWalkable(checkX, checkY))
                    {
				        passed = false;
				        break;
			        }
		        }
		        if(!passed)
                {
			        break;
		        }
	        }
	        if(passed)
            {
                Jump();
		        return true;
	        }
	        return false;
        }

        protected void PlayPersistentAnimation(string animationName, float animationTransitionTime)
        {
            PlayPersistentAnimation(animationName, animationTransitionTime, animationSpeedMultiplier);
        }

        /// <summary>
        /// The speed multiplier applies at once even when the animation is already playing; only
        /// the transition is skipped then.
        /// </summary>
        protected void PlayPersistentAnimation(string animationName, float animationTransitionTime, float animationSpeedMultiplier)
        {
            _persistentAnimation = animationName;
            _persistentAnimationSpeedMultiplier = animationSpeedMultiplier;
            _persistentAnimationTransitionTime = animationTransitionTime;
            _animationPlayer.PlaySpeedMultiplier = animationSpeedMultiplier;
            if (_animationPlayer.CurrentAnimation != animationName)
            {
                _animationPlayer.TransitionToAnimation(animationName, animationTransitionTime);
            }
        }

        protected void ContinuePersistentAnimation()
        {
            ContinuePersistentAnimation(_persistentAnimationTransitionTime);
        }

        protected void ContinuePersistentAnimation(float transitionSpeed)
        {
            if (_persistentAnimation != null)
            {
                _animationPlayer.PlaySpeedMultiplier = _persistentAnimationSpeedMultiplier;
                if (_animationPlayer.CurrentAnimation != _persistentAnimation)
                {
                    _animationPlayer.TransitionToAnimation(_persistentAnimation, transitionSpeed);
                }
            }
        }

        /// <summary>
        /// Always transitions, even into the current animation, and is not remembered; if it ends
        /// with "animationComplete", the persistent animation resumes.
        /// </summary>
        protected void PlayAnimationOnce(string animationName, float transitionTime)
        {
            _animationPlayer.PlaySpeedMultiplier = animationSpeedMultiplier;
            _animationPlayer.TransitionToAnimation(animationName, transitionTime);
        }

        /// <summary>
        /// Finds the bone by name in the first keyframe of the current animation (the last match
        /// wins) and reads its live transform by index. It mirrors X when flipped
        /// (ReversedDirection inverts that), rotates the texture offset about the bone by the
        /// bone's rotation (negated when mirrored), then rotates about the mob's animation origin
        /// by _rotation.
        /// </summary>
        protected Vector2 GetGlobalBonePosition(string boneName, Vector2 textureOffsetPosition)
        {
            Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
            Keyframe keyframe = animation.Keyframes[0];
            List<Bone> bones = keyframe.Bones;
            Bone curBone = null;
            foreach (Bone b in bones)
            {
                if (b.Name == boneName)
                {
                    curBone = b;
                }
            }

            // Returns the world origin when no bone has that name.
            if (curBone == null)
            {
                return Vector2.Zero;
            }

            bool flipped = isFlipped;
            if (ReversedDirection)
            {
                flipped = !isFlipped;
            }
            if (flipped)
            {
                BoneTransformation boneTransform = _animationPlayer.BoneTransformations[curBone.SelfIndex];

                Vector2 boneLoc = new Vector2(this.X + _animationOffsetX - boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);
                Vector2 preTransformLoc = boneLoc;
                Vector2 transformedLoc = GeomUtils.rotatePoint(new Vector2(preTransformLoc.X - textureOffsetPosition.X, (preTransformLoc.Y + textureOffsetPosition.Y)), preTransformLoc, -boneTransform.Rotation);
                if (_rotation != 0)
                {
                    Vector2 mobLoc = new Vector2(this.X + _animationOffsetX, Y + _animationOffsetY);
                    transformedLoc = GeomUtils.rotatePoint(transformedLoc, mobLoc, _rotation);
                }
                return transformedLoc;
            }
            else
            {
                BoneTransformation boneTransform = _animationPlayer.BoneTransformations[curBone.SelfIndex];

                Vector2 boneLoc = new Vector2(this.X + _animationOffsetX + boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);
                Vector2 preTransformLoc = boneLoc;
                Vector2 transformedLoc = GeomUtils.rotatePoint(new Vector2(preTransformLoc.X + textureOffsetPosition.X, (preTransformLoc.Y + textureOffsetPosition.Y)), preTransformLoc, boneTransform.Rotation);
                if (_rotation != 0)
                {
                    Vector2 mobLoc = new Vector2(this.X + _animationOffsetX, Y + _animationOffsetY);
                    transformedLoc = GeomUtils.rotatePoint(transformedLoc, mobLoc, _rotation);
                }
                return transformedLoc;
            }
        }

        /// <summary>
        /// Replacing this list changes which points UpdateMelee tests from the next call on.
        /// </summary>
        public List<BoneCollisionPoint> BoneCollisionPoints
        {
            get { return _boneCollisionPoints; }
            set { _boneCollisionPoints = value; }
        }

        public AIState AIState
        {
            get { return _aiState; }
            set { _aiState = value; }
        }

        public bool CollisionsEnabled
        {
            get { return _collisionsEnabled; }
            set { _collisionsEnabled = value; }
        }

        /// <summary>
        /// Overwritten by the next UpdateAwareness, so a value set here lasts at most until then.
        /// </summary>
        public bool IsOnCliff
        {
            get { return _isOnCliff; }
            set { _isOnCliff = value; }
        }

        public bool IsOnEdge
        {
            get { return _isOnEdge; }
            set { _isOnEdge = value; }
        }
    }
}
