/*
 * Boss mob whose Update runs the base update, stops if dying, refreshes awareness, then, when
 * PooBrain is false, runs the idle or angry AI on the frame's elapsed milliseconds, and finally
 * updates melee. Every decision goes through PerformAction, which records _curAction, applies
 * movement, facing, animation and beam effects, and, when PooBrain is false, sends the action
 * through the server. The receiving side rebuilds the action with NetworkDeserializeCurrentAction
 * and replays it through PerformAction. The beam spans frames through _beamTargeting, _beamTarget
 * and _beamTimeRemaining, and a peck blocks new decisions through _pecking until its animation
 * reports completion.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Utils;
using SpaceGame.Particles;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities.Bosses
{
    /// <summary>
    /// Boss. It stands guard until a player comes within its view or hurts it, then hunts that
    /// player: it pecks one within reach, and from farther off locks its beam on the spot where
    /// the player stands and, a moment later, blows that spot up; in between it walks at the
    /// player, or stands facing one it cannot reach.
    /// </summary>
    class BuffMechington : RiggedMob
    {
        private float _walkSpeed = .5f;
        private float _angryWalkSpeed = 1f;

        /// <summary>
        /// Milliseconds the idle AI waits between scans for a player.
        /// </summary>
        private static int CHECK_FOR_TARGET_TIME = 500;
        /// <summary>
        /// Pixels between centres at which it pecks.
        /// </summary>
        private static float PECK_RANGE = 150f;
        /// <summary>
        /// Milliseconds from locking the beam to the explosion, and from one beam to the next.
        /// </summary>
        private static int BEAM_TARGET_TIME = 1000;
        /// <summary>
        /// Loaded into _beamTimeRemaining when the explosion fires, so it is the cooldown before
        /// the next lock can begin.
        /// </summary>
        private static int BEAM_DELAY = 5000;
        /// <summary>
        /// Power and tile range handed to BetterExplosion at the beam target.
        /// </summary>
        private static float BEAM_POWER = 12f;
        private static float BEAM_TILE_RANGE = 2f;

        private BuffMechingtonAction _curAction = BuffMechingtonAction.STAND;
        private bool _pecking;
        private bool _beamTargeting;
        private Vector2 _beamTarget;
        /// <summary>
        /// One countdown with two uses: while _beamTargeting it is the time left to the explosion,
        /// otherwise the beam cooldown. It starts at 0, so the first angry tick out of peck range
        /// locks the beam at once.
        /// </summary>
        private int _beamTimeRemaining;
        /// <summary>
        /// Accumulates elapsed milliseconds until CHECK_FOR_TARGET_TIME is reached.
        /// </summary>
        private int _curCheckForTargetTime;

        public BuffMechington()
            : base(60, 240, 10f)
        {
            _livingEntityType = LivingEntityType.BUFFMECHINGTON;
            Name = "Buff Mechington";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_WALK"));
            AddAnimation("peck", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_PECKER"));
            AddAnimation("beam", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_BEAM"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Bosses/buff_mechington_DEATH"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 30;
            _animationOffsetY += 96;

            MaxHealth = 1000f;
            ViewRange = 1200f;
            BoundingRadiusRough = 800;
            _meleeDamage = 30;

            BoneCollisionPoint bcp = new BoneCollisionPoint();
            bcp.BoneName = "buff_mechington_beak";
            BoneCollisionPoints.Add(bcp);
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            // Any completed animation clears _pecking, which lets UpdateAI_Angry make decisions
            // again once a peck has played out.
            if (e.TriggerString == "animationComplete")
            {
                _pecking = false;
            }
            base.KeyframeTriggerEvent(sender, e);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // The base update still runs while dying, but no AI or melee runs after it.
            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            if (!PooBrain)
            {
                // Truncated to whole milliseconds, so a 16.7 ms frame counts as 16.
                int elapsed = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (AIState == AIState.ANGRY)
                {
                    UpdateAI_Angry(elapsed);
                }
                else
                {
                    UpdateAI_Idle(elapsed, map);
                }
            }

            UpdateMelee(gameTime);
        }

        /// <summary>
        /// Looks for the nearest player within view every CHECK_FOR_TARGET_TIME.
        /// </summary>
        private void UpdateAI_Idle(int elapsed, Map map)
        {
            // At 16 ms per frame the scan runs every 32nd frame (512 ms). The reset to 0 drops the
            // 12 ms overshoot.
            _curCheckForTargetTime += elapsed;
            if (_curCheckForTargetTime < CHECK_FOR_TARGET_TIME)
            {
                return;
            }
            _curCheckForTargetTime = 0;

            PlayerEntity closestPlayer = null;
            // Seeding the best distance with ViewRange ignores players farther away. Because the
            // test is <=, a tie goes to the later player in map.Players.
            float closestDistance = ViewRange;
            foreach (PlayerEntity player in map.Players)
            {
                float distance = GeomUtils.distance(CurGlobalCenter.X, CurGlobalCenter.Y, player.CurGlobalCenter.X, player.CurGlobalCenter.Y);
                // Dying players are never chosen, however close they are.
                if (!player.Dying && distance <= closestDistance)
                {
                    closestPlayer = player;
                    closestDistance = distance;
                }
            }

            if (closestPlayer != null)
            {
                Target = closestPlayer;
                // Only the state and speed change here. The walk or stand animation comes from the
                // angry AI on later ticks.
                PerformAction(BuffMechingtonAction.STATE_CHANGE_ANGRY);
            }
        }

        private void UpdateAI_Angry(int elapsed)
        {
            // The countdown may go below zero, for example 20 left minus a 33 ms frame gives -13.
            // Every check uses <= 0, so this is harmless.
            if (_beamTimeRemaining > 0)
            {
                _beamTimeRemaining -= elapsed;
            }

            // A locked beam goes off whatever happens to the target meanwhile.
            if (_beamTargeting)
            {
                // The explosion side follows the lock action: anything other than the left lock
                // fires right.
                if (_beamTimeRemaining <= 0)
                {
                    PerformAction(_curAction == BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT ?
                        BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_LEFT : BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_RIGHT);
                }
                // While locked, the boss neither pecks, walks nor checks for a lost target, even
                // after the explosion fires this tick.
                return;
            }

            // Returning to idle sends two actions: the state change and then STAND, which restores
            // the stand animation and stops movement.
            if (HasLostTarget())
            {
                Target = null;
                PerformAction(BuffMechingtonAction.STATE_CHANGE_IDLE);
                PerformAction(BuffMechingtonAction.STAND);
                return;
            }

            // A peck in progress holds every other decision until animationComplete clears the
            // flag.
            if (_pecking)
            {
                return;
            }

            float dx = Target.CurGlobalCenter.X - CurGlobalCenter.X;
            // A target exactly level (dx 0) counts as left.
            bool right = dx > 0;

            // Priority is peck, then beam once the cooldown is done, then stand facing, then walk.
            // For example, a target 60 px right and 200 px above is out of peck range but within
            // 75 px horizontally, so with the beam cooling down the boss stands facing right.
            if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, PECK_RANGE))
            {
                PerformAction(right ? BuffMechingtonAction.ATTACK_PECK_RIGHT : BuffMechingtonAction.ATTACK_PECK_LEFT);
            }
            else if (_beamTimeRemaining <= 0)
            {
                // Captured before PerformAction so the sent message carries it. The explosion hits
                // this spot even if the player moves away.
                _beamTarget = Target.CurGlobalCenter;
                PerformAction(right ? BuffMechingtonAction.ATTACK_BEAM_TARGET_RIGHT : BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT);
            }
            else if (Math.Abs(dx) < PECK_RANGE / 2)
            {
                BuffMechingtonAction face = right ? BuffMechingtonAction.STAND_FACE_RIGHT : BuffMechingtonAction.STAND_FACE_LEFT;
                // Repeating the same action is skipped, so the animation is not restarted and the
                // action is not resent every frame.
                if (_curAction != face)
                    PerformAction(face);
            }
            else
            {
                BuffMechingtonAction walk = right ? BuffMechingtonAction.WALK_RIGHT : BuffMechingtonAction.WALK_LEFT;
                if (_curAction != walk)
                    PerformAction(walk);
            }
        }

        /// <summary>
        /// Only the server reacts: the damager becomes the target and the boss turns angry.
        /// </summary>
        public override void DamagedByEntity(DynamicEntity entityDamager)
        {
            // Any DynamicEntity that deals damage becomes the target, not only players, and it
            // replaces the current target even while angry.
            if (SpaceGame._server._serverRunning)
            {
                Target = entityDamager;
                if (AIState != AIState.ANGRY)
                    PerformAction(BuffMechingtonAction.STATE_CHANGE_ANGRY);
            }
        }

        private void PerformAction(BuffMechingtonAction action)
        {
            // Set first so that NEWSendLivingEntityAction and NetworkSerializeCurrentAction see
            // the new action.
            _curAction = action;
            switch (action)
            {
                case BuffMechingtonAction.WALK_LEFT:
                    Face(-1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.2f);
                    break;
                case BuffMechingtonAction.WALK_RIGHT:
                    Face(1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.2f);
                    break;
                case BuffMechingtonAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.2f);
                    break;
                case BuffMechingtonAction.STATE_CHANGE_ANGRY:
                    AIState = AIState.ANGRY;
                    Speed = _angryWalkSpeed;
                    break;
                case BuffMechingtonAction.STATE_CHANGE_IDLE:
                    AIState = AIState.IDLE;
                    Speed = _walkSpeed;
                    break;
                case BuffMechingtonAction.STAND_FACE_LEFT:
                    Face(-1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.2f);
                    break;
                case BuffMechingtonAction.STAND_FACE_RIGHT:
                    Face(1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.2f);
                    break;
                case BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT:
                case BuffMechingtonAction.ATTACK_BEAM_TARGET_RIGHT:
                    Face(action == BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT ? -1 : 1);
                    isMoving = false;
                    _beamTargeting = true;
                    // Reusing the countdown for the lock delay means the cooldown does not run
                    // during the lock. It restarts at BEAM_DELAY when the explosion fires.
                    _beamTimeRemaining = BEAM_TARGET_TIME;
                    PlayAnimationOnce("beam", 0.25f);
                    break;
                case BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_LEFT:
                case BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_RIGHT:
                    _beamTargeting = false;
                    _beamTimeRemaining = BEAM_DELAY;
                    // The particle effect plays on every side that performs this action, including
                    // replays from the network.
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/barrel_bomb_small").Trigger(_beamTarget);
                    // Only the server breaks tiles and deals the damage.
                    if (SpaceGame._server._serverRunning)
                    {
                        GetMap().BetterExplosion(_beamTarget, BEAM_POWER, BEAM_TILE_RANGE);
                    }
                    break;
                case BuffMechingtonAction.ATTACK_PECK_LEFT:
                case BuffMechingtonAction.ATTACK_PECK_RIGHT:
                    Face(action == BuffMechingtonAction.ATTACK_PECK_LEFT ? -1 : 1);
                    isMoving = false;
                    _pecking = true;
                    PlayAnimationOnce("peck", 0.25f);
                    break;
            }

            if (!PooBrain)
            {
                // Called after the effects are applied, so the sent action reflects the state just
                // set.
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        protected override void StartDeath()
        {
            base.StartDeath();
            isMoving = false;
            // Movement is stopped before the death animation so the dying boss does not slide.
            _animationPlayer.TransitionToAnimation("die", 0.25f);
        }

        /// <summary>
        /// The action byte, followed by the beam's target for the beam actions.
        /// </summary>
        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)_curAction);
            // This relies on the beam lock and explosion actions lying between these two values in
            // BuffMechingtonAction's order, because the reader uses the same range to decide
            // whether coordinates follow.
            if (_curAction >= BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT && _curAction <= BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_RIGHT)
            {
                outmsg.Write(_beamTarget.X);
                outmsg.Write(_beamTarget.Y);
            }
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            BuffMechingtonAction action = (BuffMechingtonAction)inmsg.ReadByte();
            if (action >= BuffMechingtonAction.ATTACK_BEAM_TARGET_LEFT && action <= BuffMechingtonAction.ATTACK_BEAM_EXPLOSION_RIGHT)
            {
                // C# evaluates the arguments left to right, so X is read before Y, matching the
                // write order.
                _beamTarget = new Vector2(inmsg.ReadFloat(), inmsg.ReadFloat());
            }
            // The beam target is restored before PerformAction, so a replayed explosion uses the
            // sender's spot.
            PerformAction(action);
        }
    }
}
