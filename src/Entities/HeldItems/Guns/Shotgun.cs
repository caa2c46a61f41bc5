/*
 * Gun that fires a random spread of pellets and runs its fire, reload and hold cycle from
 * animation completions. When an animation ends, KeyframeTriggerEvent reloads on an empty clip or
 * returns to hold after firing, and after a reload it calls ReloadEnd and starts a 200 ms lockout.
 * AllowAttack refuses to fire during that lockout, during any transition and during the fire or
 * reload animations, and it starts a reload when the clip is empty. Update counts the lockout
 * down. CalculateHeldItemPositions caches the gun bone transform that DrawHeldItem draws with.
 */
using System;
using Microsoft.Xna.Framework;
using Demina;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using SpaceGame.Entities.Items;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class Shotgun : Gun
    {
        protected String _gunBoneName;
        protected BoneTransformation _gunTranformation;
        protected TextureBounds _gunTextureBounds;
        /// <summary>
        /// Milliseconds left before firing is allowed after a reload. Update keeps lowering it
        /// below zero, and AllowAttack only checks whether it is positive.
        /// </summary>
        private int _curDelayAfterReload;
        private int _delayAfterReload = 200;
        protected int _numPellets;

        public Shotgun(String name, String pistolItemTextureName, String pistolAnimationTextureName, String gunBoneName)
            : base(name, pistolItemTextureName)
        {
            _gunBoneName = gunBoneName;
            _hidesBackArm = true;
        }

        /// <summary>
        /// Only the animationComplete trigger is handled. The 0.1-second transitions back to hold
        /// also block firing until they finish, through the Transitioning check in AllowAttack.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            if (e.TriggerString == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "fire")
                {
                    if (AmmoInClip <= 0)
                    {
                        Reload();
                    }
                    else
                    {
                        _holdAnimationPlayer.TransitionToAnimation("hold", .1f);
                    }
                }
                else if (_holdAnimationPlayer.CurrentAnimation == "reload")
                {
                    //Add ammo to the gun.
                    ReloadEnd();
                    _holdAnimationPlayer.TransitionToAnimation("hold", .1f);
                    _curDelayAfterReload = _delayAfterReload;
                }
            }
        }
        /// <summary>
        /// The reload animation starts only when reserve ammo of the current type remains;
        /// otherwise only base.Reload runs.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            if (GetAmmoRemaining(CurAmmoType) > 0)
            {
                _holdAnimationPlayer.TransitionToAnimation("reload", .1f);
            }
        }

        /// <summary>
        /// DrawHeldItem uses the transform cached here, so it shows the bone pose from the most
        /// recent call.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            int gunBoneTransformIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[gunBoneTransformIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_gunTexture, new Vector2(_gunTranformation.Position.X, _gunTranformation.Position.Y), _gunTextureBounds.Location, Color.White, _gunTranformation.Rotation, _gunTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0f);
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
            _curDelayAfterReload -= gameTime.ElapsedGameTime.Milliseconds;
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            for (int i = 0; i < _numPellets; i++)
            {
                // Each pellet's angle is uniform within Spread on either side of the aim. With
                // Spread 0.1 and NextDouble 0.75, the offset is 0.75 × 0.2 - 0.1 = +0.05 radians.
                // Speed is uniform between 50 and 65.
                float pelletRotation = bulletRotation + (float)(MathUtils.random.NextDouble() * (Spread * 2) - Spread);
                float pelletSpeed = 50f + (float)(MathUtils.random.NextDouble() * 15);
                EntityHandler.AddTopProjectile(map, new ShotgunPellet(bulletSpawnLocation.X, bulletSpawnLocation.Y, 5, 5, pelletRotation, playerEntity, pelletSpeed));
            }
            // The muzzle flash is the hold rotation turned by 270 degrees when flipped and 90
            // otherwise. The value is converted to degrees for the addition and then back to
            // radians.
            float muzleFlashRotation = (float)GeomUtils.RadianToDegree(playerEntity.HoldRotation);
            if (playerEntity.isFlipped)
            {
                muzleFlashRotation += 270f;
            }
            else
            {
                muzleFlashRotation += 90f;
            }
            muzleFlashRotation = (float)GeomUtils.DegreeToRadian(muzleFlashRotation);
            MuzzleFlash(map, bulletSpawnLocation, muzleFlashRotation);
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            if (_curDelayAfterReload > 0 || _holdAnimationPlayer.Transitioning || _holdAnimationPlayer.CurrentAnimation == "fire" || _holdAnimationPlayer.CurrentAnimation == "reload")
            {
                return false;
            }
            if (AmmoInClip <= 0)
            {
                Reload();
                return false;
            }
            return true;
        }
    }
}
