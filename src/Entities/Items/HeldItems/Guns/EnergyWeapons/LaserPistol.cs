/*
 * Implements a held laser pistol that fires a continuous beam. Each frame Update clears the beam
 * flag, and PrimaryAttackUpdate works out the muzzle point, casts the beam, deals damage and sets
 * the flag again. The cast moves along the beam in 4-pixel steps until it meets a tile that blocks
 * light or a living mob. The damage rate climbs while the beam stays on a mob and falls back
 * toward its floor when it does not. DrawEffect then draws the beam from the start and end points
 * stored by the cast, with a width that grows with the current damage rate.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Items;
using Demina;
namespace SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons
{
    class LaserPistol : EnergyWeapon
    {
        private static String _animationTexturePath = "Weapons/Guns/Pistol/pistolCompiled";
        private static String _animationTextureMapPath = "Weapons/Guns/Pistol/pistolDict";
        private static String _gunBoneName = "pistol";
        private static String _gunAnimationTextureName = "pistol_laser";

        private BoneTransformation _gunTransformation;

        protected TextureBounds _gunTextureBounds;

        /// <summary>
        /// Farthest beam reach in pixels; with 4-pixel steps this gives at most 500 tests per
        /// frame.
        /// </summary>
        private float _maxRangePX = 2000;
        /// <summary>
        /// Lowest damage rate; the rate never drops below it and is reset to it when an attack
        /// starts or stops.
        /// </summary>
        private float _startingDamagePerSecond = 1;
        private float _curDamagePerSecond = 1;
        /// <summary>
        /// How much the damage rate grows per second of continuous contact with a mob.
        /// </summary>
        private float _damageAccelPerSecond = 1;

        /// <summary>
        /// Tells DrawEffect whether a beam exists this frame.
        /// </summary>
        private bool _validLaser = false;

        private Vector2 _laserStartPosition;
        private Vector2 _laserEndPosition;
        private Vector2 _testLaserStartPosition;
        private Vector2 _testLaserEndPosition;
        private Texture2D _circularGradient;

        public LaserPistol()
            : base("Laser Pistol", "gun_laser") {
            this.NewInventoryItemType = InventoryItemType.LASER_PISTOL;
            _gunTexture = ContentHandler.GetTexture(_animationTexturePath);
            _gunDictionary = ContentHandler.getTextureDictionary(_animationTextureMapPath);

            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];

            // Muzzle offset from the gun bone; DetermineBulletSpawnLocation mirrors its X by
            // facing.
            this.BulletSpawnOffset = new Vector2(-27, -7);

            _circularGradient = ContentHandler.GetTexture("circularGradient");
            _hidesBackArm = true;
           
        }

        protected override void LoadAnimations() {
            // The "fire" animation uses the pistol charge clip.
            AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolCharge"));
            AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolHold"));
        }

        /// <summary>
        /// Caches the gun bone transform so DrawHeldItem can draw the pistol at that bone's
        /// position and rotation.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer) {
            int gunBoneTransformIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTransformation = holdAnimationPlayer.BoneTransformations[gunBoneTransformIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch) {
            spriteBatch.Draw(_gunTexture, new Vector2(_gunTransformation.Position.X, _gunTransformation.Position.Y), _gunTextureBounds.Location, Color.White, _gunTransformation.Rotation, _gunTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0.0f);
        }
        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            // Cleared before the base update, so a beam from an earlier frame is not drawn unless
            // PrimaryAttackUpdate sets the flag again after this.
            _validLaser = false;
            base.Update(gameTime, map, playerEntity);
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {
           // When attacking is not allowed, the fire timer is reset and no beam is cast or damage
           // dealt.
           if (!AllowAttack(playerEntity)) {
                _curFireTime = 0;
                return;
            }
            _validLaser = true;

            // Starts the move into "fire" only when neither the current nor the pending animation
            // is already "fire", so holding the trigger does not restart it every frame.
            if (this._holdAnimationPlayer.CurrentAnimation != "fire" && this._holdAnimationPlayer.transitionAnimation != "fire") {
                this._holdAnimationPlayer.TransitionToAnimation("fire", .25f);
            }

            Vector2 bulletSpawnPosition = DetermineBulletSpawnLocation(playerEntity);

            _laserStartPosition = _testLaserStartPosition = bulletSpawnPosition;

            
            float rotation = playerEntity.HoldRotation;

            // The aim angle is brought into one frame by facing: half a turn is taken off when not
            // flipped, then the gun bone rotation is added or subtracted to match the mirroring.
            if (!playerEntity.isFlipped) {
                rotation -= MathHelper.Pi;
            }

            int gunBoneTransformIndex = _holdAnimationPlayer.GetBoneTransformIndex("pistol");
            BoneTransformation gunTransformation = _holdAnimationPlayer.BoneTransformations[gunBoneTransformIndex];

            if (playerEntity.isFlipped) {
                rotation += gunTransformation.Rotation;
            }
            else {
                rotation -= gunTransformation.Rotation;
            }

            Vector2 directionUnitVector = GeomUtils.angleRadToVector(rotation - GeomUtils.DegreeToRadian(90));
            Vector2 destPosition = bulletSpawnPosition + (directionUnitVector * _maxRangePX);
            _laserEndPosition = _testLaserEndPosition = destPosition;

            // This angle is half a turn from the one used for directionUnitVector, so subtracting
            // laserVector at each step walks forward along the beam.
            rotation = rotation + MathHelper.PiOver2;
            Vector2 laserVector = GeomUtils.angleRadToVector(rotation);

            float dist = GeomUtils.distance(bulletSpawnPosition.X, bulletSpawnPosition.Y, _laserEndPosition.X, _laserEndPosition.Y);

            Vector2 testLocation = bulletSpawnPosition;

            // With the 2000 px range this is 2000 / 4 = 500 steps of 4 px each.
            int steps = (int)(dist / 4);
            int curStepLostTrace = 0;

            // Both values scale by frame time; at 16 ms and a rate of 1 per second, the mob takes
            // 0.016 damage and the rate can grow by 0.016.
            float damageDelta = (((float)gameTime.ElapsedGameTime.TotalMilliseconds) / 1000) * _damageAccelPerSecond;
            float thisRoundDamage = (((float)gameTime.ElapsedGameTime.TotalMilliseconds) / 1000) * _curDamagePerSecond;

            bool hitEntity = false;


            Chunk playerChunk = playerEntity._map.GetChunkAtPoint(bulletSpawnPosition);

            float lookRange = GeomUtils.distance(bulletSpawnPosition.X, bulletSpawnPosition.Y, _laserEndPosition.X, _laserEndPosition.Y);

            // Only mobs of the muzzle's chunk that lie within beam range are kept, so each step
            // tests a short list; if no chunk is found the list stays empty and only tiles can
            // stop the beam.
            List<LivingEntity> nearbyMobs = new List<LivingEntity>();
            if (playerChunk != null) {
                for (int i = 0; i < playerChunk.NearbyMobs.Count; i++) {
                    LivingEntity livingEntity = playerChunk.NearbyMobs[i];


                    Vector2 gp = livingEntity.CurGlobalCenter;

                    if (GeomUtils.isWithin(bulletSpawnPosition.X, bulletSpawnPosition.Y, gp.X, gp.Y, lookRange)) {
                        nearbyMobs.Add(livingEntity);
                    }
                }
            }

            bool hitBlock = false;
            for (int i = 0; i < steps; i++) {
                testLocation = testLocation - (laserVector * 4);

                // Tile coordinates are the point divided by 32 px; X is floored and Y is truncated
                // toward zero.
                if (!playerEntity._map.IsTileAllowLight((int)Math.Floor(testLocation.X / 32), (int)(testLocation.Y / 32))) {
                    hitBlock = true;
                    _validLaser = true;
                    _laserEndPosition = new Vector2(testLocation.X, testLocation.Y);

                    break;
                }
                // The first living mob that contains the test point takes this frame's damage and
                // ends the beam; mobs at zero or less health are skipped.
                for (int j = 0; j < nearbyMobs.Count; j++) {
                    LivingEntity livingEntity = nearbyMobs[j];
                    if(livingEntity.Health <= 0){
                        continue;
                    }
                    if (!livingEntity.IsAtPointSemiOptimized(testLocation)) {
                        continue;
                    }
                    //hit it
                    livingEntity.DealDamage(thisRoundDamage, playerEntity);
                    _laserEndPosition = testLocation;
                    hitEntity = true;
                    _curDamagePerSecond += damageDelta;

                    break;
                }
                // Stops the step loop as soon as a mob has been hit.
                if (hitEntity == true) {
                    break;
                }
            }

            // Hitting a tile does not count here, so the rate falls by four times the growth step
            // when on tiles or in open air; for example 1.5 drops by 0.064 in a 16 ms frame, never
            // below the starting rate.
            if (!hitEntity ) {
                _curDamagePerSecond -= damageDelta * 4;
                if (_curDamagePerSecond < _startingDamagePerSecond) {
                    _curDamagePerSecond = _startingDamagePerSecond;
                }
            }

            // The impact particle effect is triggered at the end point only when the beam stopped
            // on a tile or a mob, not at full range.
            if (hitBlock || hitEntity) {
                ProjectMercury.ParticleEffect hitEffect = ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/meg_digger_emission");
                hitEffect.Trigger(_laserEndPosition);
            }

            double maxDegrees = 60;
            double deltaDegrees = (MathUtils.random.NextDouble() * maxDegrees) - maxDegrees / 2;

            deltaDegrees = GeomUtils.DegreeToRadian((float)deltaDegrees);
        }
        /// <summary>
        /// Starts from the player's position with the animation offsets, adds the front upper-arm
        /// bone offset and mirrors its X by facing. Then it adds the gun bone position and
        /// BulletSpawnOffset, also mirrored: with offset X -27, a flipped player gets -27 and an
        /// unflipped one +27. Last, it rotates the result about the arm point by HoldRotation.
        /// </summary>
        public Vector2 DetermineBulletSpawnLocation(PlayerEntity playerEntity) {

            //the player has adjusted the position of the forearm by adjusting the upperarm. Therefore, we need to make sure
            //our bullets come from that location
            int bn = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation frontUpperarmBT = playerEntity._animationPlayer.BoneTransformations[bn];
            Vector2 armOffset = frontUpperarmBT.Position;

            Vector2 spawnPosition = new Vector2(playerEntity.X + playerEntity._animationOffsetX,
                playerEntity.Y + playerEntity._animationOffsetY + armOffset.Y);

            if (playerEntity.isFlipped) {
                spawnPosition.X += armOffset.X;
            }
            else {
                spawnPosition.X -= armOffset.X;
            }

            int gunBoneTransformIndex = _holdAnimationPlayer.GetBoneTransformIndex("pistol");
            BoneTransformation gunTransformation = _holdAnimationPlayer.BoneTransformations[gunBoneTransformIndex];

            Vector2 bulletSpawnPosition = new Vector2(spawnPosition.X, spawnPosition.Y + gunTransformation.Position.Y);

            bulletSpawnPosition.Y += this.BulletSpawnOffset.Y;

            if (playerEntity.isFlipped) {
                bulletSpawnPosition.X += gunTransformation.Position.X;
                bulletSpawnPosition.X += this.BulletSpawnOffset.X;
            }
            else {
                bulletSpawnPosition.X -= gunTransformation.Position.X;
                bulletSpawnPosition.X -= this.BulletSpawnOffset.X;
            }

            float rotation = playerEntity.HoldRotation;

            if (playerEntity.isFlipped) {
                rotation += MathHelper.Pi;
            }

            bulletSpawnPosition = GeomUtils.rotatePoint(bulletSpawnPosition, spawnPosition, playerEntity.HoldRotation);
            return bulletSpawnPosition;

        }

        /// <summary>
        /// Each new attack starts at the lowest damage rate.
        /// </summary>
        public override void PrimaryAttackStart(PlayerEntity playerEntity) {
            base.PrimaryAttackStart(playerEntity);
            _curDamagePerSecond = _startingDamagePerSecond;
        }
        public override void PrimaryAttackStop(PlayerEntity playerEntity) {
            // Goes back to "hold" over 0.5 s unless that move is already current or pending.
            if (this._holdAnimationPlayer.CurrentAnimation != "hold" && this._holdAnimationPlayer.transitionAnimation != "hold") {
                this._holdAnimationPlayer.TransitionToAnimation("hold", .5f);
            }
            _curDamagePerSecond = _startingDamagePerSecond;
        }
        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {
            base.DrawEffect(spriteBatch, screenGameFieldPosition, playerEntity);
            if (_validLaser) {

                // This method opens and closes its own additive batch, so the batch must not be
                // open when this line is reached.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

                // The red core is as wide as the damage rate and the white line a third of that,
                // so the beam thickens as the rate climbs.
                float innerThickness = _curDamagePerSecond;
                float outerThickness = _curDamagePerSecond / 3;

                Graphics.DrawLaser(spriteBatch, screenGameFieldPosition, _laserStartPosition, _laserEndPosition, Color.Red, innerThickness);
                Graphics.DrawLaser(spriteBatch, screenGameFieldPosition, _laserStartPosition, _laserEndPosition, Color.White, outerThickness);

                // The glow is centred on the muzzle and scaled by the outer thickness.
                spriteBatch.Draw(_circularGradient, _laserStartPosition - screenGameFieldPosition, _circularGradient.Bounds, Color.Red, 0, new Vector2(_circularGradient.Bounds.Width / 2, _circularGradient.Bounds.Height / 2), outerThickness, SpriteEffects.None, 0f);

                spriteBatch.End();
            }
        }
    }
}
