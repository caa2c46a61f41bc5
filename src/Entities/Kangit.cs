/*
 * A small rigged mob that picks timed actions when not PooBrain. It wanders at random while idle,
 * and flees from a player who hurt it for as long as it can still see that player. Each action
 * sets direction, facing, speed, animation and the delay before the next choice, and is broadcast
 * through the server unless the instance is PooBrain. PooBrain copies come from
 * NetworkDeserializeKangit and replay received actions through NetworkDeserializeCurrentAction. On
 * death it plays "die" and, while the server runs, drops raw red meat and feathers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Mobs;
using SpaceGame.Utils;
using SpaceGame.Items;

namespace SpaceGame.Entities {
    class Kangit : RiggedMob {

        /// <summary>
        /// Milliseconds gathered since the last action, compared against _nextActionDelay.
        /// </summary>
        private int _nextActionTime;
        /// <summary>
        /// Starts at 0, so the first AI update already meets the threshold and picks an action.
        /// </summary>
        private int _nextActionDelay;
        private KangitAction _curAction = KangitAction.STAND;
        private float _walkSpeed = .15f;
        private float _runSpeed = .35f;

        public Kangit()
            : base(28, 30, 6f) {

            _livingEntityType = LivingEntityType.KANGIT;
            this.Name = "Kangit";
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Kangit/kangit_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Kangit/kangit_walk"));
            AddAnimation("run", ContentHandler.GetAnimation("Animations/Mobs/Kangit/kangit_run"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Kangit/kangit_death"));
            StartAnimation("stand");
            _speed = _walkSpeed;
            _jumpHeight = 6f;
            _animationOffsetX += 15;
            _animationOffsetY += 9;
            this.MaxHealth = 10f;
        }

        #region Updates

        public override void Update(GameTime gameTime, Map map) {
            base.Update(gameTime, map);
            // The base update still runs for a dying mob, but no further decisions are made.
            if (Dying) {
                return;
            }

            UpdateAwareness(gameTime);

            if (!PooBrain) {

                UpdateWithAI(gameTime, map);

            } else {
                UpdatePooBrain(gameTime, map);
            }
            
        }

        private void UpdateWithAI(GameTime gameTime, Map map) {

            // Milliseconds is the millisecond component of the elapsed TimeSpan, which equals the
            // whole elapsed time for frames shorter than a second.
            _nextActionTime += gameTime.ElapsedGameTime.Milliseconds;

            if (_nextActionTime >= _nextActionDelay) {

                _nextActionTime = 0;


                // A scared kangit flees: a target with a smaller X makes it run right, and any
                // other target makes it run left. Losing line of sight clears the target and
                // returns it to IDLE.
                if(this.AIState == AIState.SCARED && Target != null) {
                    if(!HasLOSTo(new IntPoint((int)this.CurGlobalCenter.X, (int)this.CurGlobalCenter.Y), new IntPoint((int)Target.CurGlobalCenter.X, (int)Target.CurGlobalCenter.Y), map)) {
                        Target = null;
                        this.AIState = AIState.IDLE;
                    }
                    else if (Target.CurGlobalCenter.X < this.CurGlobalCenter.X) {
                        PerformAction(KangitAction.RUN_RIGHT);
                    }
                    else {
                        PerformAction(KangitAction.RUN_LEFT);
                    }
                    
                }
               
                // This check follows the scared branch in the same tick, so a kangit that just
                // lost its target picks an idle action at once. The odds are 35% stand, then half
                // of the remaining 65% each: 32.5% walk left and 32.5% walk right.
                if (this.AIState == AIState.IDLE) {
                    double random = MathUtils.random.NextDouble();
                    if (random < .35) {
                        PerformAction(KangitAction.STAND);
                        return;
                    }
                    random = MathUtils.random.NextDouble();
                    if (random < .5) {
                        PerformAction(KangitAction.WALK_LEFT);
                        return;
                    }
                    PerformAction(KangitAction.WALK_RIGHT);
                }
            }
        }

        public override void DamagedByEntity(DynamicEntity entityDamager) {
            // It reacts only while the server runs and only to damage from players.
            if (SpaceGame._server._serverRunning) {
                if(entityDamager is PlayerEntity) {
                    this.AIState = AIState.SCARED;
                    this.Target = entityDamager;
                    // Setting the timer equal to the delay makes the next AI update pass the
                    // threshold, so fleeing starts on that update.
                    _nextActionTime = _nextActionDelay;
                }
            }
        }

        /// <summary>
        /// PooBrain instances decide nothing here; their actions arrive through
        /// NetworkDeserializeCurrentAction.
        /// </summary>
        private void UpdatePooBrain(GameTime gameTime, Map map) {
        }

        #endregion

        #region AI

        /// <summary>
        /// Left moves set Direction -1 with isFlipped false, and right moves set 1 with true. Walk
        /// and stand wait 1000 to 2000 ms, and runs wait 2000 to 4000 ms, as bounds for
        /// MathUtils.random.Next. STAND keeps the previous speed and only stops movement.
        /// </summary>
        private void PerformAction(KangitAction sheepAction) {
            _curAction = sheepAction;
            switch (sheepAction) {
                case KangitAction.WALK_LEFT:
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;
                    // The transition starts only if another animation is playing, so repeating an
                    // action does not restart the blend.
                    if (_animationPlayer.CurrentAnimation != "walk") {
                        _animationPlayer.TransitionToAnimation("walk", .25f);
                    }
                    _nextActionDelay = MathUtils.random.Next(1000, 2000);
                    this.Speed = _walkSpeed;
                    break;
                case KangitAction.WALK_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;
                    if (_animationPlayer.CurrentAnimation != "walk") {
                        _animationPlayer.TransitionToAnimation("walk", .25f);
                    }
                    _nextActionDelay = MathUtils.random.Next(1000, 2000);
                    this.Speed = _walkSpeed;
                    break;
                case KangitAction.RUN_LEFT:
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;
                    if (_animationPlayer.CurrentAnimation != "run") {
                        _animationPlayer.TransitionToAnimation("run", .25f);
                    }
                    this.Speed = _runSpeed;
                    _nextActionDelay = MathUtils.random.Next(2000, 4000);
                    break;
                case KangitAction.RUN_RIGHT:
                    Direction = 1;
                    isFlipped = true;
                    isMoving = true;
                    if (_animationPlayer.CurrentAnimation != "run") {
                        _animationPlayer.TransitionToAnimation("run", .25f);
                    }
                    this.Speed = _runSpeed;
                    _nextActionDelay = MathUtils.random.Next(2000, 4000);
                    break;
                case KangitAction.STAND:
                    isMoving = false;
                    if (_animationPlayer.CurrentAnimation != "stand") {
                        _animationPlayer.TransitionToAnimation("stand", .25f);
                    }
                    _nextActionDelay = MathUtils.random.Next(1000, 2000);
                    break;
            }

            // Only non-PooBrain instances broadcast, so replaying a received action does not send
            // it out again.
            if (!PooBrain) {
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        #endregion

        #region Death
        protected override void StartDeath() {
            base.StartDeath();
            // Movement stops after the base death logic and before the death animation starts.
            isMoving = false;
            _animationPlayer.TransitionToAnimation("die", .25f);
            // Drops are spawned only while the server is running.
            if (SpaceGame._server._serverRunning) {
                InventoryItem i = new Entities.Items.Materials.MaterialRawRedMeat();
                // Each item pops at the mob's horizontal center, with the item's bottom at the
                // mob's bottom edge.
                this.GetMap().PopItemAt(X + Width/2, Y + Height - i.Height, i, 5f, 7f);
                // The feather count is drawn from MathUtils.random.Next(2, 4), and every feather
                // pops at the same point as the meat.
                int numFeathers = MathUtils.random.Next(2, 4);
                for(int n = 0; n < numFeathers; n++) {
                    i = new Entities.Items.Materials.MaterialFeather();
                    this.GetMap().PopItemAt(X + Width/2, Y + Height - i.Height, i, 5f, 7f);
                }
            }
        }
        #endregion

        #region Networking

        /// <summary>
        /// Writes entity type, ID, X, Y in that order.
        /// </summary>
        public override void NetworkSerialize(Lidgren.Network.NetOutgoingMessage outmsg) {
            outmsg.Write((byte)LivingEntityType.KANGIT);
            outmsg.Write(LivingEntityID);//int
            outmsg.Write(X);//float
            outmsg.Write(Y);//float
        }

        /// <summary>
        /// Reads ID, X and Y in the order NetworkSerialize writes them after the entity type byte.
        /// The new instance is marked PooBrain so it follows the server.
        /// </summary>
        public static Kangit NetworkDeserializeKangit(Lidgren.Network.NetIncomingMessage inmsg) {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();
            Kangit s = new Kangit();
            s.LivingEntityID = id;
            s.X = x;
            s.Y = y;
            s.PooBrain = true;
            return s;
        }

        public override void NetworkSerializeCurrentAction(Lidgren.Network.NetOutgoingMessage outmsg) {
            // The action is written as one byte, so its values must fit in 0 to 255;
            // NetworkDeserializeCurrentAction reads it back with ReadByte.
            outmsg.Write((byte)_curAction);//int
        }

        public override void NetworkDeserializeCurrentAction(Lidgren.Network.NetIncomingMessage inmsg) {
            // The received action goes through PerformAction, which also resets animation, speed
            // and delay locally.
            KangitAction sAction = (KangitAction)inmsg.ReadByte();
            PerformAction(sAction);
        }

        #endregion
    }
}
