/*
 * Implements a wandering sheep mob. On the AI path, Update picks a random action whenever its
 * delay has elapsed. PerformAction then sets direction, facing, movement and animation, and
 * broadcasts the action. Sheep built from network data are marked PooBrain: they skip the AI and
 * only apply actions received through NetworkDeserializeCurrentAction. On death the sheep stops
 * and plays its death animation. When the server is running, it also pops random bones, meat, hide
 * and wool at its feet.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Entities;
using SpaceGame.Entities.Mobs;

using SpaceGame.Items;
using SpaceGame.Entities.Items.Blueprints;
using SpaceGame.Utils;
using Lidgren.Network;

namespace SpaceGame.Entities
{
    class Sheep : RiggedMob
    {
        /// <summary>
        /// Copied into _speed by the constructor; it is the only speed the shown code sets.
        /// </summary>
        float _walkSpeed = .15f;

        Vector2 _lastJumpPos = new Vector2(0, 0);
        int _noJumpTime;

        bool _laidEgg;

        #region NPC AI Stuff

        // Stand, walk, look around, etc etc yeah
        SheepAction _curAction = SheepAction.STAND;


        // We need this to prevent sheep from rapidly changing states.
        int _nextActionTime;
        /// <summary>
        /// _nextActionTime counts milliseconds since the last decision, and _nextActionDelay is the
        /// threshold, drawn from 1000..1999. Both start at 0, so the first decision comes on the
        /// first eligible frame.
        /// </summary>
        int _nextActionDelay;

        #endregion

        public Sheep()
            : base(70, 56, 6)  // sheeps are awful jumpers
        {
            _livingEntityType = LivingEntityType.SHEEP;

            Name = "Sheep";
            
            AddAnimation("stand", ContentHandler.GetAnimation("Animations/Mobs/Sheep/sheep_default"));
            AddAnimation("walk", ContentHandler.GetAnimation("Animations/Mobs/Sheep/sheep_walk"));
            AddAnimation("die", ContentHandler.GetAnimation("Animations/Mobs/Sheep/sheep_death"));

            StartAnimation("stand");

            _speed = _walkSpeed;
            _jumpHeight = 6; //Sheeps are terrible jumpers; heck
            
            // Shifts the drawn rig by 35, 13 relative to the entity position.
            _animationOffsetX += 35;
            _animationOffsetY += 13;			

			MaxHealth = 10.0f;
        }

        public override void Update(GameTime gameTime, Map map) // MASSSIVE HACK!!!!!!!!
        {
            // The base update runs first. A dying sheep then gets no awareness or AI update, so
            // its death animation is not overridden.
            base.Update(gameTime, map);

            if (Dying)
            {
                return;
            }

            // Update awareness as to whether there is a player close or not
            UpdateAwareness(gameTime);

            // I don't really like polymorphic switches, so I use a bool switch to decide when to use my AI or when to look for commands from a player

            if (PooBrain == false)
            {
                UpdateWithAI(gameTime, map);
            }
            else
            {
                UpdatePooBrain(gameTime, map);
            }
        }

        private void UpdateWithAI(GameTime gameTime, Map map)
        {
            // Bools to check to see if the sheep can move in the direction that it wants
            // If it can't move in the direction it wants, hurry up its nextAction time
            if (_curAction == SheepAction.WALK_LEFT)
            {
                // If the sheep is blocked while walking, raising the timer to the delay forces a
                // new decision this frame, unless it is on an edge.
                if (!_canMoveLeft)
                {
                    _nextActionTime = _nextActionDelay;
                }
            }
            else if (_curAction == SheepAction.WALK_RIGHT)
            {
                if (!_canMoveRight)
                {
                    _nextActionTime = _nextActionDelay;
                }
            }

            // Uses ElapsedGameTime.Milliseconds, the whole-millisecond component, rather than
            // TotalMilliseconds.
            _nextActionTime += gameTime.ElapsedGameTime.Milliseconds;

            // Check to see if the sheep can make a decision
            bool canMakeDecision = true;
            // No decision is made on an edge that is not a cliff, so the current action continues
            // there while the timer keeps counting.
            if (IsOnEdge && !IsOnCliff)
            {
                canMakeDecision = false;
            }

            if (canMakeDecision && _nextActionTime >= _nextActionDelay) 
            {
                _nextActionTime = 0;

                // A 35% chance to stand; otherwise left or right at 50/50, so each walk direction
                // has a 32.5% chance.
                double decision = MathUtils.random.NextDouble();
                // Stand still
                if (decision < 0.35)
                {
                    PerformAction(SheepAction.STAND);
                    _nextActionDelay = MathUtils.random.Next(1000, 2000);
                }
                else
                {
                    // Randomly pick a direction to walk
                    decision = MathUtils.random.NextDouble();
                    if (decision < 0.5)
                    {
                        PerformAction(SheepAction.WALK_LEFT);
                        _nextActionDelay = MathUtils.random.Next(1000, 2000);
                    }
                    else
                    {
                        PerformAction(SheepAction.WALK_RIGHT);
                        _nextActionDelay = MathUtils.random.Next(1000, 2000);
                    }
                }
            }
        }

        private void UpdatePooBrain(GameTime gameTime, Map map)
        {
            
        }

        private void PerformAction(SheepAction sheepAction)
        {
            _curAction = sheepAction;

            switch (sheepAction)
            {
                case SheepAction.WALK_LEFT:
                {
                    // WALK_LEFT sets Direction -1 and isFlipped false, the opposite of WALK_RIGHT.
                    Direction = -1;
                    isFlipped = false;
                    isMoving = true;

                    PlayPersistentAnimation("walk", 0.25f);

                    break;
                }
                case SheepAction.WALK_RIGHT:
                {
                    Direction = 1; // Looks right, backwards due to sprite issues
                    isFlipped = true;
                    isMoving = true;

                    PlayPersistentAnimation("walk", 0.25f);

                    break;
                }
                case SheepAction.STAND:
                {
                    // STAND leaves Direction and isFlipped unchanged, so the sheep keeps facing
                    // its last way.
                    isMoving = false;

                    PlayPersistentAnimation("stand", 0.25f);
                    
                    break;
                }
            }
            // Tell our client what the server is would do to us
            if (!PooBrain)
            {
                // Only an AI-driven sheep broadcasts, so a PooBrain sheep replaying a received
                // action does not send it back.
                SpaceGame._server.NEWSendLivingEntityAction(this);
            }
        }

        protected override void StartDeath()
        {
            base.StartDeath();

            isMoving = false; // HACK

            // HACK PLEASE FIX
            _animationPlayer.TransitionToAnimation("die", 0.25f);

            // drop a handful of bones
            if (SpaceGame._server._serverRunning)
            {
                // The upper bound of Next is exclusive: 0–2 bones, 0–2 meat, 0–1 hide and 1–2
                // wool, so every death on a running server drops at least one wool.
                int numBones = MathUtils.random.Next(0, 3);
                for (int i = 0; i < numBones; i++)
                {
                    InventoryItem bone = new Entities.Items.Materials.MaterialBone();

                    // Each item pops from the sheep's horizontal centre, with its bottom edge
                    // level with the sheep's bottom edge.
                    GetMap().PopItemAt(X + (Width / 2), Y + Height - bone.Height, bone, 5f, 7f);
                }

                // drop some meat
                int numMeat = MathUtils.random.Next(0, 3);
                for (int i = 0; i < numMeat; i++)
                {
                    InventoryItem meat = new Entities.Items.Materials.MaterialRawRedMeat();

                    GetMap().PopItemAt(X + (Width / 2), Y + Height - meat.Height, meat, 5f, 7f);
                }

                // drop hide
                int hideNum = MathUtils.random.Next(0, 2);
                for (int i = 0; i < hideNum; i++)
                {
                    InventoryItem hide = new Entities.Items.Materials.MaterialHide();

                    GetMap().PopItemAt(X + (Width / 2), Y + Height - hide.Height, hide, 5f, 7f);
                }

                // drop wool
                int woolNum = MathUtils.random.Next(1, 3);
                for (int i = 0; i < woolNum; i ++)
                {
                    InventoryItem wool = new Entities.Items.Materials.MaterialWool();

                    GetMap().PopItemAt(X + (Width / 2), Y + Height - wool.Height, wool, 5f, 7f);
                }
                
            }
        }

        /// <summary>
        /// Writes the type byte, then id, X and Y. NetworkDeserializeSheep reads id, X and Y in
        /// that order, so the type byte must be read before it is called.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)LivingEntityType.SHEEP);

            outmsg.Write(LivingEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        public static Sheep NetworkDeserializeSheep (NetIncomingMessage inmsg)
        {
            // Read id
            int sheepId = inmsg.ReadInt32();

            // Read position
            float posX = inmsg.ReadFloat();
            float posY = inmsg.ReadFloat();

            Sheep returnSheep = new Sheep();
            returnSheep.LivingEntityID = sheepId;
            returnSheep.X = posX;
            returnSheep.Y = posY;
            // Marks the copy as network-driven: it gets no AI, and PerformAction will not
            // rebroadcast its actions.
            returnSheep.PooBrain = true;

            return returnSheep;
        }

        public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
            // The action is sent as one byte, so SheepAction values must fit in 0..255 to survive
            // the cast back in NetworkDeserializeCurrentAction.
            outmsg.Write((byte)_curAction);
        }

        public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
            SheepAction sheepAction = (SheepAction)inmsg.ReadByte();

            // Applying the action through PerformAction gives the same direction, movement and
            // animation as on the sender.
            PerformAction(sheepAction);
        }
    }
}
