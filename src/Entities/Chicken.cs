/*
 * Runs a farm chicken as a timer-driven state machine. On the instance whose PooBrain is false,
 * UpdateWithAI adds frame time to a counter, picks an action whenever the counter reaches a
 * randomly rolled delay, and hands it to PerformAction, which sets movement and animation and
 * broadcasts the action. Copies built by NetworkDeserializeChicken have PooBrain set, so they skip
 * the AI and change only when NetworkDeserializeCurrentAction replays a received action through
 * the same PerformAction. The egg countdown runs alongside the action timer and takes priority
 * over the random choice once it reaches zero.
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
    /// Farm bird. On the server its AI wanders, pecks, scratches and roosts at random, and lays an
    /// egg whenever its egg time has come round; client copies only replay the actions they
    /// receive.
    /// </summary>
    class Chicken : RiggedMob
    {
        /// <summary>
        /// Copied into _speed by the constructor; no other use is shown here.
        /// </summary>
        private float _walkSpeed = .2f;

        /// <summary>
        /// The last action passed to PerformAction; the blocked-walk check reads it, and it is sent
        /// over the network as one byte.
        /// </summary>
        private ChickenAction _curAction = ChickenAction.STAND;

        /// <summary>
        /// Milliseconds since the last decision, compared with _nextActionDelay. Both start at 0,
        /// so the first AI update makes a decision at once because 0 &gt;= 0.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        /// <summary>
        /// Milliseconds until the chicken lays its next egg; its next action once this has run
        /// out is laying one.
        /// </summary>
        private int _eggTimeRemaining;
        /// <summary>
        /// Random.Next excludes its upper bound, so each wait is 60000 to 179999 ms.
        /// </summary>
        private static int MIN_EGG_TIME = 60000;
        private static int MAX_EGG_TIME = 180000;

        public Chicken()
            : base(24, 28, 6f)
        {
            _livingEntityType = LivingEntityType.CHICKEN;
            Name = "Chicken";

            // PerformAction and StartDeath look these animations up by their keys, so each key
            // must match the name those methods use.
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_walk"));
            AddAnimation("peck", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_peck"));
            AddAnimation("scratch", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_scratch"));
            AddAnimation("roost", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_roost"));
            AddAnimation("lay_egg", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_lay_egg"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Chicken/chicken_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            // These values are added to the offsets the base class has already set, not put in
            // place of them.
            _animationOffsetX += 12;
            _animationOffsetY += 6;

            MaxHealth = 5f;
            // Client copies roll this too, but on a copy the value never counts down because
            // UpdateWithAI does not run there.
            _eggTimeRemaining = MathUtils.random.Next(MIN_EGG_TIME, MAX_EGG_TIME);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            // The base update runs before the Dying check, so a dying chicken is still updated by
            // the base class but makes no further decisions.
            base.Update(gameTime, map);

            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            if (!PooBrain)
            {
                UpdateWithAI(gameTime, map);
            }
        }

        private void UpdateWithAI(GameTime gameTime, Map map)
        {
            // Blocked while walking: the next decision is made this frame.
            if ((_curAction == ChickenAction.WALK_LEFT && !_canMoveLeft) || (_curAction == ChickenAction.WALK_RIGHT && !_canMoveRight))
            {
                _nextActionTime = _nextActionDelay;
            }

            // The elapsed time is cut down to whole milliseconds, so a 16.67 ms frame counts as
            // 16.
            int elapsed = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            _nextActionTime += elapsed;
            // Once the countdown reaches zero or below, it stays there until LAY_EGG resets it.
            if (_eggTimeRemaining > 0)
            {
                _eggTimeRemaining -= elapsed;
            }

            // No decisions on an edge that is not a cliff, as for the other walkers.
            if (IsOnEdge && !IsOnCliff)
            {
                // Both timers have already advanced at this point, so a decision that falls due on
                // such an edge waits until the chicken leaves it, and the current action carries
                // on until then.
                return;
            }

            if (_nextActionTime >= _nextActionDelay)
            {
                // The counter resets and a new delay of 1000 to 1999 ms is rolled before the
                // action is chosen, so an egg or a normal action both get this delay.
                _nextActionTime = 0;
                _nextActionDelay = MathUtils.random.Next(1000, 2000);

                if (_eggTimeRemaining <= 0)
                {
                    PerformAction(ChickenAction.LAY_EGG);
                    return;
                }

                // Stand 20%, walk 40% split by direction, peck 20%, scratch 10%, roost 10%; a
                // roost lasts longer than the rest.
                double decision = MathUtils.random.NextDouble();
                // Example: a draw of 0.45 fails the 0.2 and 0.4 tests and passes 0.6, so the
                // chicken walks right.
                if (decision < 0.2)
                {
                    PerformAction(ChickenAction.STAND);
                }
                else if (decision < 0.4)
                {
                    PerformAction(ChickenAction.WALK_LEFT);
                }
                else if (decision < 0.6)
                {
                    PerformAction(ChickenAction.WALK_RIGHT);
                }
                else if (decision < 0.8)
                {
                    PerformAction(ChickenAction.PECK);
                }
                else if (decision < 0.9)
                {
                    PerformAction(ChickenAction.SCRATCH);
                }
                else
                {
                    PerformAction(ChickenAction.ROOST);
                    // This replaces the delay rolled above with 3000 to 5999 ms.
                    _nextActionDelay = MathUtils.random.Next(3000, 6000);
                }
            }
        }

        /// <summary>
        /// The sprite is flipped when facing right. Laying an egg drops it at the chicken's feet
        /// on the server and starts the wait for the next one.
        /// </summary>
        private void PerformAction(ChickenAction chickenAction)
        {
            // The action is stored first, so NetworkSerializeCurrentAction sends the action that
            // was just applied.
            _curAction = chickenAction;
            switch (chickenAction)
            {
                case ChickenAction.WALK_LEFT:
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;
                    PlayPersistentAnimation("walk", .25f);
                    break;
                case ChickenAction.WALK_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;
                    PlayPersistentAnimation("walk", .25f);
                    break;
                case ChickenAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", .25f);
                    break;
                case ChickenAction.PECK:
                    isMoving = false;
                    PlayAnimationOnce("peck", .25f);
                    break;
                case ChickenAction.SCRATCH:
                    isMoving = false;
                    PlayAnimationOnce("scratch", .25f);
                    break;
                case ChickenAction.ROOST:
                    isMoving = false;
                    PlayPersistentAnimation("roost", .25f);
                    break;
                case ChickenAction.LAY_EGG:
                    isMoving = false;
                    PlayAnimationOnce("lay_egg", .25f);
                    _eggTimeRemaining = MathUtils.random.Next(MIN_EGG_TIME, MAX_EGG_TIME);
                    // Every instance that performs LAY_EGG resets its timer, but only a running
                    // server spawns the egg, so a replay on a client copy adds no second egg.
                    if (SpaceGame._server._serverRunning)
                    {
                        InventoryItem egg = new MaterialBrownEgg();
                        // The egg starts at the chicken's horizontal centre, raised by its own
                        // height so that it sits at the chicken's feet.
                        GetMap().PopItemAt(X + Width / 2, Y + Height - egg.Height, egg, 1f, 2f);
                    }
                    break;
            }

            if (!PooBrain)
            {
                // Copies skip this step, so a replayed action is not echoed back out.
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        /// <summary>
        /// The server drops one raw poultry and one to three feathers.
        /// </summary>
        protected override void StartDeath()
        {
            base.StartDeath();
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", .25f);

            // The drops are spawned only on a running server, so client copies that also start
            // dying add no duplicate items.
            if (SpaceGame._server._serverRunning)
            {
                InventoryItem item = new MaterialRawPoultry();
                GetMap().PopItemAt(X + Width / 2, Y + Height - item.Height, item, 5f, 7f);

                int numFeathers = MathUtils.random.Next(1, 4);
                for (int i = 0; i < numFeathers; i++)
                {
                    item = new MaterialFeather();
                    GetMap().PopItemAt(X + Width / 2, Y + Height - item.Height, item, 5f, 7f);
                }
            }
        }

        /// <summary>
        /// Type byte, then id, X and Y; NetworkDeserializeChicken reads them after the type byte.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            // The order of the writes is the wire format; NetworkDeserializeChicken must read the
            // fields in the same order.
            outmsg.Write((byte)LivingEntityType.CHICKEN);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        /// <summary>
        /// No action is part of this message, so a new copy stands until the next action message
        /// arrives. Setting PooBrain turns off its AI and its broadcasts.
        /// </summary>
        public static Chicken NetworkDeserializeChicken(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Chicken chicken = new Chicken();
            chicken.LivingEntityID = id;
            chicken.X = x;
            chicken.Y = y;
            chicken.PooBrain = true;
            return chicken;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // The cast needs every ChickenAction value to fit in a byte.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            // Replays the received action on the copy; because the copy has PooBrain set, it does
            // not send the action again.
            PerformAction((ChickenAction)inmsg.ReadByte());
        }
    }
}
