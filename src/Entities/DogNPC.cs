/*
 * Drives a follower dog NPC from its per-frame Update: the base entity update and equipment update
 * run first, then the dog handles being dragged or airborne, finds a target, and follows a player
 * owner by facing, probing tiles and jumping. The follow step sets isMoving and isRunning. The
 * shared movement block then eases _speed between walk and run and picks the walk, run, sit or
 * stand animation. Millisecond timers carried across frames keep a minimum running time, an
 * auto-jump cooldown and a delay before sitting. Draw and Equip share one attached equipment slot,
 * which Update also refreshes.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using SpaceGame.Entities.NPCs.Dog;
using SpaceGame.Entities.NPCs.Dog.DogEquipment;

namespace SpaceGame.Entities
{
    class DogNPC : RiggedEntity
    {
        /// <summary>
        /// Milliseconds left before running may stop. It is reset to _runTime whenever the owner is
        /// more than 200 units away horizontally.
        /// </summary>
        private int _curRunTime;
        /// <summary>
        /// Milliseconds spent not moving. It counts up to _sitDelay and is set back to 0 when walk,
        /// run or stand starts.
        /// </summary>
        private int _curSitDelay;
        /// <summary>
        /// Cooldown in milliseconds after an automatic jump. It is set to 500 and counted down only
        /// while isMoving is true.
        /// </summary>
        private int _noJumpTime;
        private DogEquipment _currentDogEquipment;
        private String _boneNameEquipmentAttachedTo;

        /// <summary>
        /// Update ramps _speed between these two limits at 1 unit per second rather than switching
        /// it at once.
        /// </summary>
        private float _runSpeed = 1f;
        private float _walkSpeed = 0.39f;
        /// <summary>
        /// Both values are in milliseconds: the minimum run duration, and the idle time before the
        /// sit animation starts.
        /// </summary>
        private int _runTime = 500;
        private int _sitDelay = 3000;

        /// <summary>
        /// This is rewritten on every frame the tile probe sets hasTopBlock, so the jump test
        /// compares against the position from the previous such frame.
        /// </summary>
        private Vector2 _lastJumpPos = new Vector2(0f, 0f);
        private Vector2 _lastPos = new Vector2(0f, 0f);

        /// <summary>
        /// Sets a 30 by 30 body at the origin and registers the six animation names that Update
        /// switches between. The dog starts standing at walk speed.
        /// </summary>
        public DogNPC()
            : base(0, 0, 30, 30)
        {
            Name = "Dog";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_walk"));
            AddAnimation("run", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_run"));
            AddAnimation("sit", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_sit"));
            AddAnimation("jump", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_jump"));
            AddAnimation("dangle", ContentHandler.GetAnimation("Animations/NPCs/Dog/dog_dangle"));
            StartAnimation("stand");

            _speed = _walkSpeed;
            _jumpHeight = 6f;

            // The offsets are added to whatever the base constructor set. Update subtracts half of
            // each offset when it places its tile probe.
            _animationOffsetX += 15;
            _animationOffsetY += 12;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            // The base update runs first, so velocity, ground contact and drag state are current
            // for the logic below.
            base.Update(gameTime, map);
            UpdateEquipment(gameTime);

            // While dragged or flung, facing follows the sign of VelX, and a zero VelX keeps the
            // previous facing. Only one of dangle or jump is started, with dangle taking priority.
            if (_beingDragged || _ignoreFriction)
            { 
                if (VelX > 0f)
                {
                    Direction = 1;
                    isFlipped = true;
                }
                else if (VelX < 0f)
                {
                    Direction = -1;
                    isFlipped = false;
                }

                if (_beingDragged)
                {
                    // This waits for any running blend to finish, so it does not restart every
                    // frame.
                    if (this._animationPlayer.CurrentAnimation != "dangle" && !this._animationPlayer.Transitioning)
                    {
                        this._animationPlayer.TransitionToAnimation("dangle", 0.5f);
                    }
                }
                else if(_ignoreFriction)
                {
                    if (this._animationPlayer.CurrentAnimation != "jump" && !this._animationPlayer.Transitioning)
                    {
                        this._animationPlayer.TransitionToAnimation("jump", 0.5f);
                    }
                }
    
                // This keeps the idle branch below from seeing a stale moving flag if this frame
                // goes on past the early returns.
                this.isMoving = false;
            }

            // The target is refreshed even while dragged or airborne, before either early return.
            Target = FindTarget();

            if (_beingDragged) { return; }

            // Landing clears the flung state. If the dog is still in the air, the return below
            // skips the follow and animation logic until it touches ground.
            if (isOnGround())
            {
                _ignoreFriction = false;
            }

            if (_ignoreFriction) { return; }

            // The follow logic runs only for a player owner. Without one, isMoving and isRunning
            // keep their last values.
            if (Owner != null && Owner is PlayerEntity)
            {
                int myX = (int)(X + Width / 2);
                // The owner's center is shifted by half of the owner's animation X offset. The
                // dog's own center is not shifted.
                int ownerX = (int)(Owner.X + Owner.Width / 2 + Owner._animationOffsetX / 2);

                // When the dog is left of the owner, it faces right with Direction 1 and isFlipped
                // true. When the centers are equal, it faces left.
                if (myX < ownerX)
                {
                    this.Direction = 1;
                    this.isFlipped = true;
                }
                else
                {
                    this.Direction = -1;
                    this.isFlipped = false;
                }

                bool isFrontBlocked = false;
                bool hasTopBlock = false;

                // Tile probe: one column at the dog's center shifted by half its animation X
                // offset, and one row 20 units below its feet shifted by half its Y offset, both
                // converted to tile indices.
                int frontTileX = (int)(X + Width / 2 - _animationOffsetX / 2) / Map.TILE_WIDTH;
                int boneTileY = (int)(Y + Height + 20f - _animationOffsetY / 2) / Map.TILE_HEIGHT;
                if (map.GetTileUnsafe(frontTileX, boneTileY) == null)
                {
                    isFrontBlocked = true;
                }

                // hasTopBlock needs both the probed tile and the tile below it to return null.
                // isFrontBlocked needs only the first.
                if (map.GetTileUnsafe(frontTileX, boneTileY) == null &&
                    map.GetTileUnsafe(frontTileX, boneTileY + 1) == null)
                {
                    hasTopBlock = true;
                }

                //Jump over tiles
                if (hasTopBlock && this._isOnGround)
                {
                    // The jump fires only if the dog has moved more than 0.3 units since the last
                    // frame that took this branch. A dog standing still in place does not keep
                    // jumping.
                    float distanceTraveled = GeomUtils.distance(
                        this.X, this.Y,
                        this._lastJumpPos.X, this._lastJumpPos.Y);

                    if (distanceTraveled > 0.3f)
                    {
                        _lastJumpPos = new Vector2(X, Y);
                        this.Jump();
                        this._animationPlayer.TransitionToAnimation("jump", 0.15f);
                        // Shares the 500 ms cooldown with the contact jump below, so the two
                        // triggers cannot fire back to back.
                        this._noJumpTime = 500;
                    }

                    _lastJumpPos = new Vector2(X, Y);
                }

                // This is a horizontal distance only, because both Y values are 0.
                float dist = GeomUtils.distance(myX, 0, ownerX, 0);
                // The dog starts moving beyond 60 units. Within 60 units it stops only while
                // isFrontBlocked is false, otherwise it keeps its previous moving state.
                if (dist > 60)
                {
                    this.isMoving = true;
                }
                else if (!isFrontBlocked)
                {
                    this.isMoving = false;
                }

                // Running has a minimum time. For example, if dist drops from 250 to 150,
                // isRunning stays true until the 500 ms in _curRunTime has been counted down.
                if (dist > 200)
                {
                    this.isRunning = true;
                    this._curRunTime = _runTime;
                }
                else if (_curRunTime <= 0)
                {
                    this.isRunning = false;
                }

                if (_curRunTime > 0)
                {
                    _curRunTime -= gameTime.ElapsedGameTime.Milliseconds;
                }
            }

            // This runs for any dog that reached here, whether or not it has an owner, and acts on
            // the flags set above.
            if (isMoving)
            {
                if (this._noJumpTime > 0)
                {
                    this._noJumpTime -= gameTime.ElapsedGameTime.Milliseconds;
                }

                // A second jump trigger: the dog jumps when the cooldown is over, it is on the
                // ground and _pressedSide is set.
                if (this._noJumpTime <= 0 && this._isOnGround && _pressedSide != null)
                {
                    this.Jump();
                    this._animationPlayer.TransitionToAnimation("jump", 0.15f);
                    this._noJumpTime = 500;
                }

                if (isRunning)
                {
                    if (_speed < _runSpeed)
                    {
                        // The speed rises by elapsed seconds per frame. From 0.39 to 1.0 takes
                        // about 0.61 s, and it is clamped at _runSpeed.
                        _speed += (gameTime.ElapsedGameTime.Milliseconds / 1000f);

                        if (_speed > _runSpeed)
                            _speed = _runSpeed;
                    }

                    this._animationPlayer.PlaySpeedMultiplier = 1.5f;
                    // The run animation starts only on the ground, so a jump animation is not cut
                    // short mid-air.
                    if (this._animationPlayer.CurrentAnimation != "run" && !this._animationPlayer.Transitioning && this._isOnGround)
                    {
                        this._animationPlayer.TransitionToAnimation("run", 0.25f);
                        this._curSitDelay = 0;
                    }
                }
                else
                {
                    if (_speed > _walkSpeed)
                    {
                        // The speed falls back toward _walkSpeed at the same rate and is clamped
                        // there.
                        _speed -= (gameTime.ElapsedGameTime.Milliseconds / 1000f);

                        if (_speed < _walkSpeed)
                            _speed = _walkSpeed;
                    }

                    this._animationPlayer.PlaySpeedMultiplier = 1.5f;
                    if (this._animationPlayer.CurrentAnimation != "walk" && !this._animationPlayer.Transitioning && this._isOnGround)
                    {
                        this._animationPlayer.TransitionToAnimation("walk", 0.25f);
                        this._curSitDelay = 0;
                    }
                }
            }
            else
            {
                // The idle time accumulates up to _sitDelay. Once it reaches 3000 ms the sit
                // animation is chosen below.
                if (this._curSitDelay < _sitDelay)
                {
                    this._curSitDelay += gameTime.ElapsedGameTime.Milliseconds;   //Sit after a certain amount of time of not moving.
                }

                if (this._curSitDelay >= _sitDelay)
                {
                    if (this._animationPlayer.CurrentAnimation != "sit" && !this._animationPlayer.Transitioning)
                    {
                        this._animationPlayer.TransitionToAnimation("sit", 0.55f);
                    }
                }
                else if (this._animationPlayer.CurrentAnimation != "stand" && !this._animationPlayer.Transitioning)
                {
                    // Leaving a jump blends to stand faster, in 0.15 s instead of 0.25 s.
                    if (this._animationPlayer.CurrentAnimation == "jump")
                    {
                        this._animationPlayer.TransitionToAnimation("stand", 0.15f);
                    }
                    else
                    {
                        this._animationPlayer.TransitionToAnimation("stand", 0.25f);
                    }
                    // Starting stand restarts the sit countdown, so sitting needs 3000 ms after
                    // stand begins.
                    this._curSitDelay = 0;
                }
            }

            _lastPos = new Vector2(this.X, this.Y);
        }

        /// <summary>
        /// Returns the nearest other mob in _curChunk.NearbyMobs that has positive health, lies
        /// within 500 units of this dog's center and is in line of sight, or null if there is none.
        /// Line of sight is only tested for candidates closer than the current best.
        /// </summary>
        private DynamicEntity FindTarget()
        {
            LivingEntity closestEntity = null;
            float closestDist = 0f;

            foreach (LivingEntity entity in _curChunk.NearbyMobs)
            {
                if (entity == this) { continue; }
                if (entity.Health <= 0) { continue; }
                if (GeomUtils.isWithin(
                        CurGlobalCenter.X, CurGlobalCenter.Y,
                        entity.CurGlobalCenter.X, entity.CurGlobalCenter.Y,
                        500f))
                {
                    float dist = GeomUtils.distance(
                        entity.CurGlobalCenter.X, entity.CurGlobalCenter.Y,
                        CurGlobalCenter.X, CurGlobalCenter.Y);

                    if (closestEntity == null || dist < closestDist)
                    {
                        if (_map.IsLineOfSight(CurGlobalCenter, entity.CurGlobalCenter))
                        {
                            closestEntity = entity;
                            closestDist = dist;
                        }
                    }
                }
            }

            return closestEntity;
        }

        /// <summary>
        /// Lets the attached equipment update itself with this dog as its host. With nothing
        /// equipped, this does nothing.
        /// </summary>
        private void UpdateEquipment(GameTime gameTime)
        {
            DogEquipment dogEquipment = this._currentDogEquipment;

            if (dogEquipment != null)
            {
                dogEquipment.UpdateAttached(gameTime, this);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The equipment is drawn after the dog's body, so it appears on top.
            base.Draw(spriteBatch, screenGameFieldPosition);

            DogEquipment dogEquipment = this._currentDogEquipment;

            if (dogEquipment != null)
            {
                dogEquipment.DrawAttached(spriteBatch, screenGameFieldPosition, this);
            }
        }

        /// <summary>
        /// Replaces any previous equipment. Passing null removes it, because Update and Draw both
        /// skip a null slot.
        /// </summary>
        public void Equip(String boneName, DogEquipment equipment)
        {
            this._boneNameEquipmentAttachedTo = boneName;
            this._currentDogEquipment = equipment;
        }
    }
}
