/*
 * Base class for every creature in the game, players and mobs alike, built on DynamicEntity's
 * movement and collision. It adds health, damage, death, healing and damage over time, status
 * effects and blood particles. It also moves entities across the network through Lidgren messages
 * and saves them to SQLite rows, with static factories that rebuild the right subclass from a type
 * byte or column. Update runs each frame: it advances physics, effects and timers, and once Dying
 * is set it counts down the corpse timer until IsDead. Health changes from DealDamage take effect
 * only while the server is running.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using System.Data.SQLite;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items;
using SpaceGame.Particles;
using SpaceGame.Entities.Mobs;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.StatusEffects;

namespace SpaceGame.Entities
{
    class LivingEntity : DynamicEntity
    {
        /// <summary>
        /// Shared entity with zero size at the origin, named "World".
        /// </summary>
        public static readonly LivingEntity World = new LivingEntity(0, 0, 0, 0) { Name = "World" };

        #region Variables
        /// <summary>
        /// Static, so it affects every instance: when set, each non-player entity has its velocity
        /// zeroed and skips the rest of Update.
        /// </summary>
        public static bool _aiDisabled = false;

        protected int _livingEntityID = 0;

        //health & size
        protected float _maxHealth = 100f;
        /// <summary>
        /// Set to _maxHealth by both constructors, so a new entity starts at full health.
        /// </summary>
        protected float _curHealth = 0;
        //death countdown
        protected bool _dying = false;
        //are we ignoring map collisions?
        protected bool _ignoringCollisions = false;
        //combat targeting
        protected DynamicEntity _target = null;
        /// <summary>
        /// Assigned in DealDamage only when the damage source is itself a LivingEntity; StartDeath
        /// reads it to credit a player kill.
        /// </summary>
        protected LivingEntity _lastDamager = null;
        //alien eye position offset (used in pathfinding/combat/hearing/...)
        protected Vector2 _eyeOffset;
        //my line of sight range
        protected float _viewRange;
        //am I doing something?  if so, don't move, etc.
        protected int _actionDelay = 0;
        /// <summary>
        /// Tag that picks the subclass in the network and database factories and is written as an
        /// int in SerializeInsert.
        /// </summary>
        public LivingEntityType _livingEntityType;
        /// <summary>
        /// Milliseconds left before a dying corpse is removed; StartDeath sets it to
        /// CORPSE_STAY_TIME and HandlePassedTime counts it down to 0.
        /// </summary>
        protected int _dieTimeRemaining;
        /// <summary>
        /// A corpse stays for 30 * 1000 = 30000 ms once dying starts.
        /// </summary>
        protected static int CORPSE_STAY_TIME = 30 * 1000; //milliseconds
        /// <summary>
        /// Length of the final fade window: HandleDying scales alpha over the last 1000 ms of
        /// _dieTimeRemaining.
        /// </summary>
        private static int FADE_OUT_TIME = (int)(1 * 1000);

        /// <summary>
        /// Exposed as PooBrain; when true, UpdatePositionCorrection eases the drawn position toward
        /// the real one instead of snapping.
        /// </summary>
        protected bool _brainDead = false;
        //keep track of position and displayed position
        private double _easePercent = 0;
        /// <summary>
        /// Derived from _jumpHeight by DetermineJumpHeight, in pixels and in whole tiles.
        /// </summary>
        public float _physJumpHeight;
        public int _physTileJumpHeight;

        /// <summary>
        /// Heal and damage over time entries; summed into health every frame and dropped once no
        /// longer active.
        /// </summary>
        private List<HealthEffect> _healthEffects = new List<HealthEffect>();
        private List<StatusEffect> _statusEffects = new List<StatusEffect>();
        /// <summary>
        /// Cleared at the start of each status effect update; this class adds nothing back to it.
        /// </summary>
        private List<StatusEffectType> _displayingStatusEffectTypes = new List<StatusEffectType>();

        /// <summary>
        /// Flat amount taken off each hit in DealDamage, and again by the Damaged* methods to
        /// choose between blood and a metal spark.
        /// </summary>
        protected float _damageReduction;

        private long _lastSeen = 0;
        /// <summary>
        /// Exposed as LastTileTypeID.
        /// </summary>
        private int _lastTileTypeID;
        /// <summary>
        /// Counts down by elapsed milliseconds in Update while positive, so it can end slightly
        /// below zero.
        /// </summary>
        public float _timeSinceLastStep;
        #endregion

        #region Initialize/Load...

        #region Constructor
        /// <summary>
        /// Places the entity at the origin. Integer division sets the eye offset to the box center,
        /// e.g. width 15 and height 30 give (7, 15).
        /// </summary>
        public LivingEntity(int width, int height) : base(0, 0, width, height)
        {
            _curHealth = _maxHealth;
            _eyeOffset = new Vector2(width / 2, height / 2);

            LoadParticles();
        }
        /// <summary>
        /// Same as the other constructor but at a given position; LoadParticles runs last so a
        /// subclass override sees health and eye offset already set.
        /// </summary>
        public LivingEntity(float x, float y, int width, int height) : base(x, y, width, height)
        {
            _curHealth = _maxHealth;
            _eyeOffset = new Vector2(width / 2, height / 2);

            LoadParticles();
        }
        #endregion

        /// <summary>
        /// Turns _jumpHeight into a height in pixels and in whole tiles. Example: _jumpHeight 9
        /// gives a = 20 and b = 0.225 * 400 = 90; with a tile width of 16 the cast truncates 5.625
        /// to 5 tiles.
        /// </summary>
        protected void DetermineJumpHeight()
        {
            float a = _jumpHeight / 0.45f;
            float b = (0 - (-0.225f * (float)Math.Pow(a, 2)));

            _physJumpHeight = b;
            _physTileJumpHeight = (int)(_physJumpHeight / Map.TILE_WIDTH);
        }

        /// <summary>
        /// Hook for subclasses to set up their particle effects; it runs at the end of each
        /// constructor.
        /// </summary>
        public virtual void LoadParticles()
        {

        }

        #endregion

        #region Networking

        #region Serialization
        public virtual void NetworkSerialize(NetOutgoingMessage outmsg)
        {

        }
        public virtual void NetworkSerializeState(NetOutgoingMessage outmsg)
        {

        }
        #endregion

        #region Deserialization


        /// <summary>
        /// Reads the leading type byte, then hands the rest of the message to the matching subclass
        /// reader. Messages must be read in the same order the sender wrote them. A type with no
        /// case here returns null, so callers must handle null.
        /// </summary>
        public static LivingEntity NetworkDeserialize(NetIncomingMessage inmsg)
        {

            LivingEntityType entityType = (LivingEntityType)inmsg.ReadByte();
            LivingEntity entity = null;
            switch (entityType)
            {
                case LivingEntityType.CRAWLER:
                    entity = Enemies.Crawler.NetworkDeserializeCrawler(inmsg);
                    break;
                case LivingEntityType.CHICKEN:
                    entity = Chicken.NetworkDeserializeChicken(inmsg);
                    break;
                case LivingEntityType.SPITTER:
                    entity = Spitter.NetworkDeserializeSpitter(inmsg);
                    break;
                case LivingEntityType.PUNCHER:
                    entity = Puncher.NetworkDeserializePuncher(inmsg);
                    break;
                case LivingEntityType.SHEEP:
                    entity = Sheep.NetworkDeserializeSheep(inmsg);
                    break;
                case LivingEntityType.KANGIT:
                    entity = Kangit.NetworkDeserializeKangit(inmsg);
                    break;
                case LivingEntityType.DEER:
                    entity = Deer.NetworkDeserializeDeer(inmsg);
                    break;
                case LivingEntityType.ANT:
                    entity = Enemies.NewAnt.NetworkDeserializeAnt(inmsg);
                    break;
                case LivingEntityType.SPRINGTAIL:
                    entity = Springtail.NetworkDeserializeSpringtail(inmsg);
                    break;
                case LivingEntityType.GEOGUY:
                    entity = GeoGuy.NetworkDeserializeGeoGuy(inmsg);
                    break;
                case LivingEntityType.POPPER:
                    entity = Popper.NetworkDeserializePopper(inmsg);
                    break;
                case LivingEntityType.HOG:
                    entity = Hog.NetworkDeserializeHog(inmsg);
                    break;
                case LivingEntityType.FLYER:
                    entity = Flyer.NetworkDeserializeFlyer(inmsg);
                    break;
            }
            
            return entity;
        }
        public virtual void NetworkDeserializeState(NetIncomingMessage inmsg)
        {

        }
        #endregion

        #endregion

        #region Database Serialization / Deserialization

        /// <summary>
        /// Inserts one row for this entity and returns its new rowid, or -1 if the scalar comes
        /// back null. The trailing SELECT last_insert_rowid() in the same command returns that id
        /// from ExecuteScalar. The world and chunk ids come from CurChunk.
        /// </summary>
        public virtual int SerializeInsert(SQLiteConnection cn)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                Chunk chunk = CurChunk;
                cmd.CommandText = "INSERT INTO livingEntities (LivingEntityID, LivingEntityType, WorldId, ChunkId, CurHealth, LastX, LastY, LastVelX, LastVelY) VALUES (@LivingEntityID, @LivingEntityType, @WorldId, @ChunkId, @CurHealth, @LastX, @LastY, @LastVelX, @LastVelY); SELECT last_insert_rowid();";
                cmd.Parameters.AddWithValue("@LivingEntityID", this.LivingEntityID);
                cmd.Parameters.AddWithValue("@LivingEntityType", (int)this.LivingEntityType);
                cmd.Parameters.AddWithValue("@WorldId", chunk.MapId);
                cmd.Parameters.AddWithValue("@ChunkId", chunk.ChunkId);
                cmd.Parameters.AddWithValue("@CurHealth", this.Health);
                cmd.Parameters.AddWithValue("@LastX", this.X);
                cmd.Parameters.AddWithValue("@LastY", this.Y);
                cmd.Parameters.AddWithValue("@LastVelX", this.VelX);
                cmd.Parameters.AddWithValue("@LastVelY", this.VelY);
                // The rowid arrives as a boxed integer; it goes through ToString and int.Parse to
                // become an int.
                object o = cmd.ExecuteScalar();

                if (o != null)
                {
                    return int.Parse(o.ToString());
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes position, velocity and health back to the row keyed by LivingEntityID, so that id
        /// must already match a row made by SerializeInsert.
        /// </summary>
        public virtual void SerializeUpdate(SQLiteConnection cn)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                Chunk chunk = CurChunk;
                cmd.CommandText = "UPDATE livingEntities SET LastX=@LastX, LastY=@LastY, LastVelX=@LastVelX, LastVelY=@LastVelY, CurHealth=@CurHealth WHERE LivingEntityID=@LivingEntityID;";
                cmd.Parameters.AddWithValue("@LastX", this.X);
                cmd.Parameters.AddWithValue("@LastY", this.Y);
                cmd.Parameters.AddWithValue("@LastVelX", this.VelX);
                cmd.Parameters.AddWithValue("@LastVelY", this.VelY);
                cmd.Parameters.AddWithValue("@CurHealth", this.Health);
                cmd.Parameters.AddWithValue("@LivingEntityID", this.LivingEntityID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rebuilds an entity from one livingEntities row: it reads every column first, then
        /// creates the subclass for the stored type and copies the saved state onto it. An unlisted
        /// type returns null.
        /// </summary>
        public static LivingEntity DeSerializeDB(SQLiteDataReader reader)
        {
            LivingEntityType entityType = (LivingEntityType)Convert.ToByte(reader["LivingEntityType"]);

            int LivingEntityID = Convert.ToInt32(reader["LivingEntityID"]);
            int WorldID = Convert.ToInt32(reader["WorldID"]);
            int ChunkID = Convert.ToInt32(reader["ChunkID"]);

            // Floats are parsed with the en-US culture so a '.' decimal separator reads the same
            // on any machine locale.
            float JsonX = Convert.ToSingle(reader["LastX"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float JsonY = Convert.ToSingle(reader["LastY"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float JsonVelX = Convert.ToSingle(reader["LastVelX"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float JsonVelY = Convert.ToSingle(reader["LastVelY"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float JsonHealth = Convert.ToSingle(reader["CurHealth"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));

            LivingEntity entity = null;
            switch (entityType)
            {
                case LivingEntityType.SPITTER:
                    entity = new Spitter();
                    break;
                case LivingEntityType.CRAWLER:
                    entity = new Enemies.Crawler();
                    break;
                case LivingEntityType.CHICKEN:
                    entity = new Chicken();
                    break;
                case LivingEntityType.BUFFMECHINGTON:
                    entity = new Bosses.BuffMechington();
                    break;
                case LivingEntityType.PUNCHER:
                    entity = new Puncher();
                    break;
                case LivingEntityType.SHEEP:
                    entity = new Sheep();
                    break;
                case LivingEntityType.KANGIT:
                    entity = new Kangit();
                    break;
                case LivingEntityType.DEER:
                    entity = new Deer();
                    break;
                case LivingEntityType.HOG:
                    entity = new Hog();
                    break;
                case LivingEntityType.ANT:
                    entity = new Enemies.NewAnt();
                    break;
                case LivingEntityType.SPRINGTAIL:
                    entity = new Springtail();
                    break;
                case LivingEntityType.GEOGUY:
                    entity = new GeoGuy();
                    break;
                case LivingEntityType.POPPER:
                    entity = new Popper();
                    break;
                case LivingEntityType.FLYER:
                    entity = new Flyer();
                    break;
            }
            if (entity != null)
            {
                entity.LivingEntityID = LivingEntityID;
                entity.X = JsonX;
                entity.Y = JsonY;
                entity.VelX = JsonVelX;
                entity.VelY = JsonVelY;
                entity.Health = JsonHealth;
                // A stored health of 0 or less loads as already dead, so the entity can be dropped
                // instead of running its death again.
                if (entity.Health <= 0)
                {
                    entity.IsDead = true;
                }
            }
            return entity;
        }

        #endregion

        #region Virtual Override Methods
        #region Update
        /// <summary>
        /// Per-frame update: base physics first, then step and death checks, then position easing,
        /// attachments, effects and timers, and finally the dying countdown.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            // While AI is disabled, non-players freeze here and skip everything below, including
            // their effect timers and death fade.
            if ((!(this is PlayerEntity)) && _aiDisabled)
            {
                VelX = 0;
                VelY = 0;
                return;
            }
            base.Update(gameTime, map);

            if (_timeSinceLastStep > 0)
            {
                _timeSinceLastStep -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            //sanity check on our health
            if (_curHealth <= 0 && !Dying)
            {
                _curHealth = 0;
                Die();
            }

            UpdatePositionCorrection(gameTime);
            UpdateAttachedDynamicEntities();
            UpdateAttachedParticlePositions();
            // Walks backwards so RemoveAt does not shift items that are still unvisited.
            for (int i = _attachedParticles.Count - 1; i >= 0; i--)
            {
                if (_attachedParticles[i].IsDead)
                {
                    _attachedParticles.RemoveAt(i);
                }
            }
            // Health effects run before status effects, so a damage-over-time kill this frame is
            // first seen by the health check on the next frame.
            UpdateHealthEffects(gameTime);
            UpdateStatusEffects(gameTime);

            if (_actionDelay > 0)
            {
                // Reduces by the Milliseconds part of the elapsed time and can go below zero;
                // callers test it with > 0.
                _actionDelay -= gameTime.ElapsedGameTime.Milliseconds;
            }

            if (DisruptTime > 0)
            {
                DisruptTime = DisruptTime - gameTime.ElapsedGameTime.Milliseconds;
            }

            // Only the fade and removal happen here; the timer itself is reduced in
            // HandlePassedTime.
            if (Dying)
            {
                HandleDying(gameTime);
            }
        }
        public virtual void UpdateAttachedDynamicEntities()
        {

        }
        public virtual void UpdateAttachedParticlePositions()
        {

        }

        #endregion
        /// <summary>
        /// Reduces the corpse timer by the time given while dying, and clamps it at 0 so
        /// HandleDying sees a final value of exactly 0.
        /// </summary>
        protected override void HandlePassedTime(int timePassed)
        {
            if (Dying)
            {
                _dieTimeRemaining -= timePassed;
                if (_dieTimeRemaining <= 0)
                {
                    _dieTimeRemaining = 0;
                }
            }
        }
        protected virtual void HandleAI(GameTime gameTime, Map map)
        {

        }
        /// <summary>
        /// Entities set to ignore collisions skip map collision handling entirely.
        /// </summary>
        protected override void HandleCollisions(Map map)
        {
            if (!_ignoringCollisions)
            {
                base.HandleCollisions(map);
            }

        }
        /// <summary>
        /// Smooths the drawn position for PooBrain entities. While the drawn point is more than 4
        /// px off, the blend weight grows by elapsed ms / 100, e.g. about 0.16 on a 16 ms frame,
        /// and DisplayPos is lerped toward Pos. Once within 4 px or the weight reaches 1, it snaps
        /// and resets.
        /// </summary>
        protected void UpdatePositionCorrection(GameTime gameTime)
        {
            if (PooBrain)
            {
                float distFromPos = Vector2.Distance(Pos, DisplayPos);
                if (distFromPos > 4 && _easePercent < 1)
                {
                    _easePercent += gameTime.ElapsedGameTime.TotalMilliseconds / 100;
                    DisplayPos = Vector2.Lerp(DisplayPos, Pos, (float)_easePercent);
                }
                else
                {
                    _easePercent = 0;
                    DisplayPos = Pos;
                }
            }
            else
            {
                DisplayPos = Pos;
            }
        }

        /// <summary>
        /// A null chunk means the entity has left loaded space, so it is marked dead. The old chunk
        /// is read before the base call, which may change CurChunk. Non-players are then moved from
        /// the old chunk's mob list to the new one.
        /// </summary>
        public override void EnteredChunk(Chunk newChunk, bool activateChunk)
        {
            if (newChunk == null)
            {
                IsDead = true;
                return;
            }
            Chunk curChunk = CurChunk;
            base.EnteredChunk(newChunk, activateChunk);
            if (!(this is PlayerEntity))
            {
                if (curChunk != null)
                {
                    curChunk.RemoveMobFromChunk(this);
                }
                newChunk.MoveMobToChunk(this);
            }
        }
        #endregion

        #region Logic
        /// <summary>
        /// Hook called from Damaged on every hit; empty here.
        /// </summary>
        public virtual void Disrupt()
        {

        }
        public virtual void DamagedByEntity(DynamicEntity entityDamager)
        {

        }
        /// <summary>
        /// Rolls a uniform random damage in [MinDamage, MaxDamage) and applies it through
        /// DealDamage. It then checks the roll minus _damageReduction: below zero shows a metal
        /// spark at the hit point, otherwise blood sprays straight along (0, 1). Example: 10 damage
        /// against 100 max health gives 0.1, raised to the 0.125 floor, which is 5 particles.
        /// </summary>
        public virtual void DamagedByMelee(DynamicEntity entityDamager, MeleeWeapon meleeWeapon, IntPoint point)
        {

            // Dead targets ignore further hits, so no extra blood or events.
            if (Health <= 0)
                return;

            Damaged();
            DamagedByEntity(entityDamager);
            float damage = (float)((MathUtils.random.NextDouble() * (meleeWeapon.MaxDamage - meleeWeapon.MinDamage)) + meleeWeapon.MinDamage);
            DealDamage(damage, entityDamager);
            damage -= _damageReduction;
            if (damage < 0)
            {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/bullet_collision_metal").Trigger(new Vector2(point.X, point.Y));
            }
            else
            {
                float BloodSprayFactor = damage / MaxHealth;
                if (BloodSprayFactor < 0.125f)
                {
                    BloodSprayFactor = 0.125f;
                }
                BloodSpray(new Vector2(point.X, point.Y), new Vector2(0, 1), BloodSprayFactor);
            }
        }

        /// <summary>
        /// Same flow as the melee hit, but the blood sprays along the projectile's velocity.
        /// </summary>
        public virtual void DamagedByProjectile(DynamicEntity entityDamager, Projectile projectile, IntPoint point)
        {
            if (Health <= 0)
                return;

            Damaged();
            DamagedByEntity(entityDamager);
            float damage = (float)((MathUtils.random.NextDouble() * (projectile.MaxDamage - projectile.MinDamage)) + projectile.MinDamage);
            DealDamage(damage, entityDamager);
            damage -= _damageReduction;
            if (damage < 0)
            {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/bullet_collision_metal").Trigger(new Vector2(point.X, point.Y));
            }
            else
            {
                float BloodSprayFactor = damage / MaxHealth;
                if (BloodSprayFactor < 0.125f)
                {
                    BloodSprayFactor = 0.125f;
                }
                BloodSpray(new Vector2(point.X, point.Y), projectile.Velocity, BloodSprayFactor);
            }
        }

        /// <summary>
        /// Same flow as the projectile hit, plus a positional sound at the body center. Its blood
        /// floor is lower: 0.075 * 40 gives 3 particles at minimum.
        /// </summary>
        public virtual void DamagedByArrow(DynamicEntity entityDamager, global::SpaceGame.Entities.Items.Weapons.Guns.Projectiles.Arrow arrow, IntPoint point)
        {
            if (Health <= 0)
                return;

            Audio.AudioHandler.PlayPositionalSoundFX("Jump1", CurGlobalCenter);
            Damaged();
            DamagedByEntity(entityDamager);
            float damage = (float)((MathUtils.random.NextDouble() * (arrow.MaxDamage - arrow.MinDamage)) + arrow.MinDamage);
            DealDamage(damage, entityDamager);
            damage -= _damageReduction;
            if (damage < 0)
            {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/bullet_collision_metal").Trigger(new Vector2(point.X, point.Y));
            }
            else
            {
                float BloodSprayFactor = damage / MaxHealth;
                if (BloodSprayFactor < 0.075)
                {
                    BloodSprayFactor = 0.075f;
                }
                BloodSpray(new Vector2(point.X, point.Y), arrow.Velocity, BloodSprayFactor);
            }
        }

        /// <summary>
        /// Takes a fixed damage value instead of a roll. The blood direction is the angle from the
        /// damager's center to this entity's center, so it sprays away from the shooter.
        /// </summary>
        public virtual void DamagedByEnergyWeapon(DynamicEntity entityDamager, float damage, IntPoint point)
        {
            if (Health <= 0)
                return;

            Damaged();
            DamagedByEntity(entityDamager);
            float attemptedDamage = damage;
            DealDamage(attemptedDamage, entityDamager);
            attemptedDamage -= _damageReduction;
            if (attemptedDamage < 0)
            {
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/bullet_collision_metal").Trigger(new Vector2(point.X, point.Y));
            }
            else
            {
                float BloodSprayFactor = attemptedDamage / MaxHealth;
                if (BloodSprayFactor < 0.125f)
                {
                    BloodSprayFactor = 0.125f;
                }
                float radAngle = GeomUtils.getAimAngleRad(entityDamager.CurGlobalCenter.X, entityDamager.CurGlobalCenter.Y, CurGlobalCenter.X, CurGlobalCenter.Y);
                Vector2 vector = GeomUtils.angleRadToVector(radAngle);
                BloodSpray(new Vector2(point.X, point.Y), vector, BloodSprayFactor);
            }
        }

        /// <summary>
        /// Uses this entity's BloodColor so subclasses can change the color without overriding the
        /// spray.
        /// </summary>
        public virtual void BloodSpray(Vector2 position, Vector2 impactVelocity, float intensity)
        {
            BloodSpray(position, impactVelocity, intensity, _bloodColor);

        }

        /// <summary>
        /// Spawns intensity * 40 particles, truncated, e.g. 0.3 gives 12. Each one flies at a
        /// random angle within a 45° arc centered on the impact direction (±22.5°), at a random
        /// speed from 5 to 8. The particles go into the map's manual particle list.
        /// </summary>
        public void BloodSpray(Vector2 position, Vector2 impactVelocity, float intensity, Color bloodColor)
        {
            int particleCount = (int)((intensity) * 40);
            double arcWidthRad = (Math.PI / 4);
            double impactRadAngle = GeomUtils.DirectionToRotRad(impactVelocity);
            float speedMin = 5;
            float speedMax = 8;
            for (int i = 0; i < particleCount; i++)
            {
                double radAngle = impactRadAngle + (MathUtils.random.NextDouble() * arcWidthRad - arcWidthRad / 2);
                Vector2 velocity = GeomUtils.angleRadToVector(radAngle);
                Vector2 velocity2 = velocity * ((float)MathUtils.random.NextDouble() * (speedMax - speedMin) + speedMin);

                BloodParticle bloodParticle = new BloodParticle(this, position, velocity2, bloodColor);
                _map.ManualParticles.Add(bloodParticle);
            }
        }

        #endregion

        #region Health Manipulation and Events
        #region Health Effects
        /// <summary>
        /// Adds each effect's change for this frame into raw health without clamping to MaxHealth.
        /// It then removes effects that report themselves inactive.
        /// </summary>
        private void UpdateHealthEffects(GameTime gameTime)
        {
            foreach (HealthEffect hp in _healthEffects)
            {
                _curHealth += hp.getHealthEffect(gameTime);
            }
            _healthEffects.RemoveAll(x => !x.activeEffect);
        }

        /// <summary>
        /// Adds a heal-over-time entry of healthPerTick, applied ticksPerSecond times a second for
        /// the given number of ticks.
        /// </summary>
        public void AddHOT(int healthPerTick, int ticksPerSecond, int ticks)
        {
            _healthEffects.Add(new HealthEffect(healthPerTick, ticksPerSecond, ticks));
        }

        /// <summary>
        /// Adds the same entry as AddHOT with the amount negated, so it drains health.
        /// </summary>
        public void AddDOT(int healthPerTick, int ticksPerSecond, int ticks)
        {
            _healthEffects.Add(new HealthEffect(-1 * healthPerTick, ticksPerSecond, ticks));
        }
        #endregion

        #region Status Effects
        /// <summary>
        /// Updates every effect and removes the finished ones. The backward loop keeps removal from
        /// skipping the next entry.
        /// </summary>
        private void UpdateStatusEffects(GameTime gameTime)
        {
            _displayingStatusEffectTypes.Clear();
            int x = _statusEffects.Count;
            for (int i = x - 1; i >= 0; i--)
            {
                StatusEffect se = (StatusEffect)_statusEffects[i];
                se.Update(gameTime);
                if (se.IsDead)
                {
                    _statusEffects.Remove(se);
                }
            }
        }

        /// <summary>
        /// Stacking effects are always appended. For a non-stacking type already present, the new
        /// effect is discarded and the existing one keeps the longer duration. Example: existing
        /// 2000 and new 5000 becomes 5000; new 1000 leaves it at 2000.
        /// </summary>
        public virtual void AddStatusEffect(StatusEffect statusEffect)
        {
            if (statusEffect.Stacks)
            {
                _statusEffects.Add(statusEffect);
            }
            else
            {
                foreach (StatusEffect se in _statusEffects)
                {
                    if (se.EffectType == statusEffect.EffectType)
                    {
                        if (se.Duration < statusEffect.Duration)
                        {
                            se.Duration = statusEffect.Duration;
                        }
                        return;
                    }
                }
                _statusEffects.Add(statusEffect);
            }
        }

        public void ClearStatusEffects()
        {
            _statusEffects.Clear();
        }

        #endregion

        #region Getters/Setters
        public int LivingEntityID
        {
            get
            {
                return _livingEntityID;
            }
            set
            {
                _livingEntityID = value;

            }
        }
        public bool PooBrain
        {
            get
            {
                return _brainDead;
            }
            set
            {
                _brainDead = value;
            }
        }

        public float Health
        {
            get
            {
                return _curHealth;
            }
            set
            {
                _curHealth = value;
            }
        }
        /// <summary>
        /// Lowering the maximum also pulls current health down to it; raising it leaves current
        /// health unchanged.
        /// </summary>
        public float MaxHealth
        {
            get
            {
                return _maxHealth;
            }
            set
            {
                _maxHealth = value;
                if (_curHealth > _maxHealth)
                {
                    _curHealth = _maxHealth;
                }
            }
        }
        public bool Dying
        {
            get
            {
                return _dying;
            }
            set
            {
                _dying = value;
            }
        }
        public LivingEntity LastDamager
        {
            get
            {
                return _lastDamager;
            }
            set
            {
                _lastDamager = value;
            }
        }
        public DynamicEntity Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }
        public Vector2 EyeOffset
        {
            get
            {
                return _eyeOffset;
            }
            set
            {
                _eyeOffset = value;
            }
        }
        public float ViewRange
        {
            get
            {
                return _viewRange;
            }
            set
            {
                _viewRange = value;
            }
        }
        public int ActionDelay
        {
            get
            {
                return _actionDelay;
            }
            set
            {
                _actionDelay = value;
            }
        }

        public LivingEntityType LivingEntityType
        {
            get
            {
                return _livingEntityType;
            }
            set
            {
                _livingEntityType = value;
            }
        }

        public List<StatusEffectType> DisplayingStatusEffectTypes
        {
            get
            {
                return _displayingStatusEffectTypes;
            }
            set
            {
                _displayingStatusEffectTypes = value;
            }
        }

        public long LastSeen
        {
            get
            {
                return _lastSeen;
            }
            set
            {
                _lastSeen = value;
            }
        }

        public int LastTileTypeID
        {
            get
            {
                return _lastTileTypeID;
            }
            set
            {
                _lastTileTypeID = value;
            }
        }
        #endregion

        /// <summary>
        /// Default blood color, used by the three-argument BloodSpray.
        /// </summary>
        private Color _bloodColor = new Color(128, 13, 0); //blood color outside of Constructor so it can be extended (more dynamically)
        public Color BloodColor
        {
            get
            {
                return _bloodColor;
            }
            set
            {
                _bloodColor = value;
            }
        }
        /// <summary>
        /// On the server only, and only while alive, it removes _damageReduction from the damage
        /// with a floor of 0. Example: 10 against 3 becomes 7, and 2 against 3 becomes 0. It then
        /// subtracts from health, records a living source as last damager, and dies at 0.
        /// </summary>
        public virtual void DealDamage(float damage, DynamicEntity source)
        {
            if (SpaceGame._server._serverRunning && Health > 0)
            {
                if (damage > _damageReduction)
                {
                    damage -= _damageReduction;
                }
                else
                {
                    damage = 0;
                }


                Health -= damage;
                if (source is LivingEntity)
                {
                    LivingEntity lsource = (LivingEntity)source;
                    _lastDamager = lsource;
                }

                if (_curHealth <= 0)
                {
                    _curHealth = 0;
                    Die();
                }

            }
            // The local player's damage flash runs whether or not the server branch ran; it uses
            // the reduced damage only when that branch did run.
            if (this == SpaceGame._playerEntity)
            {
                // The tripled fraction is clamped to 1, e.g. 20 damage of 100 max gives 0.6, and
                // 40 or more gives 1.0.
                float dmgScreenIntensity = ((float)damage / MaxHealth) * 3; //arbitrary to have damage screeffect be more noticeable
                if (dmgScreenIntensity > 1.0f)
                {
                    dmgScreenIntensity = 1.0f;
                }
                UI.NewHUD.TriggerScreenEffect(UI.ScreenEffectType.DAMAGE, 4f, 0, dmgScreenIntensity);
            }
        }
        public virtual void Damaged()
        {
            Disrupt();
        }

        /// <summary>
        /// Marks the entity dying and starts the 30 s corpse timer. On the server it credits a
        /// player kill, then broadcasts the death to clients.
        /// </summary>
        protected virtual void StartDeath()
        {
            Dying = true;
            _dieTimeRemaining = CORPSE_STAY_TIME;

            if (SpaceGame._server._serverRunning)
            {
                if (_lastDamager is PlayerEntity)
                {
                    MobHandler.PlayerKilledMob(_lastDamager as PlayerEntity, this);
                }

                SpaceGame._server.SendRemoteLivingEntityDeath(this);
            }
        }

        /// <summary>
        /// Drops an item from the body center with a random angle within ±22.5° of 0 and a speed
        /// from 3 to 9. It acts only when this entity is the local player.
        /// </summary>
        protected virtual void PopItem(global::SpaceGame.Items.InventoryItem item)
        {
            if (SpaceGame._playerEntity == this)
            {
                float popDevianceDegrees = 45.0f;
                float popAngle = (float)((MathUtils.random.NextDouble() * popDevianceDegrees) - popDevianceDegrees / 2f);
                Vector2 deviantVelocity = GeomUtils.angleDegToVector(popAngle);

                float baseMagnitude = 3 + (float)MathUtils.random.NextDouble() * 6;
                item.Velocity = deviantVelocity * baseMagnitude;
                _map.AddNewItem(CurGlobalCenter.X, CurGlobalCenter.Y, item);
            }
        }

        /// <summary>
        /// During the last FADE_OUT_TIME ms, alpha falls linearly with the timer, e.g. 500 ms left
        /// gives 0.5. At 0 the entity is marked dead.
        /// </summary>
        protected virtual void HandleDying(GameTime gameTime)
        {
            if (_dieTimeRemaining < FADE_OUT_TIME)
            {
                _alpha = (float)_dieTimeRemaining / FADE_OUT_TIME;
            }
            if (_dieTimeRemaining <= 0)
            {
                IsDead = true;
            }
        }

        /// <summary>
        /// Subclasses can override this to add death behavior before or after calling StartDeath.
        /// </summary>
        public virtual void Die()
        {
            StartDeath();
        }
        #endregion

        #region Targeting / Hittest
        /// <summary>
        /// The base returns false; a non-rigged subclass must override it to be hittable at a
        /// point.
        /// </summary>
        public virtual bool IsPointColliding(int checkX, int checkY)
        {
            return false;
        }

        /// <summary>
        /// Cheap radius test first, then the exact check. Rigged entities test their bones; all
        /// others use IsPointColliding.
        /// </summary>
        public virtual bool IsAtPointSemiOptimized(Vector2 point)
        {
            if (IsWithinRoughBoundingRadius(point))
            {
                if (this is RiggedEntity)
                {
                    RiggedEntity rigent = (RiggedEntity)this;
                    if (rigent.GetBoneAtPoint(point) != null)
                    {
                        return true;
                    }
                }
                else if (IsPointColliding((int)point.X, (int)point.Y))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Static
        /// <summary>
        /// Creates a fresh default instance for a type, or null for any type not listed. Unlike the
        /// network and database readers, it sets no state.
        /// </summary>
        public static LivingEntity CreateNew(LivingEntityType livingEntityType)
        {
            switch (livingEntityType)
            {
                case LivingEntityType.DUGLETTE:
                    return new Duglette();
                case LivingEntityType.BUFFMECHINGTON:
                    return new Bosses.BuffMechington();
                case LivingEntityType.CRAWLER:
                    return new Enemies.Crawler();
                case LivingEntityType.CHICKEN:
                    return new Chicken();
                case LivingEntityType.SPITTER:
                    return new Spitter();
                case LivingEntityType.PUNCHER:
                    return new Puncher();
                case LivingEntityType.SHEEP:
                    return new Sheep();
                case LivingEntityType.KANGIT:
                    return new Kangit();
                case LivingEntityType.DEER:
                    return new Deer();
                case LivingEntityType.HOG:
                    return new Hog();
                case LivingEntityType.ANT:
                    return new Enemies.NewAnt();
                case LivingEntityType.SPRINGTAIL:
                    return new Springtail();
                case LivingEntityType.DOG:
                    return new DogNPC();
                case LivingEntityType.GEOGUY:
                    return new GeoGuy();
                case LivingEntityType.POPPER:
                    return new Popper();
                case LivingEntityType.FLYER:
                    return new Flyer();
            }
            return null;
        }
        #endregion

        #region Actions

        /// <summary>
        /// Broadcasts an action only when the server is running; otherwise it does nothing.
        /// </summary>
        public void NetworkSendAction(LivingEntityAction action)
        {
            if (SpaceGame._server._serverRunning)
            {
                SpaceGame._server.SendLivingEntityAction(this, action);
            }
        }

        /// <summary>
        /// Reads one action byte and applies it locally. Only JUMP is handled; other values are
        /// ignored.
        /// </summary>
        public void NetworkReceiveAction(NetIncomingMessage inmsg)
        {
            LivingEntityAction action = (LivingEntityAction)inmsg.ReadByte();
            switch (action)
            {
                case LivingEntityAction.JUMP:
                    Jump();
                    break;
            }
        }

        #endregion

        #region Extensions
        #region Round1 Minimized (Position, Velocity)

        /// <summary>
        /// Writes four floats in the order X, Y, VelX, VelY; NetworkDeserializeSpatialState must
        /// read them in the same order.
        /// </summary>
        public virtual void NetworkSerializeSpatialState(NetOutgoingMessage outmsg)
        {
            outmsg.Write(this.X);
            outmsg.Write(this.Y);
            outmsg.Write(this.VelX);
            outmsg.Write(this.VelY);
        }

        /// <summary>
        /// Overwrites position and velocity directly; the drawn position is then eased toward them
        /// only for PooBrain entities.
        /// </summary>
        public virtual void NetworkDeserializeSpatialState(NetIncomingMessage inmsg)
        {
            this.X = inmsg.ReadFloat();
            this.Y = inmsg.ReadFloat();
            this.VelX = inmsg.ReadFloat();
            this.VelY = inmsg.ReadFloat();
        }

        #endregion

        #region Round2 Olddom (CurrentAction, CurrentActionLocality)

        /// <summary>
        /// Hook for subclasses to write their current action; empty here, so the matching read must
        /// also read nothing.
        /// </summary>
        public virtual void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
        {
        }

        public virtual void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
        {
        }

        #endregion
        #endregion
    }
}
