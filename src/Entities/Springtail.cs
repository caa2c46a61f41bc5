/*
 * Runs a small wandering creature whose authoritative copy picks stand, walk-left or walk-right at
 * random intervals and broadcasts each choice. Copies built by NetworkDeserializeSpringtail are
 * marked PooBrain, skip the AI and only replay actions read in NetworkDeserializeCurrentAction.
 * Death stops all of this, plays the death animation and, on a running server, drops one or two
 * nectar items. NetworkSerialize writes the type byte, id, X and Y in that order; the static
 * reader starts at the id, after that type byte.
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
    /// Small hopping bug that wanders about and leaves nectar when killed. The server's AI picks
    /// its actions; client copies replay them.
    /// </summary>
    class Springtail : RiggedMob
    {
        private float _walkSpeed = .3f;

        private SpringtailAction _curAction = SpringtailAction.STAND;

        /// <summary>
        /// Milliseconds since the last choice and the wait before the next one. Both start at 0, so
        /// the first AI update chooses at once, since 0 &gt;= 0.
        /// </summary>
        private int _nextActionTime;
        private int _nextActionDelay;

        public Springtail()
            : base(30, 20, 12f)
        {
            _livingEntityType = LivingEntityType.SPRINGTAIL;
            Name = "Springtail";

            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Springtail/springtail_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Springtail/springtail_walk"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Springtail/springtail_death"));
            StartAnimation("stand");

            _speed = _walkSpeed;

            _animationOffsetX += 15;
            _animationOffsetY += 4;

            MaxHealth = 5f;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // A dying springtail neither updates its awareness nor chooses actions.
            if (Dying)
            {
                return;
            }

            UpdateAwareness(gameTime);

            // PooBrain copies take their actions only from the network.
            if (!PooBrain)
            {
                UpdateWithAI(gameTime, map);
            }
        }

        private void UpdateWithAI(GameTime gameTime, Map map)
        {
            // A walk blocked in its own direction forces a new choice this update, unless the edge
            // check below returns first.
            if ((_curAction == SpringtailAction.WALK_LEFT && !_canMoveLeft) || (_curAction == SpringtailAction.WALK_RIGHT && !_canMoveRight))
            {
                _nextActionTime = _nextActionDelay;
            }

            _nextActionTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            // On an edge that is not a cliff the timer keeps running but no choice is made, so one
            // comes as soon as the springtail leaves the edge, if the delay has passed.
            if (IsOnEdge && !IsOnCliff)
            {
                return;
            }

            if (_nextActionTime >= _nextActionDelay)
            {
                _nextActionTime = 0;
                // Next's upper bound is exclusive, so the wait is 1000 to 1999 ms.
                _nextActionDelay = MathUtils.random.Next(1000, 2000);

                // Stand 30%, otherwise walk either way.
                double decision = MathUtils.random.NextDouble();
                // Chances are 30% stand, 35% walk left and 35% walk right (0.7 × 0.5 each).
                if (decision < 0.3)
                {
                    PerformAction(SpringtailAction.STAND);
                }
                else if (MathUtils.random.NextDouble() < 0.5)
                {
                    PerformAction(SpringtailAction.WALK_LEFT);
                }
                else
                {
                    PerformAction(SpringtailAction.WALK_RIGHT);
                }
            }
        }

        private void PerformAction(SpringtailAction springtailAction)
        {
            _curAction = springtailAction;
            switch (springtailAction)
            {
                case SpringtailAction.WALK_LEFT:
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;
                    PlayPersistentAnimation("walk", .25f);
                    break;
                case SpringtailAction.WALK_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;
                    PlayPersistentAnimation("walk", .25f);
                    break;
                case SpringtailAction.STAND:
                    isMoving = false;
                    PlayPersistentAnimation("stand", .25f);
                    break;
            }

            // Only the AI-driven copy broadcasts, so replayed actions are not sent on again.
            if (!PooBrain)
            {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        /// <summary>
        /// The server drops one or two springtail nectars.
        /// </summary>
        protected override void StartDeath()
        {
            base.StartDeath();
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", .25f);

            if (SpaceGame._server._serverRunning)
            {
                // Next(1, 3) yields 1 or 2.
                int numNectar = MathUtils.random.Next(1, 3);
                for (int i = 0; i < numNectar; i++)
                {
                    InventoryItem nectar = new MaterialSpringtailNectar();
                    // Centred horizontally and lifted by the nectar's height from the bottom edge.
                    // For example, with X=100, Width=30, Y=50, Height=20 and a nectar height of 8,
                    // it pops at (115, 62).
                    GetMap().PopItemAt(X + Width / 2, Y + Height - nectar.Height, nectar, 5f, 7f);
                }
            }
        }

        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)LivingEntityType.SPRINGTAIL);
            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        public static Springtail NetworkDeserializeSpringtail(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            Springtail springtail = new Springtail();
            springtail.LivingEntityID = id;
            springtail.X = x;
            springtail.Y = y;
            // Marks this copy as network-driven, so it never runs the AI or broadcasts actions.
            springtail.PooBrain = true;
            return springtail;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // One byte per action; the reader casts it back and replays it through PerformAction.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            PerformAction((SpringtailAction)inmsg.ReadByte());
        }
    }
}
