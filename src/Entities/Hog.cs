/*
 * Runs a wild hog whose behaviour is funnelled through PerformAction, which sets direction, speed,
 * flip and animation for one HogAction. Unless PooBrain is set, it also sends that action through
 * the server. Update runs the idle timer or the angry chase each frame, while DamagedByEntity,
 * only where the server runs, supplies the target and anger. A hog built by NetworkDeserializeHog
 * gets PooBrain, so it skips its own AI and only replays bytes handed to
 * NetworkDeserializeCurrentAction. Death stops movement, plays "die" and, on the server, pops raw
 * bacon, hide and bone items at the hog's feet.
 */
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Items;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Mobs;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Wild hog. It wanders while left alone; whoever hurts it makes it angry, and it runs at them
    /// and gores them with its head until they are dead or out of its sight.
    /// </summary>
    class Hog : RiggedMob
    {
        /// <summary>
        /// PerformAction copies one of these two into Speed: walk for wandering, run for chasing.
        /// </summary>
        private float _walkSpeed = .2f;
        private float _runSpeed = .9f;

        /// <summary>
        /// Pixels between the hog's centre and its target's at which it attacks.
        /// </summary>
        private static float ATTACK_RANGE = 60f;

        /// <summary>
        /// The last action given to PerformAction. It goes over the network as a single byte, and
        /// the angry AI compares against it so a run is not re-issued every frame.
        /// </summary>
        private HogAction _curAction = HogAction.STAND;
        /// <summary>
        /// Set when an attack starts and cleared by the next animationComplete trigger; while it is
        /// true the angry AI chooses nothing new.
        /// </summary>
        private bool _attacking;

        /// <summary>
        /// Milliseconds since the last idle choice. With both this and the delay starting at 0, the
        /// first idle update already passes the check and picks an action.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        public Hog()
            : base(56, 40, 6f)
        {
            _livingEntityType = LivingEntityType.HOG;
            Name = "Hog";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Hog/hog_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Hog/hog_walk"));
            AddAnimation("run", ContentHandler.GetAnimation("Animations/Mobs/Hog/hog_run"));
            AddAnimation("attack", ContentHandler.GetAnimation("Animations/Mobs/Hog/hog_attack"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Hog/hog_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 28;
            _animationOffsetY += 8;

            MaxHealth = 30f;
            ViewRange = 800f;
            _meleeDamage = 10;

            BoneCollisionPoint bcp = new BoneCollisionPoint();
            bcp.BoneName = "hog_head";
            bcp.CollisionPointTextureOffset = new Vector2(-20, 10);
            BoneCollisionPoints.Add(bcp);
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            // Any animation's completion clears the flag, not only the attack's; the base handler
            // still runs afterwards.
            if (e.TriggerString == "animationComplete")
            {
                _attacking = false;
            }
            base.KeyframeTriggerEvent(sender, e);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // A dying hog still gets the base update but no awareness, AI or melee.
            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            // PooBrain copies skip their own AI and move only by actions received through
            // NetworkDeserializeCurrentAction; melee still updates for them.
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

            UpdateMelee(gameTime);
        }

        private void UpdateAI_Idle(GameTime gameTime)
        {
            // Walking into a blocked side forces the timer up to the delay, so after the elapsed
            // time is added the check below passes and a new action is chosen this frame.
            if ((_curAction == HogAction.WALK_LEFT && !_canMoveLeft) || (_curAction == HogAction.WALK_RIGHT && !_canMoveRight))
            {
                _nextActionTime = _nextActionDelay;
            }

            _nextActionTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            // While IsOnEdge is true and IsOnCliff false no new action is picked, but the timer
            // keeps counting, so a choice comes on the first frame after this clears.
            if (IsOnEdge && !IsOnCliff)
            {
                return;
            }

            if (_nextActionTime >= _nextActionDelay)
            {
                _nextActionTime = 0;
                // Next(1000, 3000) gives 1000 to 2999 ms until the next choice.
                _nextActionDelay = MathUtils.random.Next(1000, 3000);

                // Stand 40%, otherwise walk either way.
                if (MathUtils.random.NextDouble() < 0.4)
                {
                    PerformAction(HogAction.STAND);
                }
                else if (MathUtils.random.NextDouble() < 0.5)
                {
                    // The second draw is independent, so each walk direction ends up about 0.6 ×
                    // 0.5 = 30% likely.
                    PerformAction(HogAction.WALK_LEFT);
                }
                else
                {
                    PerformAction(HogAction.WALK_RIGHT);
                }
            }
        }

        /// <summary>
        /// Runs at the target and attacks it once within reach; calms down when the target is
        /// gone, dying or farther away than ViewRange.
        /// </summary>
        private void UpdateAI_Angry()
        {
            // Clears the target, goes idle and stands, returning before Target is read below.
            if (HasLostTarget())
            {
                Target = null;
                AIState = AIState.IDLE;
                PerformAction(HogAction.STAND);
                return;
            }

            // Once started, an attack plays out even if the target moves, until animationComplete
            // clears the flag.
            if (_attacking)
            {
                return;
            }

            // The sign of dx picks the side; dx of 0 counts as left.
            float dx = Target.CurGlobalCenter.X - CurGlobalCenter.X;
            // E.g. a target centre 50 px to the right is within 60, giving ATTACK_RIGHT; at 100 px
            // to the right the hog gets RUN_RIGHT instead.
            if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, ATTACK_RANGE))
            {
                PerformAction(dx > 0 ? HogAction.ATTACK_RIGHT : HogAction.ATTACK_LEFT);
            }
            else if (dx > 0 && _curAction != HogAction.RUN_RIGHT)
            {
                PerformAction(HogAction.RUN_RIGHT);
            }
            else if (dx <= 0 && _curAction != HogAction.RUN_LEFT)
            {
                PerformAction(HogAction.RUN_LEFT);
            }
        }

        /// <summary>
        /// Only the server reacts: the damager becomes the target and the hog turns angry.
        /// </summary>
        public override void DamagedByEntity(DynamicEntity entityDamager)
        {
            if (SpaceGame._server._serverRunning)
            {
                // A new damager replaces any earlier target.
                Target = entityDamager;
                AIState = AIState.ANGRY;
            }
        }

        private void PerformAction(HogAction hogAction)
        {
            // Set before the switch, so the new action is already current when it is sent below.
            _curAction = hogAction;
            switch (hogAction)
            {
                case HogAction.WALK_LEFT:
                case HogAction.WALK_RIGHT:
                case HogAction.RUN_LEFT:
                case HogAction.RUN_RIGHT:
                    bool left = hogAction == HogAction.WALK_LEFT || hogAction == HogAction.RUN_LEFT;
                    bool run = hogAction == HogAction.RUN_LEFT || hogAction == HogAction.RUN_RIGHT;
                    Direction = left ? -1 : 1;
                    // isFlipped means facing right; Direction is -1 for left and +1 for right.
                    isFlipped = !left;
                    isMoving = true;
                    Speed = run ? _runSpeed : _walkSpeed;
                    PlayPersistentAnimation(run ? "run" : "walk", .25f);
                    break;
                case HogAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", .25f);
                    break;
                case HogAction.ATTACK_LEFT:
                case HogAction.ATTACK_RIGHT:
                    Direction = hogAction == HogAction.ATTACK_LEFT ? -1 : 1;
                    isFlipped = hogAction == HogAction.ATTACK_RIGHT;
                    isMoving = false;
                    // Stops the angry AI from choosing until the one-shot attack animation
                    // completes.
                    _attacking = true;
                    PlayAnimationOnce("attack", .15f);
                    break;
            }

            // A PooBrain copy replays received actions without sending them on again.
            if (!PooBrain)
            {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        /// <summary>
        /// The server drops one to three raw bacons, up to one hide and up to two bones.
        /// </summary>
        protected override void StartDeath()
        {
            base.StartDeath();
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", .25f);

            // Loot is created only where the server is running.
            if (SpaceGame._server._serverRunning)
            {
                // Next(1, 4) gives 1 to 3 bacons, Next(0, 2) below 0 or 1 hides, Next(0, 3) 0 to 2
                // bones.
                int numBacon = MathUtils.random.Next(1, 4);
                for (int i = 0; i < numBacon; i++)
                {
                    InventoryItem bacon = new MaterialRawBacon();
                    // Each item appears at the hog's horizontal centre, raised by its own height
                    // from the hog's bottom edge.
                    GetMap().PopItemAt(X + Width / 2, Y + Height - bacon.Height, bacon, 5f, 7f);
                }

                int numHides = MathUtils.random.Next(0, 2);
                for (int i = 0; i < numHides; i++)
                {
                    InventoryItem hide = new MaterialHide();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - hide.Height, hide, 5f, 7f);
                }

                int numBones = MathUtils.random.Next(0, 3);
                for (int i = 0; i < numBones; i++)
                {
                    InventoryItem bone = new MaterialBone();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - bone.Height, bone, 5f, 7f);
                }
            }
        }

        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            // The type byte goes first, then ID, X and Y; NetworkDeserializeHog reads only ID, X
            // and Y in that order, so the type byte must already be read.
            outmsg.Write((byte)LivingEntityType.HOG);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        public static Hog NetworkDeserializeHog(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Hog hog = new Hog();
            hog.LivingEntityID = id;
            hog.X = x;
            hog.Y = y;
            // Marks the copy as driven by received actions instead of its own AI.
            hog.PooBrain = true;
            return hog;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // The HogAction value is cast to one byte, which NetworkDeserializeCurrentAction reads
            // back and replays.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            // Replaying through PerformAction sets direction, speed, flip and animation locally,
            // just as on the sending side.
            PerformAction((HogAction)inmsg.ReadByte());
        }
    }
}
