/*
 * Defines the ant enemy, a CrawlMob with one hit point that walks with a four-frame animation,
 * lights the map around its center every Update and draws a tinted halo over itself. On death it
 * is marked dead at once, drops a material item only where the server is running, fires a particle
 * effect and throws two gibs. NetworkSerialize and NetworkDeserializeAnt mirror each other field
 * for field, so a change to one needs the same change, in the same order, in the other.
 */
namespace SpaceGame.Entities.Enemies
{
	using System;
	using System.Collections.Generic;
    using global::SpaceGame.Items;
    using global::SpaceGame.Particles;
    using global::SpaceGame.Particles.Gibs;
    using global::SpaceGame.Utils;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    using Lidgren.Network;
    using global::SpaceGame.Entities.Items.Materials;
	
    class NewAnt : CrawlMob
    {
        
        private Texture2D _circularGradient;
        private Color _antColor = new Color(255, 205, 51);
        /// <summary>
        /// Gibs leave within a cone this wide centered on angle 0, that is π/8 to either side.
        /// </summary>
        private double _gibAngleRange = Math.PI / 4d;
        private float _minGibVelocity = 4;
        private float _maxGibVelocity = 8;
        /// <summary>
        /// One gib is spawned per name, so each death throws two.
        /// </summary>
        private List<String> _gibNames = new List<String>() { "ant_body", "ant_head" };

        public NewAnt()
            : base(32, 32, 4, 100)
        {
            Health = MaxHealth = 1;
            CompiledSpriteAnimation antSpinnyTimeAnimation = new CompiledSpriteAnimation(ContentHandler.GetTexture("SpriteSheets/Creatures/antSpriteSheet"), 100);
            antSpinnyTimeAnimation.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/antSpriteSheetMap", "ant_walk_0"));
            antSpinnyTimeAnimation.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/antSpriteSheetMap", "ant_walk_1"));
            antSpinnyTimeAnimation.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/antSpriteSheetMap", "ant_walk_2"));
            antSpinnyTimeAnimation.AddFrame(ContentHandler.GetCompiledRectangle("SpriteSheets/Creatures/antSpriteSheetMap", "ant_walk_3"));
            _compiledSpriteAnimations.Add("walk", antSpinnyTimeAnimation);
            _curCompiledSpriteAnimationName = "walk";

            // Next's upper bound is exclusive, so the start frame is 0, 1 or 2. This keeps ants
            // placed together from walking in step.
            antSpinnyTimeAnimation.CurFrame = MathUtils.random.Next(0, 3);

            BoundingRadiusRough = 40;

            this.LivingEntityType = global::SpaceGame.Entities.LivingEntityType.ANT;

            _circularGradient = ContentHandler.GetTexture("circularGradient");

            _rotationSpeed = 300f;
            this.BloodColor = _antColor;
        }
        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            // Runs after base.Update so the light sits on this frame's position.
            _map.LightRadiusSimple(CurGlobalCenter, 3f);
        }
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            base.Draw(spriteBatch, screenGameFieldPosition);

        }
        public override void DrawOver(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The halo is centered on the ant through the (16, 16) origin, scaled 4x and tinted
            // with the ant color at 0.54 strength.
            spriteBatch.Draw(_circularGradient, CurGlobalCenter - screenGameFieldPosition, _circularGradient.Bounds, _antColor * 0.54f, 0f, new Vector2(16f, 16f), 4f, SpriteEffects.None, 0f);
        }
        protected override void StartDeath()
        {
            base.StartDeath();
            this.IsDead = true;

            // Item drops happen only while the server is running; the particle effect and gibs
            // below run regardless.
            if (SpaceGame._server._serverRunning)
            {
                // Next(1, 2) always yields 1, so one bulb drops per death.
                int amt = MathUtils.random.Next(1, 2);
                for (int i = 0; i < amt; i++)
                {
                    InventoryItem newitem;
                    newitem = new MaterialAntBulb();
                    // Drops at the bottom center, lifted by the item's height so it starts on the
                    // ant's lower edge.
                    GetMap().PopItemAt(X + Width / 2, Y + Height - newitem.Height, newitem, 5f, 7f);
                }
            }

            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/ant_death").Trigger(CurGlobalCenter);
            EmitGibs();
        }
        private void EmitGibs()
        {
            foreach (String g in _gibNames) 
            {
                // For example, NextDouble 0 gives -π/8, 0.5 gives 0 and 1 gives +π/8.
                double gibAngle = 0d + (MathUtils.random.NextDouble() * _gibAngleRange - _gibAngleRange/2d);
                Vector2 gibVector = GeomUtils.angleRadToVector(gibAngle);
                // The speed falls between 4 and 8: NextDouble 0.5 gives 6.
                Vector2 gibVelocity = gibVector * ((float)MathUtils.random.NextDouble() * (_maxGibVelocity - _minGibVelocity) + _minGibVelocity);
                Gib gib = new Gib(this, this.CurGlobalCenter, gibVelocity, g, 5000);
                this._map.ManualParticles.Add(gib);
            }
        }



        /// <summary>
        /// Field order must match NetworkDeserializeAnt exactly; the entity type byte is written
        /// here but not read there, so the reader must consume it first.
        /// </summary>
        public override void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((byte)LivingEntityType.ANT);
            outmsg.Write(this.LivingEntityID);
            outmsg.Write(this.X);
            outmsg.Write(this.Y);
            outmsg.Write(this._isClockwise);
            outmsg.Write(this.Speed);
            // The reader takes this with ReadByte, so the two stay aligned only while
            // _lightThreshhold is written as a byte.
            outmsg.Write(this._lightThreshhold);

            outmsg.Write(this._rotation);
            outmsg.Write(this._destRot);

            outmsg.Write(this._isStuck);
            outmsg.Write(this._stuckDirection);

            outmsg.Write(this._curDirection);

            // Read back with ReadInt32, so MovementState must be written as a 32-bit int.
            outmsg.Write(this.MovementState);

            outmsg.Write(this._targetDest.X);
            outmsg.Write(this._targetDest.Y);
        }

        public static NewAnt NetworkDeserializeAnt(NetIncomingMessage inmsg)
        {
            // Values are read in the writer's order; one read out of order shifts every value
            // after it.
            int livingEntityId = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();

            // The constructor's random start frame is not sent, so each peer picks its own.
            NewAnt newAnt = new NewAnt();

            newAnt.LivingEntityID = livingEntityId;
            newAnt.X = x;
            newAnt.Y = y;
            newAnt._isClockwise = inmsg.ReadBoolean();
            newAnt.Speed = inmsg.ReadFloat();
            newAnt._lightThreshhold = inmsg.ReadByte();
            newAnt._rotation = inmsg.ReadFloat();
            newAnt._destRot = inmsg.ReadFloat();
            newAnt._isStuck = inmsg.ReadBoolean();
            newAnt._stuckDirection = inmsg.ReadInt32();
            newAnt._curDirection = inmsg.ReadInt32();

            newAnt.MovementState = inmsg.ReadInt32();


            newAnt._targetDest.X = inmsg.ReadFloat();
            newAnt._targetDest.Y = inmsg.ReadFloat();

            // Only ants built from a network message get PooBrain set here.
            newAnt.PooBrain = true;

            return newAnt;
        }
    }
}
