/*
 * Drives a rigged mob that chases its Target. Each Update first runs the base update, then does
 * nothing more while the mob is dragged or flung with friction off, until it lands. Once
 * ActionDelay has run out, it faces the target, hops when the ground below falls away, walks or
 * runs toward the target, and starts a kick once within 20 units. The kick animation's "kick"
 * keyframe trigger then deals the damage and fires a dirt spray at the feet. Speed eases between
 * walk and run speed, and the stand, walk, run and jump animations follow the state chosen in the
 * same update.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities {
    class Duglette : RiggedEntity {
        /// <summary>
        /// Countdown in milliseconds, reloaded to _runTime (500) while the target is over 300 units
        /// away horizontally. Running only stops after the target is within 300 units and this
        /// timer has expired.
        /// </summary>
        private int _curRunTime;
        /// <summary>
        /// Cooldown in milliseconds between jumps, set to 500 after each jump. It only counts down
        /// while the mob is moving.
        /// </summary>
        private int _noJumpTime;

        private float _runSpeed = 1f;
        private float _walkSpeed = 0.35f;
        private int _runTime = 500;

        /// <summary>
        /// Position recorded at each grounded gap check. A gap jump only fires after the mob has
        /// moved more than 0.3 from it, so a mob standing still at an edge does not jump every
        /// frame.
        /// </summary>
        private Vector2 _lastJumpPos = new Vector2(0, 0);
        private Vector2 _lastPos = new Vector2(0, 0);
        
        private ParticleEffect _kickParticle;

        public Duglette() : base(30, 40) {


            _livingEntityType = LivingEntityType.DUGLETTE;
            Name = "Duglette";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_walk"));
            AddAnimation("run", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_run"));
            AddAnimation("jump", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_jump"));
            AddAnimation("kick", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_kickobject"));
            AddAnimation("underground", ContentHandler.GetAnimation("Animations/Mobs/Duglette/duglette_underground"));

            StartAnimation("stand");

            _speed = _walkSpeed;
            _jumpHeight = 6;

            _animationOffsetX += 15;
            _animationOffsetY += 11;

            EyeOffset = new Vector2(Width / 2, Height / 2 - 20);

            ViewRange = 1000;

            // The effect is registered with ParticleHandler once, and every later kick re-triggers
            // this same instance.
            _kickParticle = ContentHandler.getParticleEffect("ParticleEffects/dirt_spray");
            ParticleHandler.AddEffect(_kickParticle);
        }

        /// <summary>
        /// The hit lands when the kick animation reaches its keyframe, not when Update starts the
        /// kick, and it goes to whatever Target is at that moment. A target that is not a
        /// LivingEntity takes no damage, but the dust still sprays.
        /// </summary>
        protected override void KeyframeTriggerEvent(Object sender, KeyframeTriggerEventArgs e) {
            if (e.TriggerString == "kick") {

                if (Target is LivingEntity) {
                    LivingEntity le = Target as LivingEntity;

                    le.DealDamage(100, this);
                    
                }
                //Trigger the particle
                _kickParticle.Trigger(new Vector2(X + (Width / 2), Y + Height));
            }
        }

        public override void Update(GameTime gameTime, Map map) {
            base.Update(gameTime, map);

            // While dragged or flying, the mob faces along its horizontal velocity (zero velocity
            // keeps the last facing), shows the jump animation and is not treated as moving.
            if (_beingDragged || _ignoreFriction) {
                if (VelX > 0) {
                    Direction = 1;
                    isFlipped = true;
                }
                else if (VelX < 0) {
                    Direction = -1;
                    isFlipped = false;
                }

                if (_animationPlayer.CurrentAnimation != "jump" && !_animationPlayer.Transitioning) {
                    _animationPlayer.TransitionToAnimation("jump", 0.5f);
                }

                this.isMoving = false;
            }

            if (_beingDragged) {
                return;
            }

            // Touching the ground restores friction, so a flung mob resumes the chase on its first
            // grounded update.
            if (isOnGround()) {
                _ignoreFriction = false;
            }

            if (_ignoreFriction) {
                return;
            }

            if (Target != null && ActionDelay <= 0) {
                int dugX = (int)(X + (Width / 2));
                int dugY = (int)(Y + (Height / 2));

                // The target point is the target's centre shifted by half its animation offset,
                // matching how this mob's own foot tile is offset below.
                int targetX = (int)(Target.X + (Target.Width / 2) + Target._animationOffsetX / 2);
                int targetY = (int)(Target.Y + (Target.Height / 2) + Target._animationOffsetY /2);

                // When both x values are equal, the mob faces left.
                if (dugX < targetX) {
                    Direction = 1;
                    isFlipped = true;
                }
                else {
                    Direction = -1;
                    isFlipped = false;
                }

                //Figure out if there is a clear gap between us
                bool targetGap = false;
                bool needJump = false;

                // Probes the tile under the body centre, 20 pixels below the feet. An empty tile
                // there sets targetGap; that tile and the one under it both empty set needJump,
                // meaning a drop of at least two tiles.
                int bTileX = (int)(X + Width / 2 - _animationOffsetX / 2) / Map.TILE_WIDTH;
                int bTileY = (int)((Y + Height + 20) - _animationOffsetY / 2) / Map.TILE_HEIGHT;

                if (map.GetTileUnsafe(bTileX, bTileY) == null) {
                    targetGap = true;
                }

                if (map.GetTileUnsafe(bTileX, bTileY) == null && map.GetTileUnsafe(bTileX, bTileY + 1) == null) {
                    needJump = true;
                }

                if (needJump && _isOnGround) {

                    // _lastJumpPos is refreshed on every grounded check, whether or not a jump
                    // fires, so the distance compares against the previous frame's position.
                    float jumpDistAway = GeomUtils.distance(X, Y, _lastJumpPos.X, _lastJumpPos.Y);

                    if (jumpDistAway > 0.3f) {
                        _lastJumpPos = new Vector2(X, Y);

                        Jump();
                        _animationPlayer.TransitionToAnimation("jump", 0.15f);
                        _noJumpTime = 500;
                    }
                    _lastJumpPos = new Vector2(X, Y);
                }

                //Figure out if we need to move closer to the target
                float distanceX = GeomUtils.distance(dugX, 0, targetX, 0);

                // Beyond 20 units horizontally the mob just closes in. Within that range, it kicks
                // only if the full 2D distance is also 20 or less.
                if (distanceX > 20) {
                    isMoving = true;
                }
                else {
                    //Figure out if we've reached the target
                    float distance = GeomUtils.distance(dugX, dugY, targetX, targetY);

                    if (distance <= 20) {
                        isMoving = false;

                        //Inflict some damage
                        ActionDelay = 1000;
                        // ActionDelay of 1000 keeps this whole targeting block skipped until the
                        // delay has run out. Meanwhile the kick animation plays and its keyframe
                        // applies the damage.
                        _animationPlayer.TransitionToAnimation("kick", 0.15f);

                        if (!targetGap) {
                            //Don't move for a bit
                            isMoving = false;
                        }
                    }
                    else {
                        // The target is close horizontally but farther than 20 in total, for
                        // example above or below. The mob keeps moving and re-checks after a 100
                        // delay.
                        ActionDelay = 100;
                        isMoving = true;
                    }
                }

                //Figure out if we need to run or not
                if (distanceX > 300) {
                    // Every update beyond 300 units reloads the timer, so running lasts until 500
                    // ms after the target comes closer.
                    isRunning = true;
                    _curRunTime = _runTime;
                }
                else {
                    if (_curRunTime <= 0) {
                        isRunning = false;
                    }
                }

                if (_curRunTime > 0) {
                    _curRunTime -= gameTime.ElapsedGameTime.Milliseconds;
                }
            }

            if (isMoving) {
                if (_noJumpTime > 0) {
                    _noJumpTime -= gameTime.ElapsedGameTime.Milliseconds;
                }

                // When moving, on the ground, off cooldown and with _pressedSide set, the mob
                // jumps and starts a new 500 ms cooldown.
                if (_noJumpTime <= 0 && _isOnGround && _pressedSide != null) {
                    Jump();
                    _animationPlayer.TransitionToAnimation("jump", 0.15f);
                    _noJumpTime = 500;
                }

                if (isRunning) {
                    if (_speed < _runSpeed) {
                        // Speed rises by 1 per second up to _runSpeed, so going from 0.35 to 1
                        // takes 0.65 s. The walk branch falls at 2 per second, taking 1 back to
                        // 0.35 in 0.325 s.
                        _speed += gameTime.ElapsedGameTime.Milliseconds / 1000f;

                        if (_speed > _runSpeed) {
                            _speed = _runSpeed;
                        }
                    }

                    _animationPlayer.PlaySpeedMultiplier = 1;
                    // The animation only switches while grounded and not mid-transition, so a jump
                    // pose is kept in the air.
                    if (_animationPlayer.CurrentAnimation != "run" && !_animationPlayer.Transitioning && _isOnGround) {
                        _animationPlayer.TransitionToAnimation("run", 0.25f);
                    }
                }
                else {
                    if (_speed > _walkSpeed) {
                        _speed -= (gameTime.ElapsedGameTime.Milliseconds / 1000f) * 2;

                        if (_speed < _walkSpeed) {
                            _speed = _walkSpeed;
                        }
                    }

                    _animationPlayer.PlaySpeedMultiplier = 1;

                    if (_animationPlayer.CurrentAnimation != "walk" && !_animationPlayer.Transitioning && _isOnGround) {
                        _animationPlayer.TransitionToAnimation("walk", 0.25f);
                    }
                }
            }
            else {
                // A playing kick is left alone so it can reach its damage keyframe. A jump blends
                // to stand faster (0.15) than other animations (0.25).
                if (_animationPlayer.CurrentAnimation != "stand" && _animationPlayer.CurrentAnimation != "kick" && !_animationPlayer.Transitioning) {
                    if (_animationPlayer.CurrentAnimation == "jump") {
                        _animationPlayer.TransitionToAnimation("stand", 0.15f);
                    }
                    else { 
                        _animationPlayer.TransitionToAnimation("stand", 0.25f);
                    }
                }
            }

            _lastPos = new Vector2(X, Y);
        }
    }
}
