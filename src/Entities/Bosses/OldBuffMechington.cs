/*
 * A rigged boss entity whose Update runs the base entity update, then its AI, then animation
 * selection, and finally derives facing and isMoving from the movement flags. The AI acts only
 * while the global GameInput._allowPuncherAI flag is set. It walks right until its center reaches
 * GameInput._buffStopX, then stops and counts down a peck delay before switching to the peck
 * animation. CheckActionTime, PerformIdleAction and PerformAction provide a timed random wander
 * step and a networked jump.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Entities.StatusEffects;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Bosses {
    class OldBuffMechington : RiggedEntity {
        //ai variables
        AIState _aiState;
        /// <summary>
        /// Starts at 0, so the first CheckActionTime call returns true at once and picks the first
        /// random delay.
        /// </summary>
        int _curActionDelay;
        int _curActionTime;
        /// <summary>
        /// With these values a new delay is 500 + Next(500), which is 500 to 999 ms.
        /// </summary>
        int _minActionDelay = 500;
        int _randActionDelay = 500;

        /// <summary>
        /// Milliseconds left before the peck starts once the boss has stopped. Nothing here resets
        /// it, so after it reaches zero the peck is requested on every frame where it is not
        /// already current or transitioning.
        /// </summary>
        float _peckDelay = 500;

        public OldBuffMechington() : base(60, 240) {
            _livingEntityType = LivingEntityType.BUFFMECHINGTON;

            Name = "Buff Mechington";

            //Animations
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_WALK"));
            AddAnimation("jump", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_Jump"));
            AddAnimation("peckAttack", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_PECKER"));
            AddAnimation("jet", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_Jet"));


            StartAnimation("stand");


            _aiState = AIState.IDLE;
            // Update recomputes isMoving from MovingLeft and MovingRight every frame, so this
            // first value lasts only until the first update.
            isMoving = true;

            //Sprite from center
            _speed = 1f;
            _animationOffsetX += 30;
            _animationOffsetY += 96;
            findCorners();
            _jumpHeight = 10;

            BoundingRadiusRough = 800;

            this.LivingEntityType = LivingEntityType.BUFFMECHINGTON;
        }

        public override void Update(GameTime gameTime, Map map) {

            // HandleAnimations runs before isMoving is refreshed below, so the walk/stand choice
            // follows the movement flags from the previous frame.
            base.Update(gameTime, map);

            HandleAI(gameTime, map);
            HandleAnimations();

            //Hacked in Direction
            if(MovingLeft || MovingRight) {
                // If both flags are set, left wins. Left gives Direction -1 with isFlipped false,
                // and right gives Direction 1 with isFlipped true.
                if(MovingLeft) {
                    isMoving = true;
                    Direction = (-1);
                    isFlipped = false;
                } else {
                    isMoving = true;
                    Direction = 1;
                    isFlipped = true;
                }
            } else {
                isMoving = false;
            }


        }

        private void HandleAnimations() {
            // While peckAttack is current or any transition is running, this method changes
            // nothing. A peck therefore is never replaced by walk or stand from here.
            if (_animationPlayer.CurrentAnimation != "peckAttack" && !_animationPlayer.Transitioning) {
                if (isMoving) {
                    if (!_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation != "walk") {
                        _animationPlayer.TransitionToAnimation("walk", 0.2f);
                    }
                } else {
                    if (!_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation != "stand") {
                        _animationPlayer.TransitionToAnimation("stand", 0.2f);
                    }
                }
            }
        }

        protected override void HandleAI(GameTime gameTime, Map map) {
            // PooBrain skips all AI, so the movement flags keep whatever values they already have.
            if (PooBrain) return; //No fancy ai for u

            if (GameInput._allowPuncherAI) {
                // Keeps walking right while the center is left of the stop X. SendStateUpdate is
                // raised on every frame in both branches.
                if (CurGlobalCenter.X < GameInput._buffStopX) {
                    MovingRight = true;
                    MovingLeft = false;
                    SendStateUpdate = true;
                } else {
                    MovingRight = false;
                    MovingLeft = false;
                    SendStateUpdate = true;

                    // The countdown uses fractional TotalMilliseconds, so at 60 fps it drops about
                    // 16.7 per frame and reaches zero after about 30 frames.
                    _peckDelay -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                    if (_peckDelay <= 0 && _animationPlayer.CurrentAnimation != "peckAttack" && !_animationPlayer.Transitioning) {
                        _animationPlayer.TransitionToAnimation("peckAttack", 0.25f);
                    }
                }
            }

        }

        protected bool CheckActionTime(GameTime gameTime) {
            // Adds the Milliseconds component of the frame time, an int from 0 to 999. Example: at
            // 16 ms per frame with a delay of 700, the 44th call reaches 704 and returns true,
            // then resets to 0 with a new delay.
            _curActionTime += gameTime.ElapsedGameTime.Milliseconds;
            if(_curActionTime >= _curActionDelay) {
                _curActionDelay = _minActionDelay + MathUtils.random.Next(_randActionDelay);
                _curActionTime = 0;
                return true;
            } else {
                return false;
            }
        }

        protected void PerformIdleAction() {
            if(MathUtils.random.NextDouble() < 0.5) { //50% chance to stop moving
                // SendStateUpdate is raised only when the movement state actually changes, which
                // avoids an update when the chosen state is already active.
                if(MovingLeft || MovingRight) {
                    MovingLeft = false;
                    MovingRight = false;
                    SendStateUpdate = true;
                }
            } else if(MathUtils.random.NextDouble() < 0.5) { //25% chance to move left
                if(!MovingLeft) {
                    MovingLeft = true;
                    MovingRight = false;
                    SendStateUpdate = true;
                }
            } else { //25% move right
                if(!MovingRight) {
                    MovingRight = true;
                    MovingLeft = false;
                    SendStateUpdate = true;
                }
            }
        }

        protected void PerformAction(LivingEntityAction action) {
            // Only JUMP does anything: it jumps locally and then sends the action over the
            // network. Every other action is ignored.
            switch(action) {
                case LivingEntityAction.JUMP:
                    Jump();
                    NetworkSendAction(action);
                    break;
                default:
                    break;
            }
        }
    }
}
