/*
 * A held energy cannon that charges while the primary attack is held and fires a hitscan beam on
 * release, with impact particles, beam width and damage scaled by how long it charged.
 * PrimaryAttackUpdate starts a charge on its first call and adds elapsed time on each later call,
 * while the keyframe handler sets _fullyCharged when the charge animation finishes.
 * PrimaryAttackStop chooses the fire animation and calls Fire, which steps a trace along the aim
 * until it reaches a tile that blocks light or a living mob, damages that one mob and stores both
 * beam ends. Fire also sets _fireTimeRemainingMS, which Update counts down and DrawEffect checks,
 * so the beam is shown for a short time after each shot. Equipping clears all charge and fire
 * state.
 */
using System;
using System.Collections.Generic;
using Demina;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;
using SpaceGame.Audio;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons
{
    class EnergyChargeCannon : EnergyWeapon
    {
        private static string _gunPath = "Weapons/Guns/EnergyWeapons/ChargeCannon/";
        private static string _name = "Energy Cannon";

        public string _gunBoneName = "carge_cannon_base";
        public string _shoulderBoneName = "frontUpperarm";

        // Energy cannon.
        private ParticleEffect _energyParticleEffect;
        /// <summary>
        /// Beam length in pixels; with 4-pixel steps this gives 250 trace steps.
        /// </summary>
        private float _range = 1000f;
        private bool _firing = false;
        /// <summary>
        /// Counts down from _fireTimeMS after each shot; the beam is drawn only while this is above
        /// zero, i.e. for about 100 ms.
        /// </summary>
        private float _fireTimeRemainingMS = 0f;
        private float _fireTimeMS = 100f;
        private bool _charging = false;
        private bool _fullyCharged = false;
        /// <summary>
        /// Milliseconds spent charging, capped at _maxChargeTime; it is not reset on release, so
        /// DrawEffect can still size the beam from it after the shot.
        /// </summary>
        private float _chargeTime = 0f;
        private float _minBeamWidth = 0.5f;
        private float _maxBeamWidth = 4f;
        /// <summary>
        /// Charge time in milliseconds that counts as 100 percent; 1070 ms of charging is 50
        /// percent, for example.
        /// </summary>
        private float _maxChargeTime = 2140f;
        private Vector2 _beamStartPosition = new Vector2();
        private Vector2 _beamEndPosition = new Vector2();

        public EnergyChargeCannon()
            : base(_name, "charge_cannon")
        {
            Name = _name;
            NewInventoryItemType = InventoryItemType.ENERGY_CHARGE_CANNON;
            BulletSpawnOffset = new Vector2(-45f, -3f);

            _hidesBackArm = true;
            _inFrontOfPlayer = false;

            PlayHoldAnimation();
            hide("origin");
            hide("frontUpperarm");
            hide("frontForearm");
            hide("backUpperarm");
            hide("backForearm");
            hide("frontHand");
            hide("backHand");
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);
            
            // Clears the state so a charge or beam left over from an earlier equip does not carry
            // over.
            _firing = false;
            _fireTimeRemainingMS = 0f;
            _charging = false;
            _fullyCharged = false;
            _chargeTime = 0f;
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);

            // Counts down only while positive, so the value ends slightly below zero and stays
            // there until the next shot.
            if (_fireTimeRemainingMS > 0f)
                _fireTimeRemainingMS -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        protected override void LoadAnimations()
        {
            AddAnimation("fire", ContentHandler.GetAnimation(_gunPath + "charge_cannon_fire"));
            AddAnimation("fireMax", ContentHandler.GetAnimation(_gunPath + "charge_cannon_fire_max"));
            AddAnimation("hold", ContentHandler.GetAnimation(_gunPath + "charge_cannon_default"));
            AddAnimation("charge", ContentHandler.GetAnimation(_gunPath + "charge_cannon_charge"));
            AddAnimation("chargeLoop", ContentHandler.GetAnimation(_gunPath + "charge_cannon_maxcharge_loop"));
        }

        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            base.KeyframeTriggerEvent(sender, e);

            if (e.TriggerString == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "charge")
                {
                    // Full charge is signalled by the charge animation finishing, not by
                    // _chargeTime; the loop animation then plays until release.
                    _fullyCharged = true;
                    _holdAnimationPlayer.TransitionToAnimation("chargeLoop", 0.1f);
                }
                else if (_holdAnimationPlayer.CurrentAnimation == "fire" || 
                         _holdAnimationPlayer.CurrentAnimation == "fireMax")
                {
                    // Either fire animation returns to the hold pose when it completes.
                    PlayHoldAnimation();
                }
            }
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            _holdAnimationPlayer.Draw(ref spriteBatch, Color.White, Vector2.Zero);
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            // The first call of a press starts a new charge from zero; later calls while held add
            // the frame's elapsed time.
            if (!_charging)
            {
                _charging = true;
                _fullyCharged = false;
                _chargeTime = 0f;
                _holdAnimationPlayer.TransitionToAnimation("charge", 0.25f);
            }
            else
            {
                // Update the charge.
                _chargeTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_chargeTime > _maxChargeTime)
                    _chargeTime = _maxChargeTime;

                // Particle tier follows charge: below 0.5 low, below 1.0 medium, and exactly 1.0
                // (the cap) full; e.g. 1600 ms gives about 0.75, which is medium.
                float chargePercent = _chargeTime / _maxChargeTime;

                Vector2 particleSpawnLocation = DetermineBulletSpawnLocation(playerEntity);
                if (chargePercent < 0.5)
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_low").Trigger(particleSpawnLocation);
                else if (chargePercent < 1.0)
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_medium").Trigger(particleSpawnLocation);
                else
                    ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_full").Trigger(particleSpawnLocation);
            }
        }

        public override void PrimaryAttackStop(PlayerEntity playerEntity)
        {
            base.PrimaryAttackStop(playerEntity);
            // Fires only if a charge was started, so a release with no preceding attack update
            // does nothing.
            if (_charging)
            {
                _charging = false;
                
                // Both branches fire the same shot and differ only in animation; damage and width
                // still come from _chargeTime.
                if (_fullyCharged)
                {
                    _holdAnimationPlayer.TransitionToAnimation("fireMax", 0.05f);
                    Fire(playerEntity, playerEntity._map, DetermineBulletSpawnLocation(playerEntity), playerEntity.HoldRotation);
                }
                else
                {
                    _holdAnimationPlayer.TransitionToAnimation("fire", 0.05f);
                    Fire(playerEntity, playerEntity._map, DetermineBulletSpawnLocation(playerEntity), playerEntity.HoldRotation);
                }
            }
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            AudioHandler.PlaySoundFX("LaserShot");

            // The aim angle is the hold rotation, turned by pi when not flipped, then adjusted by
            // the gun bone's current rotation in the direction that matches the facing.
            float calcRotation = playerEntity.HoldRotation;
            if (!playerEntity.isFlipped)
                calcRotation -= MathHelper.Pi;

            int boneTransformIndex = _holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            BoneTransformation boneTransformation = _holdAnimationPlayer.BoneTransformations[boneTransformIndex];
            if (playerEntity.isFlipped)
                calcRotation += boneTransformation.Rotation;
            else
                calcRotation -= boneTransformation.Rotation;

            // The beam direction and the trace direction come from angles that differ by pi, so
            // subtracting the trace direction on each step moves the trace forward along the beam.
            Vector2 beamVector = GeomUtils.angleRadToVector(calcRotation - (float)(Math.PI / 2));
            Vector2 endPoint = bulletSpawnLocation + (beamVector * _range);

            float traceVectorAngle = calcRotation + (float)(Math.PI / 2);
            Vector2 traceVectorDirection = GeomUtils.angleRadToVector(traceVectorAngle);
            float beamLength = GeomUtils.distance(bulletSpawnLocation.X, bulletSpawnLocation.Y, endPoint.X, endPoint.Y);
            // Number of 4-pixel steps along the beam; 1000 / 4 gives 250.
            int stepCount = (int)(beamLength / 4f);

            Vector2 curTrace = bulletSpawnLocation;
            bool hitEntity = false;

            // Get a list of mobs that are in the chunk.
            Chunk curChunk = playerEntity._map.GetChunkAtPoint(bulletSpawnLocation);
            // Only mobs listed near the chunk at the muzzle whose centers lie within the beam
            // length of the muzzle are tested; with no chunk there the beam still stops on walls
            // but hits nothing.
            float traceLength = GeomUtils.distance(bulletSpawnLocation.X, bulletSpawnLocation.Y, endPoint.X, endPoint.Y);
            List<LivingEntity> mobsInChunk = new List<LivingEntity>();
            if (curChunk != null)
            {
                foreach (LivingEntity curMob in curChunk.NearbyMobs)
                {
                    Vector2 curMobGlobalCenter = curMob.CurGlobalCenter;
                    if (GeomUtils.isWithin(bulletSpawnLocation.X, bulletSpawnLocation.Y, curMobGlobalCenter.X, curMobGlobalCenter.Y, traceLength))
                    {
                        mobsInChunk.Add(curMob);
                    }
                }
            }

            // Clamped again here because the cap is otherwise applied only while charging; damage
            // is chargePercent times 30, so a half charge deals 15.
            if (_chargeTime > _maxChargeTime)
                _chargeTime = _maxChargeTime;
            float chargePercent = _chargeTime / _maxChargeTime;
            float beamWidth;
            for (int i = 0; i < stepCount; i++)
            {
                curTrace -= traceVectorDirection * 4f; // Each step is 4 pixels.

                // Tiles are 32 pixels, so the trace point is converted to tile coordinates; a tile
                // that does not allow light ends the beam at that point.
                if (!playerEntity._map.IsTileAllowLight((int)Math.Floor(curTrace.X / 32f), (int)(curTrace.Y / 32f)))
                {
                    endPoint = new Vector2(curTrace.X, curTrace.Y);
                    break;
                }
                foreach (LivingEntity curMob in mobsInChunk)
                {
                    // Dead mobs are skipped, so the beam passes through them.
                    if (curMob.Health > 0)
                    {
                        if (curMob.IsAtPointSemiOptimized(curTrace))
                        {
                            beamWidth = chargePercent * _maxBeamWidth;
                            if (beamWidth > _maxBeamWidth)
                                beamWidth = _maxBeamWidth;
                            if (beamWidth < _minBeamWidth)
                                beamWidth = _minBeamWidth;
                            
                            // Only the first living mob found on the path is damaged; this break
                            // and the hitEntity check stop the trace there, so a shot never
                            // pierces.
                            curMob.DamagedByEnergyWeapon(playerEntity, chargePercent * 30f, new IntPoint((int)curTrace.X, (int)curTrace.Y));
                            
                            endPoint = curTrace;
                            hitEntity = true;
                            break;
                        }
                    }
                }

                if (hitEntity)
                    break;
            }

            // Save the beam to draw it.
            _beamStartPosition.X = bulletSpawnLocation.X;
            _beamStartPosition.Y = bulletSpawnLocation.Y;
            _beamEndPosition.X = endPoint.X;
            _beamEndPosition.Y = endPoint.Y;

            // Create particles at the end of the beam.
            if (chargePercent < 0.5)
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_impact_low").Trigger(_beamEndPosition);
            else if (chargePercent < 1.0)
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_impact_medium").Trigger(_beamEndPosition);
            else
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/charge_cannon_impact_full").Trigger(_beamEndPosition);

            _firing = true;
            // Opens the display window that Update counts down and DrawEffect reads.
            _fireTimeRemainingMS = _fireTimeMS;
        }

        /// <summary>
        /// Returns the location in the game field that any bullets will spawn as well as the animation.
        /// </summary>
        /// <param name="playerEntity"></param>
        /// <returns></returns>
        public Vector2 DetermineBulletSpawnLocation(PlayerEntity playerEntity)
        {
            // Save position before being adjusted for the holder rotation so we can match the animation.
            // Adjust for frontUpperarm position.
            int boneTransformIndex = playerEntity._animationPlayer.GetBoneTransformIndex(_shoulderBoneName);
            // Starts from the player's position plus animation offset and the shoulder bone from
            // the player's own animation, mirroring the bone's X by facing.
            BoneTransformation boneTransformation = playerEntity._animationPlayer.BoneTransformations[boneTransformIndex];
            Vector2 upperarmPosition = boneTransformation.Position;
            Vector2 preAdjustPosition = new Vector2(playerEntity.X + playerEntity._animationOffsetX, playerEntity.Y + playerEntity._animationOffsetY + upperarmPosition.Y);
            if (playerEntity.isFlipped)
                preAdjustPosition.X += upperarmPosition.X;
            else
                preAdjustPosition.X -= upperarmPosition.X;

            // Adjust for holder position.
            boneTransformIndex = _holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            boneTransformation = _holdAnimationPlayer.BoneTransformations[boneTransformIndex];
            // Adds the gun bone position from the held animation and BulletSpawnOffset, again
            // mirrored: with the offset (-45, -3), X moves by +45 when not flipped and by -45 when
            // flipped, and Y moves by -3 either way.
            Vector2 calcPosition = new Vector2(preAdjustPosition.X, preAdjustPosition.Y + boneTransformation.Position.Y);
            calcPosition.Y += BulletSpawnOffset.Y;
            if (playerEntity.isFlipped)
            {
                calcPosition.X += boneTransformation.Position.X;
                calcPosition.X += BulletSpawnOffset.X;
            }
            else
            {
                calcPosition.X -= boneTransformation.Position.X;
                calcPosition.X -= BulletSpawnOffset.X;
            }

            // Rotate the position.
            float ugunRotation = playerEntity.HoldRotation;
            if (playerEntity.isFlipped)
                ugunRotation += MathHelper.Pi;
            // The result is rotated about the shoulder point by the hold rotation so the muzzle
            // follows the aim.
            calcPosition = GeomUtils.rotatePoint(calcPosition, preAdjustPosition, playerEntity.HoldRotation);

            return calcPosition;
        }

        public override void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity)
        
        {
            // Draws only during the short window after a shot that Fire opens.
            if (_fireTimeRemainingMS > 0)
            {
                if (_chargeTime > _maxChargeTime)
                    _chargeTime = _maxChargeTime;
                // Width scales with charge and is clamped to 0.5..4; e.g. 10 percent charge gives
                // 0.4, raised to 0.5, while a full charge gives 4.
                float beamWidth = (_chargeTime / _maxChargeTime) * _maxBeamWidth;
                if (beamWidth > _maxBeamWidth)
                    beamWidth = _maxBeamWidth;
                if (beamWidth < _minBeamWidth)
                    beamWidth = _minBeamWidth;
                // Opens its own additive batch, so this must be called while no other Begin is
                // active on this SpriteBatch; three overlapping lines at full, 0.75 and 0.2 width
                // build the glow.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                Graphics.DrawLaser(spriteBatch, screenGameFieldPosition, _beamStartPosition, _beamEndPosition, Color.Cyan, beamWidth);
                Graphics.DrawLaser(spriteBatch, screenGameFieldPosition, _beamStartPosition, _beamEndPosition, Color.Cyan, beamWidth * 0.75f);
                Graphics.DrawLaser(spriteBatch, screenGameFieldPosition, _beamStartPosition, _beamEndPosition, Color.Cyan, beamWidth * 0.2f);
                spriteBatch.End();
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // Attacks are always allowed; the charge and fire logic is the only gate.
            return true;
        }
    }
}
