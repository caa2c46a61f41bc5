/*
 * Runs a rock mob in two modes, chosen by AIState. Idle, a timer rolls random stand or walk
 * actions. DamagedByEntity on the server sets Target and switches to angry mode, after which each
 * update walks toward the target, stands facing it, or smashes it. A smash sets _smashing, which
 * freezes the angry logic until the animation's "animationComplete" trigger clears it. State
 * changes are actions too, so PerformAction broadcasts them like moves and copies replay them.
 * Serialization sends the angry flag and the current action, so a new copy starts in the right
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Utils;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Lumbering rock creature that keeps to itself until someone hurts it. Angry, it walks at its
    /// target and smashes it with one arm and then the other, and stands facing a target it
    /// cannot reach; it calms down once the target is gone or out of sight.
    /// </summary>
    class GeoGuy : RiggedMob
    {
        /// <summary>
        /// The STATE_CHANGE_IDLE and STATE_CHANGE_ANGRY actions swap Speed between these two
        /// values.
        /// </summary>
        private float _walkSpeed = .15f;
        private float _angryWalkSpeed = .6f;

        /// <summary>
        /// Pixels between centres at which it smashes.
        /// </summary>
        private static float SMASH_RANGE = 100f;

        private GeoguyAction _curAction = GeoguyAction.STAND;
        /// <summary>
        /// Set by Smash and cleared by the "animationComplete" trigger; while it is true,
        /// UpdateAI_Angry returns before it aims again.
        /// </summary>
        private bool _smashing;
        /// <summary>
        /// Toggled just before each smash; because it starts false, the first smash uses the left
        /// arm.
        /// </summary>
        private bool _smashWithLeftArm;

        /// <summary>
        /// Both timers start at 0, so the first idle update makes a decision at once.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        public GeoGuy()
            : base(60, 90, 6f)
        {
            _livingEntityType = LivingEntityType.GEOGUY;
            Name = "Geoguy";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Geoguy/geoguy_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Geoguy/geoguy_walk"));
            // The two smash animations use these keys; Smash receives one of them from
            // PerformAction.
            AddAnimation("smash_leftarm", ContentHandler.GetAnimation("Animations/Mobs/Geoguy/geoguy_smash_leftarm"));
            AddAnimation("smash_rightarm", ContentHandler.GetAnimation("Animations/Mobs/Geoguy/geoguy_smash_rightarm"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Geoguy/geoguy_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 30;
            _animationOffsetY += 35;

            MaxHealth = 120f;
            ViewRange = 800f;
            _meleeDamage = 25;

            // The left and right arm bones are registered as collision points, so these are the
            // bones the smash animations swing.
            BoneCollisionPoint bcp = new BoneCollisionPoint();
            bcp.BoneName = "geoguy_leftarm";
            BoneCollisionPoints.Add(bcp);

            bcp = new BoneCollisionPoint();
            bcp.BoneName = "geoguy_rightarm";
            BoneCollisionPoints.Add(bcp);
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            // Any animation that fires this trigger ends the smash, then the base class handles
            // the event as usual.
            if (e.TriggerString == "animationComplete")
            {
                _smashing = false;
            }
            base.KeyframeTriggerEvent(sender, e);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            if (!PooBrain)
            {
                if (AIState == AIState.ANGRY)
                {
                    UpdateAI_Angry();
                }
                else
                {
                    UpdateAI_Idle(gameTime);
                }
            }

            // UpdateMelee runs on copies as well as on the AI instance, but not while dying,
            // because of the return above.
            UpdateMelee(gameTime);
        }

        private void UpdateAI_Idle(GameTime gameTime)
        {
            if ((_curAction == GeoguyAction.WALK_LEFT && !_canMoveLeft) || (_curAction == GeoguyAction.WALK_RIGHT && !_canMoveRight))
            {
                // A walk that is blocked ends now, because the counter is set to meet the delay.
                _nextActionTime = _nextActionDelay;
            }

            _nextActionTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_nextActionTime >= _nextActionDelay)
            {
                _nextActionTime = 0;
                _nextActionDelay = MathUtils.random.Next(2000, 5000);

                // Two separate draws: stand has a 50% chance; otherwise a second draw splits the
                // rest into 25% left and 25% right.
                if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(GeoguyAction.STAND);
                }
                else if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(GeoguyAction.WALK_LEFT);
                }
                else
                {
                    PerformAction(GeoguyAction.WALK_RIGHT);
                }
            }
        }

        private void UpdateAI_Angry()
        {
            // The mob gives up before Target is read below. The state change and the stand go out
            // as two separate actions.
            if (HasLostTarget())
            {
                Target = null;
                PerformAction(GeoguyAction.STATE_CHANGE_IDLE);
                PerformAction(GeoguyAction.STAND);
                return;
            }

            // While a smash plays, the mob neither moves nor turns toward the target.
            if (_smashing)
            {
                return;
            }

            float dx = Target.CurGlobalCenter.X - CurGlobalCenter.X;
            bool right = dx > 0;

            // The checks run in order: smash when in range, otherwise stand facing when the target
            // is mostly above or below, otherwise walk. Example: a target 30 px to the right and
            // 150 px up is out of range, but |dx| = 30 is below 50, so the mob stands facing
            // right.
            if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, SMASH_RANGE))
            {
                // The arms take turns.
                _smashWithLeftArm = !_smashWithLeftArm;
                if (_smashWithLeftArm)
                    PerformAction(right ? GeoguyAction.LEFTARM_SMASH_RIGHT : GeoguyAction.LEFTARM_SMASH_LEFT);
                else
                    PerformAction(right ? GeoguyAction.RIGHTARM_SMASH_RIGHT : GeoguyAction.RIGHTARM_SMASH_LEFT);
            }
            else if (Math.Abs(dx) < SMASH_RANGE / 2)
            {
                GeoguyAction face = right ? GeoguyAction.STAND_FACE_RIGHT : GeoguyAction.STAND_FACE_LEFT;
                // Standing and walking are performed only when they change, so they are not
                // restarted and sent again every frame; smashes repeat because _smashing gates
                // them instead.
                if (_curAction != face)
                    PerformAction(face);
            }
            else
            {
                GeoguyAction walk = right ? GeoguyAction.WALK_RIGHT : GeoguyAction.WALK_LEFT;
                if (_curAction != walk)
                    PerformAction(walk);
            }
        }

        /// <summary>
        /// Only the server reacts: the damager becomes the target and the geoguy turns angry.
        /// </summary>
        public override void DamagedByEntity(DynamicEntity entityDamager)
        {
            if (SpaceGame._server._serverRunning)
            {
                // Every hit moves the target to the latest damager, but the angry state change is
                // sent only once.
                Target = entityDamager;
                if (AIState != AIState.ANGRY)
                    PerformAction(GeoguyAction.STATE_CHANGE_ANGRY);
            }
        }

        private void PerformAction(GeoguyAction action)
        {
            // State-change actions also become _curAction. After STATE_CHANGE_ANGRY, the next
            // angry update finds no match for walk or face and so performs one.
            _curAction = action;
            switch (action)
            {
                case GeoguyAction.WALK_LEFT:
                    Face(-1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case GeoguyAction.WALK_RIGHT:
                    Face(1);
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case GeoguyAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case GeoguyAction.STATE_CHANGE_ANGRY:
                    // The state changes set only AIState and Speed; movement and animation stay as
                    // they were.
                    AIState = AIState.ANGRY;
                    Speed = _angryWalkSpeed;
                    break;
                case GeoguyAction.STATE_CHANGE_IDLE:
                    AIState = AIState.IDLE;
                    Speed = _walkSpeed;
                    break;
                case GeoguyAction.STAND_FACE_LEFT:
                    Face(-1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case GeoguyAction.STAND_FACE_RIGHT:
                    Face(1);
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case GeoguyAction.LEFTARM_SMASH_LEFT:
                    Smash(-1, "smash_leftarm");
                    break;
                case GeoguyAction.LEFTARM_SMASH_RIGHT:
                    Smash(1, "smash_leftarm");
                    break;
                case GeoguyAction.RIGHTARM_SMASH_LEFT:
                    Smash(-1, "smash_rightarm");
                    break;
                case GeoguyAction.RIGHTARM_SMASH_RIGHT:
                    Smash(1, "smash_rightarm");
                    break;
            }

            if (!PooBrain)
            {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        private void Smash(int direction, string animationName)
        {
            Face(direction);
            isMoving = false;
            _smashing = true;
            PlayAnimationOnce(animationName, 0.2f);
        }

        protected override void StartDeath()
        {
            // Unlike the chicken, it drops no items when it dies.
            base.StartDeath();
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", 0.25f);
        }

        /// <summary>
        /// Type byte, id, X, Y, whether it is angry, then the current action;
        /// NetworkDeserializeGeoGuy reads them after the type byte.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)LivingEntityType.GEOGUY);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
            // The angry flag comes before the action so that the reader can restore the state, and
            // with it the speed, before it replays the action.
            outmsg.Write(AIState == AIState.ANGRY);
            NetworkSerializeCurrentAction(outmsg);
        }

        public static GeoGuy NetworkDeserializeGeoGuy(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            GeoGuy geoGuy = new GeoGuy();
            geoGuy.LivingEntityID = id;
            geoGuy.X = x;
            geoGuy.Y = y;
            // PooBrain is set before the PerformAction calls below, so restoring the state and the
            // action sends nothing back.
            geoGuy.PooBrain = true;
            if (inmsg.ReadBoolean())
                geoGuy.PerformAction(GeoguyAction.STATE_CHANGE_ANGRY);
            geoGuy.NetworkDeserializeCurrentAction(inmsg);
            return geoGuy;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // The cast needs every GeoguyAction value to fit in a byte.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            // Replays any action, including a state change, through the same PerformAction the AI
            // uses.
            PerformAction((GeoguyAction)inmsg.ReadByte());
        }
    }
}
