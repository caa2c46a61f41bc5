/*
 * Small mob that wanders at random and, once any player comes within POP_RANGE, pops and sprays
 * NUM_PELLETS projectiles in an even fan. Only the side running its AI (PooBrain false) decides
 * actions. PerformAction applies each action and, on that side, sends it through the server;
 * copies built by NetworkDeserializePopper replay received actions through the same method. After
 * a pop, _popTimeRemaining counts down POP_DELAY milliseconds before players are checked again,
 * while the wander timer picks a new action every two to four seconds.
 */
using Microsoft.Xna.Framework;
using Lidgren.Network;
using SpaceGame.Utils;
using SpaceGame.Entities.Mobs;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Slow wanderer that pops when a player comes near, spraying a fan of pellets upward; it
    /// needs a while to fill up again before the next pop.
    /// </summary>
    class Popper : RiggedMob
    {
        private float _walkSpeed = .1f;

        /// <summary>
        /// A player this close makes it pop, at most once every POP_DELAY milliseconds.
        /// </summary>
        private static float POP_RANGE = 160f;
        private static int POP_DELAY = 3000;
        private static int NUM_PELLETS = 8;
        /// <summary>
        /// Degrees either side of straight up that the pellets spread over.
        /// </summary>
        private static float PELLET_SPREAD = 60f;
        private static float PELLET_SPEED = 8f;

        private PopperAction _curAction = PopperAction.STAND;
        /// <summary>
        /// Milliseconds until players are checked again; zero or below means it is ready to pop.
        /// </summary>
        private int _popTimeRemaining;

        /// <summary>
        /// Milliseconds since the last wander choice, and the randomly drawn wait until the next
        /// one. Both start at zero, so the first AI update picks an action at once.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        public Popper()
            : base(32, 32, 4f)
        {
            _livingEntityType = LivingEntityType.POPPER;
            Name = "Popper";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Popper/popper_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Popper/popper_walk"));
            AddAnimation("pop", ContentHandler.GetAnimation("Animations/Mobs/Popper/popper_pop"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Popper/popper_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 16;
            _animationOffsetY += 16;

            MaxHealth = 15f;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // A dying popper stops after the base update, so it neither senses players nor acts.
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
            int elapsed = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // While recharging, no player check happens. The countdown can fall below zero, which
            // still counts as ready.
            if (_popTimeRemaining > 0)
            {
                _popTimeRemaining -= elapsed;
            }
            else
            {
                foreach (PlayerEntity player in map.Players)
                {
                    if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, player.CurGlobalCenter.X, player.CurGlobalCenter.Y, POP_RANGE))
                    {
                        PerformAction(PopperAction.POP);
                        // Returning skips the wander choice for this frame, so the pop is not
                        // overwritten at once by a walk or a stand.
                        return;
                    }
                }
            }

            // A walk blocked by a wall forces the timer to its limit, so after the addition below
            // a new action is chosen in this same frame.
            if ((_curAction == PopperAction.WALK_LEFT && !_canMoveLeft) || (_curAction == PopperAction.WALK_RIGHT && !_canMoveRight))
            {
                _nextActionTime = _nextActionDelay;
            }

            _nextActionTime += elapsed;
            if (_nextActionTime >= _nextActionDelay)
            {
                _nextActionTime = 0;
                // The next choice comes after 2000 to 3999 milliseconds, since the upper bound of
                // Next is exclusive.
                _nextActionDelay = MathUtils.random.Next(2000, 4000);

                // Two separate draws: it stands half the time, and otherwise walks left or right a
                // quarter of the time each.
                if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(PopperAction.STAND);
                }
                else if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(PopperAction.WALK_LEFT);
                }
                else
                {
                    PerformAction(PopperAction.WALK_RIGHT);
                }
            }
        }

        /// <summary>
        /// A pop fires the pellets on every side that performs it, evenly fanned so that all
        /// sides fire the same; only the server's pellets do damage.
        /// </summary>
        private void PerformAction(PopperAction action)
        {
            _curAction = action;
            switch (action)
            {
                case PopperAction.WALK_LEFT:
                    // Left walks use the unflipped sprite and right walks the flipped one.
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case PopperAction.WALK_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;
                    PlayPersistentAnimation("walk", 0.25f);
                    break;
                case PopperAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", 0.25f);
                    break;
                case PopperAction.POP:
                    isMoving = false;
                    _popTimeRemaining = POP_DELAY;
                    PlayAnimationOnce("pop", 0.1f);
                    for (int i = 0; i < NUM_PELLETS; i++)
                    {
                        // Spreads the pellets evenly from -PELLET_SPREAD to +PELLET_SPREAD
                        // degrees. With 8 pellets and 60 degrees the step is 120/7, about 17.1,
                        // giving -60, -42.9, -25.7 and so on up to 60.
                        float degrees = -PELLET_SPREAD + i * (2 * PELLET_SPREAD / (NUM_PELLETS - 1));
                        EntityHandler.AddTopProjectile(GetMap(), new PopperPellet(CurGlobalCenter.X, Y, MathHelper.ToRadians(degrees), PELLET_SPEED, this));
                    }
                    break;
            }

            // Copies with PooBrain set only replay actions, so they never send them back.
            if (!PooBrain)
            {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        protected override void StartDeath()
        {
            base.StartDeath();
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", 0.25f);
        }

        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            // Only type, id and position are sent, so a newly built copy starts in its
            // constructor's stand animation until an action reaches it.
            outmsg.Write((byte)LivingEntityType.POPPER);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        public static Popper NetworkDeserializePopper(NetIncomingMessage inmsg)
        {
            // Reads the fields in the order NetworkSerialize writes them, starting after the type
            // byte.
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Popper popper = new Popper();
            popper.LivingEntityID = id;
            popper.X = x;
            popper.Y = y;
            // Set so that this copy runs no AI of its own and only plays actions it receives.
            popper.PooBrain = true;
            return popper;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // One byte per action: the enum is cast to a byte here and back in
            // NetworkDeserializeCurrentAction, which replays it through PerformAction, so a
            // received pop also spawns the pellets locally.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            PerformAction((PopperAction)inmsg.ReadByte());
        }
    }
}
