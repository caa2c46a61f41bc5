/*
 * Drives a ground mob that wanders, chases visible players, bites them up close and, from a middle
 * distance with solid ground behind it, roots itself in place to spray acid particles. Update runs
 * the base entity logic first. When PooBrain is false, it then runs a timed target search and a
 * three-state AI (IDLE, ANGRY, DEPLOYED) that picks its actions through PerformAction, which also
 * sends each action out. Copies built by NetworkDeserializeSpitter have PooBrain set, so they skip
 * the AI and replay received actions through the same PerformAction, with a shared random seed so
 * the acid particles match. Animation keyframe triggers feed back into the AI: they end melee
 * attacks, open the bite hit window and mark deployment complete, and a "persistent" animation
 * resumes after one-off animations.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.StatusEffects;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Particles;
using SpaceGame.Utils;
using Lidgren.Network;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Besides the base RiggedMob state, the class tracks _aiState, which selects the UpdateAI_
    /// method that runs each tick and changes only in PerformAction's STATE_CHANGE_ANGRY,
    /// STATE_CHANGE_IDLE and DEPLOY cases. It also keeps two kinds of animation: the persistent one
    /// (stand, walk or deploy), and one-off ones (melee, spit, a turning stand, jump) after which
    /// ContinuePersistentAnimation goes back to the persistent one.
    /// </summary>
    class Spitter : RiggedMob
    {
        // For AI
        private AIState _aiState = AIState.IDLE;
        private bool _deployed = false; // True if the spitter is done with the deploy animation
        /// <summary>
        /// Milliseconds spent in the DEPLOYED state; DEPLOY resets it to zero and it counts up only
        /// until it reaches MIN_DEPLOYED_TIME.
        /// </summary>
        private int _curDeployedTime = 0;
        /// <summary>
        /// Milliseconds gathered toward the next spit while deployed and in spitting range; it is
        /// set to SPIT_DELAY when the deploy animation finishes, so the first spit comes on the
        /// next eligible tick.
        /// </summary>
        private int _curSpitTime = 0;
        private int _curCheckForTargetTime = 0; // Time since last check for target
        /// <summary>
        /// CheckForTarget adds CHECK_FOR_TARGET_TIME to this on each check that sees no player
        /// while a target is held.
        /// </summary>
        private int _curLostTargetTime = 0;

        /// <summary>
        /// Least time a deployed spitter stays deployed before distance alone can make it undeploy;
        /// a bite at close range is not held back by it.
        /// </summary>
        private static int MIN_DEPLOYED_TIME = 1000;
        /// <summary>
        /// Milliseconds between spits while deployed and in range.
        /// </summary>
        private static int SPIT_DELAY = 1500;
        /// <summary>
        /// Upper edge of the band (above 250, measured between box centres) in which the spitter
        /// deploys and spits; beyond it, the spitter walks toward the target or undeploys.
        /// </summary>
        private static float DEPLOY_RANGE = 400f;
        /// <summary>
        /// Milliseconds between runs of CheckForTarget.
        /// </summary>
        private static int CHECK_FOR_TARGET_TIME = 500;
        private static int MAX_LOST_TARGET_TIME = 2000; // Time in ms since last seeing the target before losing him

        // For persistent animation (such as walk, stand, or deploy)
        private string _persistentAnimation = null; // This is the animation that should play after an action is done
        /// <summary>
        /// Play speed and transition time stored with the persistent animation, so
        /// ContinuePersistentAnimation can restart it as it was requested; the two STATE_CHANGE
        /// actions rewrite the speed when the persistent animation is walk.
        /// </summary>
        private float _persistentAnimationSpeedMultiplier = 1f;
        private float _persistentAnimationTransitionTime = 0f;

        /// <summary>
        /// True from ATTACK_LEFT/RIGHT until the melee animation completes. While it is set,
        /// UpdateAI_Angry starts nothing new, and UpdateAI_Deployed neither bites, turns nor spits,
        /// though it may still undeploy in the 100 to 250 band.
        /// </summary>
        private bool _meleeAttacking = false;
        /// <summary>
        /// These three fields hold a turn made while deployed. The new Direction and isFlipped are
        /// stored here and applied by UpdateAll only once the blend into "stand" has finished;
        /// UpdateAI_Deployed does nothing while _turning is set.
        /// </summary>
        private bool _turning = false;
        private int _turningDirection = 0;
        private bool _turningFlipped = false;

        private int _lastSpitSeed; // Used by network mode spitter animation to sync the random spit particle positions

        // Collision point positions for the claws on the animation keyframe
        private List<BoneCollisionPoint> _boneCollisionPoints = new List<BoneCollisionPoint>();

        /// <summary>
        /// Bite hit window: the "enableCollisions" keyframe trigger opens it, and either the first
        /// hit or the end of the melee animation closes it.
        /// </summary>
        private bool _enableCollisions = false;

        /// <summary>
        /// _walkSpeed and _angryWalkSpeed are given to Speed on entering IDLE and ANGRY.
        /// </summary>
        float _walkSpeed = 0.15f;
        float _angryWalkSpeed = 1.2f;
        float _destSpeed = 0.15f;

        /// <summary>
        /// Play speed for every animation except walk in the ANGRY state, which uses
        /// _angrySpeedMultiplier.
        /// </summary>
        float _defaultAnimationSpeedMultiplier = 1f;
        float _angrySpeedMultiplier = 3.5f;

        /// <summary>
        /// Last action passed to PerformAction; this is what NetworkSerializeCurrentAction writes.
        /// </summary>
        SpitterAction _curAction = SpitterAction.STAND;
        private int _blockFlinchTime = 1000; // In ms, how long to wait before flinching again
        private int _blockFlinchTimeRemaining = 0;

        Vector2 _lastJumpPos = new Vector2(0, 0);
        int _noJumpTime = 0;
        bool _jumped = false;

        /// <summary>
        /// Idle timer: time since the last idle decision, and the random length of the current one.
        /// The delay starts at 0, so the first idle tick decides at once.
        /// </summary>
        int _nextActionTime = 0;
        int _nextActionDelay = 0;

        /// <summary>
        /// Both spit particle groups blend from these start values to the end colour and scale
        /// while fading out.
        /// </summary>
        Color _spitStartColor = new Color(1, 0.5f, 1);
        Color _spitEndColor = new Color(0.35f, 0, 0.75f);
        Vector2 _spitStartScale = new Vector2(0.07f, 0.07f);
        Vector2 _spitEndScale = new Vector2(0.05f, 0.05f);

        /// <summary>
        /// Colour passed to the base blood spray in place of its default.
        /// </summary>
        Color _purpleBlood = new Color(204, 102, 204);

        /// <summary>
        /// Registers every animation name the class plays and starts standing with isFlipped true,
        /// the right-facing pose that WALK_RIGHT and ATTACK_RIGHT also set.
        /// </summary>
        public Spitter() :
            base(40, 116, 10)
        {
            _livingEntityType = LivingEntityType.SPITTER;
            Name = "Spitter";

            // Standard animations
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_walk"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_death"));
            AddAnimation("jump", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_jump"));
            AddAnimation("land", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_land"));
            AddAnimation("flinch", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_flinch"));
            AddAnimation("melee", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_melee"));
            AddAnimation("deploy", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_deploy"));
            AddAnimation("spit", ContentHandler.GetAnimation("Animations/Mobs/Spitter/spitter_spit"));

            StartAnimation("stand");
            _speed = _walkSpeed;
            _destSpeed = _speed;
            _jumpHeight = 10;

            _animationOffsetX += 20;
            _animationOffsetY += 45;

            // Eye point 35 above the box centre. It is the origin for line-of-sight rays and the
            // reference for left/right decisions about the target.
            this.EyeOffset = new Vector2((float)(Width / 2), (float)(Height / 2) - 35);
            MaxHealth = 80f;
            isFlipped = true;
            BoundingRadiusRough = 100;

            ViewRange = 1600f;

            // Four bite points in all: each front foot bone is listed twice, once with offset
            // (-40, 35) and once at its origin, so two points along each foot are tested by
            // HandleMeleeAttacks.
            BoneCollisionPoint bcp;
            bcp = new BoneCollisionPoint();
            bcp.BoneName = "spitter_frontfoot";

            bcp.CollisionPointTextureOffset = new Vector2(-40, 35);
            _boneCollisionPoints.Add(bcp);

            bcp = new BoneCollisionPoint();
            bcp.BoneName = "spitter_frontfoot_back";
            bcp.CollisionPointTextureOffset = new Vector2(-40, 35);
            _boneCollisionPoints.Add(bcp);

            bcp = new BoneCollisionPoint();
            bcp.BoneName = "spitter_frontfoot";
            bcp.CollisionPointTextureOffset = new Vector2(0, 0);
            _boneCollisionPoints.Add(bcp);

            bcp = new BoneCollisionPoint();
            bcp.BoneName = "spitter_frontfoot_back";
            bcp.CollisionPointTextureOffset = new Vector2(0, 0);
            _boneCollisionPoints.Add(bcp);
        }

        /// <summary>
        /// Reacts to trigger strings placed in the animations. "animationComplete" wraps up melee,
        /// deploy and other one-off animations; "enableCollisions" opens the bite window; "spit"
        /// emits the acid.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            base.KeyframeTriggerEvent(sender, e);

            if (e.TriggerString == "animationComplete")
            {
                if (_animationPlayer.CurrentAnimation == "melee")
                {
                    _meleeAttacking = false;
                    _enableCollisions = false;
                }
                // Spitting is allowed only once deploy has finished; UpdateAll clears _deployed
                // again when another animation takes over.
                if (_animationPlayer.CurrentAnimation == "deploy")
                {
                    _deployed = true;
                    _curSpitTime = SPIT_DELAY; // Start it close to the spit time so it is a quick first spit
                }
                // A finished spit returns here without going back to the persistent animation.
                if (_animationPlayer.CurrentAnimation == "spit")
                {
                    return;
                }
                else if (_animationPlayer.CurrentAnimation != _persistentAnimation)
                {
                    // Lastly check for idle animations and continue them
                    ContinuePersistentAnimation();
                }
            }
            else if (e.TriggerString == "enableCollisions")
            {
                _enableCollisions = true;
            }
            else if (e.TriggerString == "spit")
            {
                // Random seed
                Random r = new Random(_lastSpitSeed);

                // Spit out acid

                Vector2 start = ConvertLocalBonePosToWorldPos("spitter_mandible", new Vector2(-16, 0));

                // flip is +1 when facing right (isFlipped) and -1 when facing left; it gives the
                // horizontal sign of every particle velocity.
                float flip = -1f;
                if (isFlipped)
                    flip = 1f;

                // r is seeded with _lastSpitSeed, so every machine draws the same numbers in the
                // same order. The acting spitter picks that seed in PerformAction, and network
                // copies receive it with the SPIT action. minSpit is a base horizontal speed
                // between 10 and 30.
                float minSpit = (float)(r.NextDouble() * 20 + 10);
                int spitParticles = 10;

                for (int i = 0; i < spitParticles; i++)
                {
                    // Fast group of ten: horizontal speed from minSpit to minSpit+2 (for minSpit
                    // 20, between 20 and 22), vertical speed between -3 and 0, and a start scale
                    // of 0 to 2 times _spitStartScale.
                    SpitterSpitParticle ssp = new SpitterSpitParticle(this, start, new Vector2(flip * (float)(minSpit + (r.NextDouble() * 2)), (float)(r.NextDouble() * 3 - 3)), 3000);
                    ssp.DoLerpScale = true;
                    ssp.StartScale = _spitStartScale * (float)r.NextDouble() * 2; ;
                    ssp.EndScale = _spitEndScale;
                    ssp.DoLerpColor = true;
                    ssp.StartColor = _spitStartColor;
                    ssp.EndColor = _spitEndColor;
                    ssp.ColorLerpMultiplier = 5f;
                    ssp.DoLerpAlpha = true;
                    ssp.StartAlpha = 1f;
                    ssp.EndAlpha = 0f;

                    // Each particle goes into the map's manual particle list and is given this
                    // spitter.
                    GetMap().ManualParticles.Add(ssp);
                }

                spitParticles = 20;

                for (int i = 0; i < spitParticles; i++)
                {
                    // Slow group of twenty: horizontal speed 3 to 13 with the same vertical range,
                    // a smaller start scale (0 to half of _spitStartScale) and a colour blend
                    // multiplier of 2 instead of 5.
                    SpitterSpitParticle ssp = new SpitterSpitParticle(this, start, new Vector2(flip * (float)(r.NextDouble() * 10 + 3), (float)(r.NextDouble() * 3 - 3)), 1000);
                    ssp.DoLerpScale = true;
                    ssp.StartScale = _spitStartScale * (float)r.NextDouble() / 2; ;
                    ssp.EndScale = _spitEndScale;
                    ssp.DoLerpColor = true;
                    ssp.StartColor = _spitStartColor;
                    ssp.EndColor = _spitEndColor;
                    ssp.ColorLerpMultiplier = 2f;
                    ssp.DoLerpAlpha = true;
                    ssp.StartAlpha = 1f;
                    ssp.EndAlpha = 0f;

                    GetMap().ManualParticles.Add(ssp);
                }

                // Particle effects
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/crawler_blood_spray").Trigger(start);
            }
        }

        /// <summary>
        /// The base update runs first even while dying; after that, a dying spitter gets no AI,
        /// jump or bite handling.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            if (Dying)
                return;

            // PooBrain copies run no AI; their actions arrive through
            // NetworkDeserializeCurrentAction.
            if (!PooBrain)
                UpdateWithAI(gameTime, map);
            else
                UpdatePooBrain(gameTime, map);

            // UpdateAll runs for both kinds, so animation bookkeeping, jumps and bite hits are
            // processed on every copy.
            UpdateAll(gameTime, map);
        }

        /// <summary>
        /// Runs the periodic target search, raises the state to ANGRY when a target appears, then
        /// calls the handler for the current state.
        /// </summary>
        private void UpdateWithAI(GameTime gameTime, Map map)
        {
            // When _allowPuncherAI is set it overrides everything: the spitter is forced into
            // ANGRY and kept walking left, and no target search or state handler runs.
            if (GameInput._allowPuncherAI)
            {
                if (_aiState != AIState.ANGRY)
                    PerformAction(SpitterAction.STATE_CHANGE_ANGRY);

                if (_curAction != SpitterAction.WALK_LEFT)
                    PerformAction(SpitterAction.WALK_LEFT);

                return;
            }

            // Only check for target every so often
            _curCheckForTargetTime += gameTime.ElapsedGameTime.Milliseconds;
            // The target search runs only once the gathered time reaches CHECK_FOR_TARGET_TIME.
            if (_curCheckForTargetTime >= CHECK_FOR_TARGET_TIME)
            {
                _curCheckForTargetTime = CHECK_FOR_TARGET_TIME - _curCheckForTargetTime;
                CheckForTarget(map);

                // A target only switches IDLE to ANGRY; DEPLOYED is left as it is, so a deployed
                // spitter keeps spitting.
                if (Target != null && _aiState != AIState.ANGRY && _aiState != AIState.DEPLOYED)
                    PerformAction(SpitterAction.STATE_CHANGE_ANGRY);
            }

            // Only one state handler runs per tick.
            switch (_aiState)
            {
                case AIState.IDLE:
                    UpdateAI_Idle(gameTime, map); break;
                case AIState.ANGRY:
                    UpdateAI_Angry(gameTime, map); break;
                case AIState.DEPLOYED:
                    UpdateAI_Deployed(gameTime, map); break;
            }

            UpdateAction(map);
        }

        /// <summary>
        /// Each time the chosen delay runs out, picks a new idle action. There is a 35% chance to
        /// stand for 1000 to 1999 ms; otherwise it walks left or right with even odds for 2000 to
        /// 3999 ms (Random.Next excludes its upper bound).
        /// </summary>
        private void UpdateAI_Idle(GameTime gameTime, Map map)
        {
            // idle AI is basically just a lazy slow walk around
            _nextActionTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_nextActionTime >= _nextActionDelay)
            {
                // Reset to zero instead of subtracting the delay, so any overshoot is dropped.
                _nextActionTime = 0;

                double r = MathUtils.random.NextDouble();
                if (r < 0.35)
                {
                    PerformAction(SpitterAction.STAND);
                    _nextActionDelay = MathUtils.random.Next(1000, 2000);
                }
                else
                {
                    r = MathUtils.random.NextDouble();

                    if (r < 0.5)
                    {
                        PerformAction(SpitterAction.WALK_LEFT);
                        _nextActionDelay = MathUtils.random.Next(2000, 4000);
                    }
                    else
                    {
                        PerformAction(SpitterAction.WALK_RIGHT);
                        _nextActionDelay = MathUtils.random.Next(2000, 4000);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses by centre distance d. Under 100 it bites toward the target. Between 250 and
        /// DEPLOY_RANGE it faces the target and deploys if there is ground behind it. Otherwise it
        /// walks toward the target. Nothing happens while airborne.
        /// </summary>
        private void UpdateAI_Angry(GameTime gameTime, Map map)
        {
            if (!_isOnGround) // Wait till it lands
                return;

            if (Target != null)
            {
                // d is measured between box centres; aimXOffset lets the left/right tests compare
                // the target's eye X with this spitter's eye X.
                float d = GeomUtils.distance(X+Width/2, Y+Height/2, Target.X+Target.Width/2, Target.Y+Target.Height/2);

                float aimXOffset = 0;
                if (Target is LivingEntity)
                {
                    LivingEntity target = Target as LivingEntity;
                    aimXOffset = target.EyeOffset.X;
                }

                if (d < 100) // Close-range
                {
                    if (!_meleeAttacking)
                    {
                        // Example: a target eye X of 520 against an own eye X of 480 gives
                        // ATTACK_RIGHT; no new attack starts until _meleeAttacking clears.
                        if (Target.X + aimXOffset > X + EyeOffset.X) // Target is right
                            PerformAction(SpitterAction.ATTACK_RIGHT);
                        else // Target is left
                            PerformAction(SpitterAction.ATTACK_LEFT);
                    }
                }
                else if (!_meleeAttacking && d < DEPLOY_RANGE && d > 250) // Medium - long range
                {
                    // Facing is set directly here, before the ledge test, so the test looks at the
                    // side away from the target.
                    if (Target.CurGlobalCenter.X < CurGlobalCenter.X)
                        isFlipped = false;
                    else
                        isFlipped = true;

                    // Only deploy if theres a ledge to stand on behind me
                    Vector2 check;
                    // Behind means 30 past the left edge when facing right, or 30 past the right
                    // edge when facing left, and in both cases 16 below the feet.
                    if (isFlipped)
                        check = new Vector2(X - 30, Y + Height + 16);
                    else
                        check = new Vector2(X + Width + 30, Y + Height + 16);

                    // Pixel position to tile column and row by floor division.
                    int checkCol = (int)Math.Floor((double)(check.X / Map.TILE_WIDTH));
                    int checkRow = (int)Math.Floor((double)(check.Y / Map.TILE_HEIGHT));

                    // if tile is solid, deploy
                    if (!map.IsTileWalkable(checkCol, checkRow))
                    {
                        // With no solid tile there, the spitter neither deploys nor walks this
                        // tick.
                        PerformAction(SpitterAction.DEPLOY);
                    }
                }
                else if (!_meleeAttacking) // Long range
                {
                    // A walk is sent again only if the direction is wrong or the spitter has
                    // stopped, so the walk animation is not restarted every tick.
                    if (Target.X + aimXOffset > X + EyeOffset.X)
                    {
                        if (Direction != 1 || !isMoving)
                            PerformAction(SpitterAction.WALK_RIGHT);
                    }
                    else
                    {
                        if (Direction != -1 || !isMoving)
                            PerformAction(SpitterAction.WALK_LEFT);
                    }
                }
            }

            // Reached only while on the ground, because of the early return above; a null target
            // sends the state back to IDLE.
            if (Target == null)
                PerformAction(SpitterAction.STATE_CHANGE_IDLE);
        }

        /// <summary>
        /// Distance bands while deployed. Under 100 it bites. From 100 to 250, and beyond
        /// DEPLOY_RANGE, it undeploys to ANGRY once MIN_DEPLOYED_TIME has passed. Between 250 and
        /// DEPLOY_RANGE it turns to face the target and spits on a timer.
        /// </summary>
        private void UpdateAI_Deployed(GameTime gameTime, Map map)
        {
            // A turn in progress pauses this whole handler, including the deployed-time count and
            // the null-target check.
            if (_turning)
                return;

            if (Target != null)
            {
                float aimXOffset = 0;
                LivingEntity target;
                if (Target is LivingEntity)
                {
                    target = Target as LivingEntity;
                    aimXOffset = target.EyeOffset.X;
                }

                float d = GeomUtils.distance(X + Width / 2, Y + Height / 2, Target.X + Target.Width / 2, Target.Y + Target.Height / 2);

                if (d < 100) // Close-range
                {
                    if (!_meleeAttacking)
                    {
                        if (Target.X + aimXOffset > X + EyeOffset.X) // Target is right
                            PerformAction(SpitterAction.ATTACK_RIGHT);
                        else // Target is left
                            PerformAction(SpitterAction.ATTACK_LEFT);
                    }
                }
                else if (d < 250) // Medium -- un-deploy and get closer
                {
                    // Undeploying is just a state change to ANGRY; on later ticks UpdateAI_Angry
                    // walks toward or bites the target.
                    if (_curDeployedTime >= MIN_DEPLOYED_TIME)
                        PerformAction(SpitterAction.STATE_CHANGE_ANGRY);
                }
                else if (!_meleeAttacking && d > DEPLOY_RANGE) // Long range -- un-deploy and run to target
                {
                    if (_curDeployedTime >= MIN_DEPLOYED_TIME)
                        PerformAction(SpitterAction.STATE_CHANGE_ANGRY);
                }
                else if(!_meleeAttacking) // Medium - long range
                {
                    // Face the target
                    if (Target.X + aimXOffset > X + EyeOffset.X)
                    {
                        // A turn is started only when Direction disagrees with the target's side;
                        // Direction itself changes when UpdateAll finishes the turn.
                        if (Direction != 1)
                            PerformAction(SpitterAction.DEPLOYED_FACE_RIGHT);
                    }
                    else
                    {
                        if (Direction != -1)
                            PerformAction(SpitterAction.DEPLOYED_FACE_LEFT);
                    }

                    // Only spit if deployed
                    if (_deployed)
                    {
                        // The spit timer runs only while _deployed is true. Example: once deploy
                        // completes, _curSpitTime is 1500, so the first spit fires on the next
                        // tick here and then every 1500 ms.
                        _curSpitTime += gameTime.ElapsedGameTime.Milliseconds;
                        if (_curSpitTime >= SPIT_DELAY)
                        {
                            _curSpitTime = 0;
                            PerformAction(SpitterAction.SPIT);
                        }
                    }
                }
            }

            // Counting stops at the threshold, so the value stays bounded.
            if (_curDeployedTime < MIN_DEPLOYED_TIME)
                _curDeployedTime += gameTime.ElapsedGameTime.Milliseconds;

            // A null target sends the state to IDLE; the idle handler then picks stand or walk,
            // after which UpdateAll clears _deployed.
            if (Target == null)
                PerformAction(SpitterAction.STATE_CHANGE_IDLE);
        }

        private void UpdatePooBrain(GameTime gameTime, Map map)
        {

        }

        public void UpdateAction(Map map)
        {
        }
        
        /// <summary>
        /// Per-tick bookkeeping for all copies. Each animation check waits until the player has
        /// stopped blending, so it acts on a settled animation.
        /// </summary>
        private void UpdateAll(GameTime gameTime, Map map)
        {
            // A jump animation gives way to the persistent animation once the spitter is back on
            // the ground.
            if (!_animationPlayer.Transitioning && _isOnGround && _animationPlayer.CurrentAnimation == "jump")
            {
                ContinuePersistentAnimation();
            }

            if (!_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation == "flinch")
            {
                ContinuePersistentAnimation();
            }

            // Finishes a turn made while deployed: once the blend into "stand" has settled, the
            // stored direction and flip are applied and the persistent animation resumes.
            if (!_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation == "stand" && _turning)
            {
                _turning = false;
                Direction = _turningDirection;
                isFlipped = _turningFlipped;
                ContinuePersistentAnimation();
            }

            // Jump over obstacles
            CheckForJumpOverObstacle(gameTime, map);
            CheckForJumpOverHole(map, 2);

            // Any settled animation other than deploy or spit means the spitter is no longer set
            // up to spit, so the deploy animation must complete again before the next spit.
            if (!_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation != "deploy" && _animationPlayer.CurrentAnimation != "spit")
                _deployed = false;

            HandleMeleeAttacks(map);
        }

        /// <summary>
        /// Jumps when the base entity reports a pressed side while walking on the ground, then
        /// blocks further obstacle jumps for 500 ms. The cooldown counts down even while standing
        /// or airborne, because it is checked before the early return.
        /// </summary>
        private void CheckForJumpOverObstacle(GameTime gameTime, Map map)
        {
            if (_noJumpTime > 0)
                _noJumpTime -= gameTime.ElapsedGameTime.Milliseconds;

            if (!_isOnGround || !isMoving) return;

            if (_noJumpTime <= 0 && _isOnGround && _pressedSide != null)
            {
                Jump();
                _animationPlayer.PlaySpeedMultiplier = _defaultAnimationSpeedMultiplier;
                _animationPlayer.TransitionToAnimation("jump", 0.15f);
                _noJumpTime = 500;
            }
        }

        /// <summary>
        /// Spots a gap under the spitter's centre and jumps only if every column across its width,
        /// in the facing direction, has checkDepth open tiles starting at the sampled row.
        /// </summary>
        private void CheckForJumpOverHole(Map map, int checkDepth)
        {
            if (!_isOnGround || !isMoving) // Only while walking on the ground
                return;
            // Sample point half a tile below the feet at the horizontal centre; a walkable tile
            // there means there is no ground directly underneath.
            Vector2 checkForGround = new Vector2(X + Width / 2, Y + Height + Map.TILE_HEIGHT / 2);

            int col = (int)Math.Floor((double)(checkForGround.X / Map.TILE_WIDTH));
            int row = (int)Math.Floor((double)(checkForGround.Y / Map.TILE_HEIGHT));

            if (map.IsTileWalkable(col, row))
            {
                // Example: with a tile width of 32 and a Width of 40, checkRange is 2, so the
                // centre column and the next one ahead are tested, each for rows row to
                // row+checkDepth-1.
                int checkRange = (int)Math.Ceiling((double)((float)Width / (float)Map.TILE_WIDTH));
                int checkCheckDepth = checkDepth;
                bool gotBottom = true;
                int checkChecked;
                int checkCheckRow;
                for (int i = 0; i < checkRange; i++)
                {
                    // isFlipped means facing right, so higher column numbers are ahead.
                    if (isFlipped)
                        checkChecked = col + i;
                    else
                        checkChecked = col - i;

                    for (int j = 0; j < checkCheckDepth; j++)
                    {
                        checkCheckRow = row + j;
                        if (!map.IsTileWalkable(checkChecked, checkCheckRow))
                        {
                            // Any solid tile inside the scanned block cancels the jump.
                            gotBottom = false;
                            break;
                        }
                    }
                    if (!gotBottom)
                        break;
                }
                // Unlike obstacle jumps there is no cooldown here; the test repeats every tick
                // while the spitter is on the ground and moving.
                if (gotBottom)
                {
                    Jump();
                    _animationPlayer.PlaySpeedMultiplier = _defaultAnimationSpeedMultiplier;
                    _animationPlayer.TransitionToAnimation("jump", 0.15f);
                }
            }
        }

        /// <summary>
        /// While the bite window is open, turns each bite point into a world position from the
        /// current bone transforms and tests it against every player's bones. The first touch deals
        /// 25 damage, adds a SPITTER_SPIT status effect, closes the window and knocks the player
        /// away.
        /// </summary>
        private void HandleMeleeAttacks(Map map)
        {
            if (!_enableCollisions) return;

            List<Demina.Bone> bones = null;
            // Bones are looked up by name in the first keyframe only to get their SelfIndex; their
            // actual positions come from the animation player's live BoneTransformations.
            Demina.Animation a = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            if (a == null)
                return;

            Demina.Keyframe k = a.Keyframes[0];
            if (k == null)
                return;

            bones = k.Bones;
            if (bones == null)
                return;

            foreach (BoneCollisionPoint bcp in _boneCollisionPoints)
            {
                foreach (Demina.Bone b in bones)
                {
                    if (b.Name == bcp.BoneName)
                    {
                        // Set up default collision point
                        Vector2 collisionPoint;

                        // When flipped, the bone's X offset and the rotated point's X are mirrored
                        // around the entity's origin; the maths is the same as in
                        // ConvertLocalBonePosToWorldPos.
                        if (isFlipped)
                        {
                            Demina.BoneTransformation bt1 = _animationPlayer.BoneTransformations[b.SelfIndex];
                            Vector2 pos1 = new Vector2(X + _animationOffsetX - bt1.Position.X, Y + _animationOffsetY + bt1.Position.Y);
                            Vector2 point1 = bcp.CollisionPointTextureOffset;
                            point1 = GeomUtils.rotatePoint(point1, Vector2.Zero, bt1.Rotation);
                            collisionPoint = new Vector2(pos1.X - point1.X, pos1.Y + point1.Y);
                        }
                        else
                        {
                            Demina.BoneTransformation bt = _animationPlayer.BoneTransformations[b.SelfIndex];
                            Vector2 pos = new Vector2(X + _animationOffsetX + bt.Position.X, Y + _animationOffsetY + bt.Position.Y);
                            Vector2 point = bcp.CollisionPointTextureOffset;
                            point = GeomUtils.rotatePoint(point, Vector2.Zero, bt.Rotation);
                            collisionPoint = new Vector2(pos.X + point.X, pos.Y + point.Y);
                        }

                        // Players are tested in map order, so if two players are under the same
                        // point, only the first is hit.
                        foreach (PlayerEntity player in map.Players)
                        {
                            // Check for collision point touching player
                            Demina.Bone bone = player.GetBoneAtPoint(collisionPoint);
                            if (bone != null)
                            {
                                // Collision!
                                player.DealDamage(25f, this);
                                player.AddStatusEffect(new StatusEffect(player, StatusEffectType.SPITTER_SPIT, 3000f, 0.5f));

                                // Disable collisions until the next melee animation
                                _enableCollisions = false;

                                // Now push the player

                                // Find angle to the player
                                Vector2 source = new Vector2(X + Width / 2, Y + Height / 2);
                                // Knockback points from the spitter's centre to the player's
                                // centre and is scaled by 10, then its vertical part is cut to
                                // three quarters. For example, a returned vector of (0.6, -0.8)
                                // gives velocity (6, -8), and VelY then becomes -6.
                                Vector2 target = new Vector2(player.X + player.Width / 2, player.Y + player.Height / 2);
                                float radAngle = GeomUtils.getAimAngleRad(source.X, source.Y, target.X, target.Y);
                                float angle = (float)GeomUtils.RadianToDegree(radAngle);

                                // Do velocity stuff
                                Vector2 vel = GeomUtils.angleDegToVector(angle);
                                player.Velocity = vel * 10f;
                                player.VelY = player.Velocity.Y * 0.75f;
                                // Returning ends the whole scan, so one bite hits at most one
                                // player, once; the window reopens only on the next
                                // enableCollisions trigger.
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single entry point for behaviour changes. It records the action for network sync,
        /// updates direction, movement and state, picks the animation and, when PooBrain is false,
        /// sends the action through the server object.
        /// </summary>
        private void PerformAction(SpitterAction action)
        {
            _curAction = action;

            switch (action)
            {
                case SpitterAction.WALK_LEFT:
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;

                    // In the DEPLOYED state a walk action changes direction and movement but
                    // leaves the animation as it is.
                    if (_aiState == AIState.IDLE)
                        PlayPersistentAnimation("walk", 0.25f);
                    else if (_aiState == AIState.ANGRY)
                        PlayPersistentAnimation("walk", 0.25f, _angrySpeedMultiplier);
                    break;
                case SpitterAction.WALK_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;

                    if (_aiState == AIState.IDLE)
                        PlayPersistentAnimation("walk", 0.25f);
                    else if (_aiState == AIState.ANGRY)
                        PlayPersistentAnimation("walk", 0.25f, _angrySpeedMultiplier);
                    break;
                case SpitterAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                // A state change alters the speed and, if the spitter is already walking, the
                // walk's play speed in place, so the walk animation is not restarted.
                case SpitterAction.STATE_CHANGE_ANGRY:
                    _aiState = AIState.ANGRY;
                    Speed = _angryWalkSpeed;

                    if(_animationPlayer.CurrentAnimation == "walk")
                        _animationPlayer.PlaySpeedMultiplier = _angrySpeedMultiplier;
                    if(_persistentAnimation == "walk")
                        _persistentAnimationSpeedMultiplier = _angrySpeedMultiplier;
                    break;
                case SpitterAction.STATE_CHANGE_IDLE:
                    _aiState = AIState.IDLE;
                    Speed = _walkSpeed;

                    if(_animationPlayer.CurrentAnimation == "walk")
                        _animationPlayer.PlaySpeedMultiplier = _defaultAnimationSpeedMultiplier;
                    if(_persistentAnimation == "walk")
                        _persistentAnimationSpeedMultiplier = _defaultAnimationSpeedMultiplier;
                    break;
                // Attacks stop movement and face the target; melee is a one-off animation, so the
                // persistent animation resumes when it completes.
                case SpitterAction.ATTACK_LEFT:
                    _meleeAttacking = true;
                    isMoving = false;
                    Direction = -1;
                    isFlipped = false;
                    PlayAnimationOnce("melee", 0.25f);
                    break;
                case SpitterAction.ATTACK_RIGHT:
                    _meleeAttacking = true;
                    isMoving = false;
                    Direction = 1;
                    isFlipped = true;
                    PlayAnimationOnce("melee", 0.25f);
                    break;
                // DEPLOY makes "deploy" the persistent animation, so later one-off animations
                // return to it; its completion trigger is what sets _deployed.
                case SpitterAction.DEPLOY:
                    isMoving = false;
                    _aiState = AIState.DEPLOYED;
                    _curDeployedTime = 0;
                    PlayPersistentAnimation("deploy", 0.25f);
                    break;
                // Turns while deployed are staged: the target direction is stored and a blend to
                // "stand" starts, and UpdateAll applies the stored values once the blend settles.
                case SpitterAction.DEPLOYED_FACE_LEFT:
                    _turningDirection = -1;
                    _turningFlipped = false;
                    _turning = true;
                    PlayAnimationOnce("stand", 0.25f);
                    break;
                case SpitterAction.DEPLOYED_FACE_RIGHT:
                    _turningDirection = 1;
                    _turningFlipped = true;
                    _turning = true;
                    PlayAnimationOnce("stand", 0.25f);
                    break;
                // Only the acting spitter draws a new seed; PooBrain copies get theirs from the
                // network message instead.
                case SpitterAction.SPIT:
                    PlayAnimationOnce("spit", 0.25f);
                    if (!PooBrain)
                        _lastSpitSeed = MathUtils.random.Next();
                    break;
            }

            // Every action, state changes included, is sent when PooBrain is false; copies never
            // send out the actions they replay.
            if (!PooBrain)
                SpaceGame._server.NEWSendLivingEntityAction(this);
        }

        public override void BloodSpray(Vector2 position, Vector2 impactVelocity, float intensity)
        {
            // Do different colored spray for spitter
            base.BloodSpray(position, impactVelocity, intensity, _purpleBlood);
        }

        // Override the flinch function, since the spitter doesn't flinch really
        public override void Damaged()
        {
        }

        /// <summary>
        /// Stops movement and plays the death animation at normal speed. Only while the server is
        /// running, it also pops one raw red meat and two or three feathers (Next(2, 4)).
        /// </summary>
        protected override void StartDeath()
        {
            base.StartDeath();

            isMoving = false;
            _animationPlayer.PlaySpeedMultiplier = _defaultAnimationSpeedMultiplier;
            _animationPlayer.TransitionToAnimation("die", 0.25f);

            if (SpaceGame._server._serverRunning)
            {
                // Pop the item out
                InventoryItem x = new MaterialRawRedMeat();
                // Items spawn at the horizontal centre of the feet, raised by the item's own
                // height.
                GetMap().PopItemAt(X + Width / 2, Y + Height - x.Height, x, 5f, 7f);
                int num = MathUtils.random.Next(2, 4);
                for (int i = 0; i < num; i++)
                {
                    x = new MaterialFeather();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - x.Height, x, 5f, 7f);
                }
            }
        }

        /// <summary>
        /// Records the animation with its speed and transition time, then starts it, so a later
        /// ContinuePersistentAnimation brings back the same animation.
        /// </summary>
        private void PlayPersistentAnimation(string animationName, float animationTransitionTime)
        {
            PlayPersistentAnimation(animationName, animationTransitionTime, _defaultAnimationSpeedMultiplier);
        }
        private void PlayPersistentAnimation(string animationName, float animationTransitionTime, float animationSpeedMultiplier)
        {
            _persistentAnimation = animationName;
            _persistentAnimationSpeedMultiplier = animationSpeedMultiplier;
            _persistentAnimationTransitionTime = animationTransitionTime;
            _animationPlayer.PlaySpeedMultiplier = animationSpeedMultiplier;
            _animationPlayer.TransitionToAnimation(animationName, animationTransitionTime);
        }
        private void ContinuePersistentAnimation()
        {
            ContinuePersistentAnimation(_persistentAnimationTransitionTime);
        }
        /// <summary>
        /// Does nothing until a persistent animation has been set.
        /// </summary>
        private void ContinuePersistentAnimation(float transitionSpeed)
        {
            if (_persistentAnimation == null)
                return;

            _animationPlayer.PlaySpeedMultiplier = _persistentAnimationSpeedMultiplier;
            _animationPlayer.TransitionToAnimation(_persistentAnimation, transitionSpeed);
        }
        /// <summary>
        /// One-off animations always play at the default speed and leave the persistent record
        /// unchanged.
        /// </summary>
        private void PlayAnimationOnce(string animationName, float transitionTime)
        {
            _animationPlayer.PlaySpeedMultiplier = _defaultAnimationSpeedMultiplier;
            _animationPlayer.TransitionToAnimation(animationName, transitionTime);
        }

        /// <summary>
        /// Writes a leading type byte, then ID, position, flip and direction, then the current
        /// action; NetworkDeserializeSpitter reads the fields that follow the type byte in exactly
        /// this order.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)5);

            // Fields that are synchronized constantly
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
            outmsg.Write(isFlipped);
            outmsg.Write(Direction);

            NetworkSerializeCurrentAction(outmsg);
        }

        /// <summary>
        /// Builds a network copy. PooBrain is set so it runs no AI, and the trailing action is
        /// replayed through PerformAction on the new instance.
        /// </summary>
        public static Spitter NetworkDeserializeSpitter(NetIncomingMessage inmsg)
        {
            int pID = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Spitter p = new Spitter();
            p.LivingEntityID = pID;
            p.X = x;
            p.Y = y;
            p.PooBrain = true;
            p.isFlipped = inmsg.ReadBoolean();
            p.Direction = inmsg.ReadInt32();

            p.NetworkDeserializeCurrentAction(inmsg);

            return p;
        }

        /// <summary>
        /// Action byte first; a SPIT action carries the spit seed as an extra Int32 after it.
        /// </summary>
        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)_curAction);

            switch (_curAction)
            {
                case SpitterAction.SPIT:
                    outmsg.Write(_lastSpitSeed);
                    break;
            }
        }

        /// <summary>
        /// Replays the action before reading any extra data. For SPIT, the seed is read after
        /// PerformAction has started the spit animation; the particles use it only when that
        /// animation's spit trigger fires.
        /// </summary>
        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            SpitterAction action = (SpitterAction)inmsg.ReadByte();
            PerformAction(action);

            switch (action)
            {
                case SpitterAction.SPIT:
                    _lastSpitSeed = inmsg.ReadInt32();
                    break;
            }
        }

        /// <summary>
        /// Finds the named bone in the current animation's first keyframe (if a name appears twice,
        /// the later one wins, since the loop never breaks). It then maps the offset through that
        /// bone's live transform into world space, mirrored when flipped, and returns Vector2.Zero
        /// if the bone is missing.
        /// </summary>
        private Vector2 ConvertLocalBonePosToWorldPos(string boneName, Vector2 textureOffsetPosition)
        {

            Demina.Animation a = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
            Demina.Keyframe k = a.Keyframes[0];
            List<Demina.Bone> bones = k.Bones;

            Demina.Bone b = null;
            foreach (Demina.Bone bone in bones)
            {
                if (bone.Name == boneName)
                {
                    b = bone;
                }
            }

            if (b == null)
                return Vector2.Zero;

            // Setup default collision point
            Vector2 collisionPoint;

            if (isFlipped)
            {
                Demina.BoneTransformation bt1 = _animationPlayer.BoneTransformations[b.SelfIndex];
                Vector2 pos1 = new Vector2(X + _animationOffsetX - bt1.Position.X, Y + _animationOffsetY + bt1.Position.Y);
                Vector2 point1 = textureOffsetPosition;
                point1 = GeomUtils.rotatePoint(point1, Vector2.Zero, bt1.Rotation);
                collisionPoint = new Vector2(pos1.X - point1.X, pos1.Y + point1.Y);
            }
            else
            {
                Demina.BoneTransformation bt = _animationPlayer.BoneTransformations[b.SelfIndex];
                Vector2 pos = new Vector2(X + _animationOffsetX + bt.Position.X, Y + _animationOffsetY + bt.Position.Y);
                Vector2 point = textureOffsetPosition;
                point = GeomUtils.rotatePoint(point, Vector2.Zero, bt.Rotation);
                collisionPoint = new Vector2(pos.X + point.X, pos.Y + point.Y);
            }

            return collisionPoint;
        }

        /// <summary>
        /// Picks the nearest player who is within ViewRange and has an unblocked tile path from eye
        /// to eye, then updates Target: a visible player sets or replaces the target, and repeated
        /// checks with none in sight clear it.
        /// </summary>
        private void CheckForTarget(Map map)
        {
            List<PlayerEntity> possibleTargets = new List<PlayerEntity>();

            PlayerEntity closestPlayer = null;
            float distanceToClosest = float.MaxValue;

            IntPoint eyePos = new IntPoint(
                (int)Math.Floor((double)(X + EyeOffset.X)),
                (int)Math.Floor((double)(Y + EyeOffset.Y)));

            foreach (PlayerEntity e in map.Players)
            {
                // Adjust position for loop
                float loopCheckOffset = 0;
                // The map wraps horizontally. Example: with 10 chunk columns and
                // LOOP_EXTRA_CHUNK_OFFSET of 1, a player in chunk 9 and a spitter in chunk 0 get
                // an offset of minus 10 chunk widths, so they are measured across the seam.
                if (e.CurChunk.X > _map.GetChunkCols() - 1 - Map.LOOP_EXTRA_CHUNK_OFFSET && CurChunk.X < Map.LOOP_EXTRA_CHUNK_OFFSET)
                {
                    loopCheckOffset = -(_map.GetChunkCols() * Map.CHUNK_WIDTH);
                }
                if (e.CurChunk.X < Map.LOOP_EXTRA_CHUNK_OFFSET && CurChunk.X > _map.GetChunkCols() - 1 - Map.LOOP_EXTRA_CHUNK_OFFSET)
                {
                    loopCheckOffset = (_map.GetChunkCols() * Map.CHUNK_WIDTH);
                }

                // Range is tested between centres, while line of sight and distance use the eye
                // points.
                if (GeomUtils.isWithin(loopCheckOffset + e.CurGlobalCenter.X, e.CurGlobalCenter.Y, CurGlobalCenter.X, CurGlobalCenter.Y, ViewRange))
                {
                    // Check for LOS
                    IntPoint playerPos = new IntPoint((int)Math.Floor((double)(loopCheckOffset + e.X + e.EyeOffset.X)), (int)Math.Floor((double)(e.Y + e.EyeOffset.Y)));
                    if (HasLOSTo(eyePos, playerPos, map))
                    {
                        float dist = GeomUtils.distance((float)eyePos.X, (float)eyePos.Y, (float)playerPos.X, (float)playerPos.Y);
                        // The nearest visible player wins; on a tie, the first one found stays.
                        if (dist < distanceToClosest)
                        {
                            closestPlayer = e;
                            distanceToClosest = dist;
                        }
                    }

                    possibleTargets.Add(e);
                }
            }

            if (Target != null)
            {
                // Lost close player
                if (closestPlayer == null)
                {
                    // At 500 per check and a limit of 2000, the fourth counted miss clears Target.
                    // The counter goes back to zero only below, when a target is picked up while
                    // none is held.
                    _curLostTargetTime += CHECK_FOR_TARGET_TIME;
                    if (_curLostTargetTime >= MAX_LOST_TARGET_TIME)
                    {
                        Target = null;
                        return;
                    }
                }
                else if (closestPlayer != Target)
                {
                    // The nearest visible player replaces the current target whenever the two
                    // differ.
                    Target = closestPlayer;
                }
            }
            else
            {
                // Found player within sight
                if (closestPlayer != null)
                {
                    _curLostTargetTime = 0;
                    Target = closestPlayer;
                }
            }
        }

        /// <summary>
        /// Walks every point on the Bresenham path between the two pixel points and fails at the
        /// first point inside a non-walkable tile; integer division turns pixels into tile indices.
        /// </summary>
        private bool HasLOSTo(IntPoint source, IntPoint dest, Map map)
        {
            List<IntPoint> bPoints = GeomUtils.bresenham2d(source.X, source.Y, dest.X, dest.Y);

            foreach (IntPoint p in bPoints)
            {
                int col = p.X / Map.TILE_WIDTH;
                int row = p.Y / Map.TILE_HEIGHT;

                if (!map.IsTileWalkable(col, row))
                    return false;
            }

            return true;
        }
    }
}
