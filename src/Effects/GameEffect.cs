/*
 * Defines timed visual effects that the game updates, draws and sends over the network. GameEffect
 * holds position, size, facing and a delay in milliseconds, and writes a type-and-delay header.
 * NetworkDeSerialize reads that header back, then hands the rest of the message to the matching
 * subclass reader. RiggedEffect adds a Demina animation player whose keyframe triggers reach the
 * subclass. SpikePotionEffect waits out its delay, fires a particle burst, plays its deploy
 * animation and lingers for a while before reporting itself dead. A deserialized effect gets its
 * rotation from Direction, because rotation itself is not sent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lidgren.Network;
using SpaceGame.Utils;


namespace SpaceGame.Effects
{
    class GameEffect
    {
        private EffectType _effectType;
        private int _width;
        private int _height;

        private Vector2 _position;
        private EffectDirection _direction;
        private float _rotation;

        private int _delay;  // time in milliseconds until effect is drawn
        private bool _isDead;

        public GameEffect(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// The base effect has no behaviour of its own, so it marks itself dead on its first
        /// update; subclasses override this to stay alive longer.
        /// </summary>
        public virtual void Update(GameTime gameTime, Map map)
        {
            this.IsDead = true;
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
        }

        /// <summary>
        /// Writes the shared header: the effect type as an int, then the remaining delay as an int.
        /// NetworkDeSerialize reads these two values in the same order, so a subclass must call
        /// this before it appends its own fields.
        /// </summary>
        public virtual void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((int)(this.EffectType));
            outmsg.Write(this._delay);
        }

        /// <summary>
        /// Reads the header written by NetworkSerialize, then lets the subclass reader consume the
        /// rest of the message. Only POTION_EFFECT_SPIKE is recognized; any other type returns null
        /// after the two header ints have been read.
        /// </summary>
        public static GameEffect NetworkDeSerialize(NetIncomingMessage inmsg)
        {
            GameEffect ret = null;

            EffectType type = (EffectType)(inmsg.ReadInt32());
            int delay = inmsg.ReadInt32();

            switch (type)
            {
                case EffectType.POTION_EFFECT_SPIKE:
                    ret = SpikePotionEffect.NetworkDeSerializeSpikePotionEffect(inmsg);
                    break;

                default:
                    return null;
            }

            // The delay is applied here because the subclass reader builds a fresh effect whose
            // delay starts at the default of zero.
            ret.Delay = delay;
            return ret;
        }

        public EffectType EffectType
        {
            get { return _effectType; }
            set { _effectType = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Setting Direction also sets Rotation in radians: up 0, right π/2, down π, left 3π/2. Any
        /// other value leaves the previous Rotation in place.
        /// </summary>
        public EffectDirection Direction
        {

            get { return _direction; }
            set
            {

                _direction = value;

                switch (_direction)
                {
                    case EffectDirection.DIRECTION_FACING_UP:
                        this.Rotation = 0;
                        break;
                    case EffectDirection.DIRECTION_FACING_DOWN:
                        this.Rotation = (float)Math.PI;
                        break;
                    case EffectDirection.DIRECTION_FACING_LEFT:
                        this.Rotation = (float)Math.PI * (3.0f/2.0f);
                        break;
                    case EffectDirection.DIRECTION_FACING_RIGHT:
                        this.Rotation = (float)Math.PI / 2.0f;
                        break;

                    default:
                        break;
                }
            }
        }
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        /// <summary>
        /// Writes go straight to the _position field, because writing through the Position property
        /// would change only a returned copy of the struct.
        /// </summary>
        public float X
        {
            get { return _position.X; }
            set { _position.X = value; }
        }

        public float Y
        {
            get { return _position.Y; }
            set { _position.Y = value; }
        }
        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }
    }//Effect class

    /// <summary>
    /// Adds an animation player to an effect; subclasses fill it in LoadAnimations and react to
    /// keyframe triggers.
    /// </summary>
    class RiggedEffect : GameEffect
    {
        protected Demina.AnimationPlayer _animationPlayer;

        /// <summary>
        /// The player must exist before LoadAnimations runs. That call is virtual, so the subclass
        /// override runs before the subclass constructor body does. The trigger handler is attached
        /// afterwards.
        /// </summary>
        public RiggedEffect(int width, int height) : base (width, height)
        {
            _animationPlayer = new Demina.AnimationPlayer();
            LoadAnimations();
            _animationPlayer.KeyframeTriggerEvent += new Demina.KeyframeTriggerEventHandler(KeyframeTriggerEvent);
        }

        protected virtual void LoadAnimations()
        {
        }

        protected virtual void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
        }
    }


    class SpikePotionEffect : RiggedEffect
    {
        /// <summary>
        /// These are static so they can be passed to the base constructor, where instance fields
        /// cannot be used.
        /// </summary>
        private static int _width = 32;
        private static int _height = 5;
        private bool _complete;
        /// <summary>
        /// Countdown that starts once the deploy animation completes; it is decremented only while
        /// the server is running.
        /// </summary>
        private int _placeBlockOnCompleteDelayRemaining = 500; // milliseconds
        /// <summary>
        /// How long the effect stays alive after the deploy animation completes.
        /// </summary>
        private int _lifeTimeOnCompleteRemaining = 1000; // milliseconds


        public SpikePotionEffect() : base(_width, _height)
        {
            this.EffectType = Effects.EffectType.POTION_EFFECT_SPIKE;
        }

        protected override void LoadAnimations()
        {
            _animationPlayer.AddAnimation("deploy", ContentHandler.GetAnimation("Consumable/Potions/SpikePotion/spike_deploy"));
            _animationPlayer.StartAnimation("deploy");
        }

        protected override void KeyframeTriggerEvent(object sender, Demina.KeyframeTriggerEventArgs e)
        {
            var triggerString = e.TriggerString;

            // This trigger name marks the end of the deploy animation and starts the
            // post-completion countdowns in Update.
            if (triggerString == "animationComplete")
            {
                _complete = true;
            }
        }

        public override void Update(GameTime gameTime, Map map)
        {

            // While the effect is delayed it neither animates nor draws, and Delay drops by the
            // frame's elapsed milliseconds.
            if (this.Delay > 0)
            {
                this.Delay -= gameTime.ElapsedGameTime.Milliseconds;

                if (this.Delay <= 0)
                {
                    // this is our chance to do the particle effects, since now the effect is visible
                    var tileLoc = map.GetTileLocAtPoint (Position.X, Position.Y);
                    // The burst is centred on the tile that contains Position: the tile index
                    // times the tile size, plus half a tile on each axis. This runs only on the
                    // frame where Delay crosses zero; for example, Delay 10 with a 16 ms frame
                    // becomes -6.
                    global::SpaceGame.Particles.ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/spike_potion_up").Trigger (new Vector2 (tileLoc.X * global::SpaceGame.Map.TILE_WIDTH + global::SpaceGame.Map.TILE_WIDTH / 2, tileLoc.Y * global::SpaceGame.Map.TILE_HEIGHT + global::SpaceGame.Map.TILE_HEIGHT / 2));
                }

                return;
            }

            // The animation advances only after the delay has run out, so the deploy animation
            // does not progress during the wait.
            _animationPlayer.Update(gameTime);

            if (_complete)
            {
                // Example: with 16 ms frames, the 1000 ms lifetime reaches zero on the 63rd frame
                // after completion, and IsDead is set then.
                _lifeTimeOnCompleteRemaining -= gameTime.ElapsedGameTime.Milliseconds;

                if (_lifeTimeOnCompleteRemaining <= 0)
                {
                    this.IsDead = true;
                }
            }

            // On a host where the server is running, a separate 500 ms countdown runs after
            // completion; where the server is not running, this block is skipped.
            if (SpaceGame._server._serverRunning && _complete)
            {
                _placeBlockOnCompleteDelayRemaining -= gameTime.ElapsedGameTime.Milliseconds;

                if (_placeBlockOnCompleteDelayRemaining <= 0)
                {
                    var tileLoc = map.GetTileLocAtPoint (Position.X, Position.Y);
                }

            }
        }


        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Nothing is drawn while the effect is still delayed. Position is in game-field
            // coordinates and becomes screen coordinates by subtracting screenGameFieldPosition;
            // scale is 1 and the rotation comes from Direction.
            if (Delay <= 0)
            {
                _animationPlayer.Draw(spriteBatch,
                    new Vector2((this.Position.X - screenGameFieldPosition.X), (this.Position.Y - screenGameFieldPosition.Y)),
                    false, false, this.Rotation, Color.White, new Vector2(1, 1), Matrix.Identity);
            }
        }

        /// <summary>
        /// Appends the direction as one byte and then X and Y as floats after the base header;
        /// NetworkDeSerializeSpikePotionEffect must read them in that order.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            base.NetworkSerialize(outmsg);

            outmsg.Write((byte)Direction);
            outmsg.Write(this.Position.X);
            outmsg.Write(this.Position.Y);
        }

        /// <summary>
        /// Called by GameEffect.NetworkDeSerialize after the header has been consumed. Setting
        /// Direction here also restores Rotation.
        /// </summary>
        public static GameEffect NetworkDeSerializeSpikePotionEffect(NetIncomingMessage inmsg)
        {
            GameEffect ret = new SpikePotionEffect();

            EffectDirection rotation = (EffectDirection)inmsg.ReadByte();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            ret.Direction = rotation;
            ret.X = x;
            ret.Y = y;

            return ret;
        }
    }

    



}
