/*
 * Rigged mob with an idle mode and an angry mode, switched by the STATE_CHANGE actions of
 * PerformAction, which also set its walk speed (0.2 idle, 1 angry). On the side running its AI,
 * idle mode wanders on a random timer, and angry mode chases Target, choosing a punch, a stand
 * facing the target, or a walk from the offset between centres. Copies built by
 * NetworkDeserializePuncher replay received actions instead. A punch sets _punching, which holds
 * off further angry decisions until an animation reports completion through KeyframeTriggerEvent.
 * Melee updates run on every side.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Utils;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Brawler that keeps to itself until someone hurts it. Angry, it walks at its target and
    /// punches it, forward, up or down as the target stands level with, above or below it, and
    /// stands facing a target it cannot reach; it calms down once the target is gone or out of
    /// sight.
    /// </summary>
    class Puncher : RiggedMob
    {
        /// <summary>
        /// Idle and angry walk speeds, applied by the state-change actions.
        /// </summary>
        private float _walkSpeed = .2f;
        private float _angryWalkSpeed = 1f;

        /// <summary>
        /// Pixels between centres at which it punches, and how far the target's centre must be
        /// above or below its own for an upward or downward punch.
        /// </summary>
        private static float PUNCH_RANGE = 90f;
        private static float PUNCH_HEIGHT = 40f;

        private PuncherAction _curAction = PuncherAction.STAND;
        /// <summary>
        /// Set by Punch and cleared when an animation reports "animationComplete"; while it is set,
        /// UpdateAI_Angry makes no new choice.
        /// </summary>
        private bool _punching;

        /// <summary>
        /// Wander timer for idle mode. Both values start at zero, so the first idle update chooses
        /// an action at once.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        public Puncher()
            : base(40, 100, 10f)
        {
            _livingEntityType = LivingEntityType.PUNCHER;
            Name = "Puncher";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_walk"));
            AddAnimation("punch_forward", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_punch_forward"));
            AddAnimation("punch_up", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_punch_up"));
            AddAnimation("punch_down", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_punch_down"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Puncher/puncher_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 20;
            _animationOffsetY += 40;

            MaxHealth = 60f;
            ViewRange = 1000f;
            // 15 damage for melee hits; both fists, front and back, are added below as bone
            // collision points.
            _meleeDamage = 15;

            BoneCollisionPoint bcp = new BoneCollisionPoint();
            bcp.BoneName = "puncher_fist_front";
            BoneCollisionPoints.Add(bcp);

            bcp = new BoneCollisionPoint();
            bcp.BoneName = "puncher_fist_back";
            BoneCollisionPoints.Add(bcp);
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            // Any animation that fires this trigger ends the punch state, not only the punch
            // animations; the base handler still runs afterwards.
            if (e.TriggerString == "animationComplete")
            {
                _punching = false;
            }
            base.KeyframeTriggerEvent(sender, e);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            // The base update runs first; a dying puncher then stops here, so neither AI nor melee
            // runs during the death animation.
            base.Update(gameTime, map);

            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            // Only the AI side decides what to do, while copies follow received actions; both
            // sides run UpdateMelee.
            if (!PooBrain)
            {
                UpdateWithAI(gameTime);
            }

            UpdateMelee(gameTime);
        }

        private void UpdateWithAI(GameTime gameTime)
        {
            // Global debug switch: every puncher turns angry and walks left, skipping all
            // targeting.
            if (GameInput._allowPuncherAI)
            {
                // Actions are issued only when they differ from the current state, since each
                // PerformAction call also sends a network message.
                if (AIState != AIState.ANGRY)
                    PerformAction(PuncherAction.STATE_CHANGE_ANGRY);

                if (_curAction != PuncherAction.WALK_LEFT)
                    PerformAction(PuncherAction.WALK_LEFT);

                return;
            }

            if (AIState == AIState.ANGRY)
            {
                UpdateAI_Angry();
            }
            else
            {
                UpdateAI_Idle(gameTime);
            }
        }

        private void UpdateAI_Idle(GameTime gameTime)
        {
            // A blocked walk pushes the timer to its limit, so a new action is chosen in this
            // frame.
            if ((_curAction == PuncherAction.WALK_LEFT && !_canMoveLeft) || (_curAction == PuncherAction.WALK_RIGHT && !_canMoveRight))
            {
                _nextActionTime = _nextActionDelay;
            }

            _nextActionTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_nextActionTime >= _nextActionDelay)
            {
                _nextActionTime = 0;
                // Waits 2000 to 3999 ms. Then it stands 40% of the time, and two draws split the
                // rest evenly between left and right, 30% each.
                _nextActionDelay = MathUtils.random.Next(2000, 4000);

                if (MathUtils.random.NextDouble() < 0.4)
                {
                    PerformAction(PuncherAction.STAND);
                }
                else if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(PuncherAction.WALK_LEFT);
                }
                else
                {
                    PerformAction(PuncherAction.WALK_RIGHT);
                }
            }
        }

        private void UpdateAI_Angry()
        {
            // Target is cleared, then idle mode and a stand are performed as two separate actions,
            // and each one is sent on its own.
            if (HasLostTarget())
            {
                Target = null;
                PerformAction(PuncherAction.STATE_CHANGE_IDLE);
                PerformAction(PuncherAction.STAND);
                return;
            }

            // A punch is finished before anything else is decided.
            if (_punching)
            {
                return;
            }

            // dx and dy are the target minus self, so a positive dx means the target is to the
            // right and a negative dy means it is above.
            float dx = Target.CurGlobalCenter.X - CurGlobalCenter.X;
            float dy = Target.CurGlobalCenter.Y - CurGlobalCenter.Y;
            bool right = dx > 0;

            // A punch is issued whenever none is running, so a target that stays in range is
            // punched again as soon as the last punch finishes. Example: dx 30, dy -60 is about 67
            // apart, inside 90, and dy is below -40, so PUNCH_RIGHT_UP; dx 30, dy 20 gives
            // PUNCH_RIGHT_FORWARD.
            if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, PUNCH_RANGE))
            {
                if (dy < -PUNCH_HEIGHT)
                    PerformAction(right ? PuncherAction.PUNCH_RIGHT_UP : PuncherAction.PUNCH_LEFT_UP);
                else if (dy > PUNCH_HEIGHT)
                    PerformAction(right ? PuncherAction.PUNCH_RIGHT_DOWN : PuncherAction.PUNCH_LEFT_DOWN);
                else
                    PerformAction(right ? PuncherAction.PUNCH_RIGHT_FORWARD : PuncherAction.PUNCH_LEFT_FORWARD);
            }
            else if (Math.Abs(dx) < PUNCH_RANGE / 2)
            {
                // Straight above or below and out of reach: walking would only pace about.
                PuncherAction face = right ? PuncherAction.STAND_FACE_RIGHT : PuncherAction.STAND_FACE_LEFT;
                // Example: dx 20, dy 150 is out of range with |dx| under 45, so it stands facing
                // right. Checking the current action avoids sending the same action every frame.
                if (_curAction != face)
                    PerformAction(face);
            }
            else
            {
                // In every other case it walks toward the target at the angry speed, again only
                // when the walk direction changes.
                PuncherAction walk = right ? PuncherAction.WALK_RIGHT : PuncherAction.WALK_LEFT;
                if (_curAction != walk)
                    PerformAction(walk);
            }
        }

        /// <summary>
        /// Only the server reacts: the damager becomes the target and the puncher turns angry.
        /// </summary>
        public override void DamagedByEntity(DynamicEntity entityDamager)
        {
            // On clients, damage changes nothing here. On the server the newest damager always
            // replaces the target, and the angry state change is performed only if the puncher is
            // not angry already.
            if (SpaceGame._server._serverRunning)
            {
                Target = entityDamager;
                if (AIState != AIState.ANGRY)
                    PerformAction(PuncherAction.STATE_CHANGE_ANGRY);
            }
        }

        private void PerformAction(PuncherAction action)
        {
            // Every action records _curAction, which NetworkSerializeCurrentAction sends. A state
            // change therefore replaces the current movement action, so the next angry update sees
            // a mismatch and issues a walk or stand again.
            _curAction = action;
            switch (action)
            {
                case PuncherAction.WALK_LEFT:
                    Face(-1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case PuncherAction.WALK_RIGHT:
                    Face(1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case PuncherAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                // Changes only the mode and the speed, leaving movement and animation as they
                // were.
                case PuncherAction.STATE_CHANGE_ANGRY:
                    AIState = AIState.ANGRY;
                    Speed = _angryWalkSpeed;
                    break;
                case PuncherAction.STATE_CHANGE_IDLE:
                    AIState = AIState.IDLE;
                    Speed = _walkSpeed;
                    break;
                case PuncherAction.STAND_FACE_LEFT:
                    Face(-1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case PuncherAction.STAND_FACE_RIGHT:
                    Face(1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case PuncherAction.PUNCH_LEFT_FORWARD:
                    Punch(-1, "punch_forward");
                    break;
                case PuncherAction.PUNCH_LEFT_UP:
                    Punch(-1, "punch_up");
                    break;
                case PuncherAction.PUNCH_LEFT_DOWN:
                    Punch(-1, "punch_down");
                    break;
                case PuncherAction.PUNCH_RIGHT_FORWARD:
                    Punch(1, "punch_forward");
                    break;
                case PuncherAction.PUNCH_RIGHT_UP:
                    Punch(1, "punch_up");
                    break;
                case PuncherAction.PUNCH_RIGHT_DOWN:
                    Punch(1, "punch_down");
                    break;
            }

            // Copies built by NetworkDeserializePuncher have PooBrain set, so replayed actions are
            // not sent again.
            if (!PooBrain)
            {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        private void Punch(int direction, string animationName)
        {
            // Turns toward the target, stops, marks the punch as running and plays it once with a
            // 0.15 blend.
            Face(direction);
            isMoving = false;
            _punching = true;
            PlayAnimationOnce(animationName, 0.15f);
        }

        protected override void StartDeath()
        {
            base.StartDeath();
            // Stops walking and blends into the death animation.
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", 0.25f);
        }

        /// <summary>
        /// Type byte, id, X, Y, whether it is angry, then the current action;
        /// NetworkDeserializePuncher reads them after the type byte.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)LivingEntityType.PUNCHER);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
            outmsg.Write(AIState == AIState.ANGRY);
            NetworkSerializeCurrentAction(outmsg);
        }

        public static Puncher NetworkDeserializePuncher(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Puncher puncher = new Puncher();
            puncher.LivingEntityID = id;
            puncher.X = x;
            puncher.Y = y;
            // Set before any PerformAction call below, so applying the received state and action
            // sends nothing back through the server.
            puncher.PooBrain = true;
            if (inmsg.ReadBoolean())
                puncher.PerformAction(PuncherAction.STATE_CHANGE_ANGRY);
            puncher.NetworkDeserializeCurrentAction(inmsg);
            return puncher;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            // A received punch action replays the punch locally, setting _punching until its
            // animation completes.
            PerformAction((PuncherAction)inmsg.ReadByte());
        }
    }
}
