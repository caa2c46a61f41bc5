/*
 * Defines a pistol that fires ThermiteGlob projectiles with random spread, uses 9mm ammo and
 * spawns orange muzzle-flash particles. It reuses the standard pistol animations.
 * CalculateHeldItemPositions caches the gun bone's transform from the hold animation, and
 * DrawHeldItem places the sprite with it. Attacks are refused while the fire or reload animation
 * is playing.
 */
#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Demina;

using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

#endregion

namespace SpaceGame.Entities.HeldItems.Guns
{
    class ThermitePistol : Pistol
    {
        private static string _name = "Thermite Pistol";
        private static string _gunItemTextureName = "gun_thermite";
        private static string _gunAnimationTextureName = "gun_thermite";

        #region Initialization Methods
        public ThermitePistol()
            : base(_name, _gunItemTextureName, _gunAnimationTextureName)
        {
            BulletSpawnOffset = new Vector2(62, 4);

            // Registers 9mm as an accepted ammo type and selects it as the current one.
            PossibleActualAmmoType.Add(InventoryItemType.AMMO_9MM);
            SetAmmo(InventoryItemType.AMMO_9MM);

            NewInventoryItemType = InventoryItemType.PISTOL_THERMITE;
        }

        /// <summary>
        /// The "fire" and "reload" keys registered here are the names AllowAttack compares against,
        /// so renaming them changes when attacks are blocked.
        /// </summary>
        protected override void LoadAnimations()
        {
            AddAnimation("fire", ContentHandler.GetAnimation(@"Weapons/Guns/Pistol/pistolFire"));
            AddAnimation("hold", ContentHandler.GetAnimation(@"Weapons/Guns/Pistol/pistolHold"));
            AddAnimation("reload", ContentHandler.GetAnimation(@"Weapons/Guns/Pistol/pistolReload"));
            AddAnimation("pistolWhip", ContentHandler.GetAnimation(@"Weapons/Guns/Pistol/pistolWhip"));
            AddAnimation("pistolCharge", ContentHandler.GetAnimation(@"Weapons/Guns/Pistol/pistolCharge"));
        }
        #endregion

        #region HeldItem Overrides
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            // Finds the gun bone by name in the hold animation and caches its transform;
            // DrawHeldItem reads _gunTranformation, so this has to run before drawing for the
            // sprite to follow the current pose.
            int BoneTransformIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[BoneTransformIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // Position and rotation come from the cached bone transform; scale is fixed at 1, with
            // no flip and layer depth 0.
            spriteBatch.Draw(_gunTexture, new Vector2(_gunTranformation.Position.X, _gunTranformation.Position.Y), _gunTextureBounds.Location,
                Color.White, _gunTranformation.Rotation, _gunTextureBounds.Origin, new Vector2(1f, 1f), SpriteEffects.None, 0);
        }
        #endregion

        #region InventoryItem Overrides
        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            // Adds a uniform offset in [-Spread, Spread): with Spread 0.1 and NextDouble 0.25 the
            // offset is 0.25*0.2-0.1 = -0.05.
            bulletRotation += (float)(MathUtils.random.NextDouble() * (Spread * 2) - Spread);

            EntityHandler.AddTopProjectile(map, new ThermiteGlob(bulletSpawnLocation.X, bulletSpawnLocation.Y, bulletRotation, 20, playerEntity));


            // Sets the muzzle-flash direction to the hold rotation plus 90 degrees, or plus 270
            // when the player is flipped; a hold rotation of 0 gives 90 degrees unflipped and 270
            // flipped.
            float rot = (float)GeomUtils.RadianToDegree(playerEntity.HoldRotation);
            if (playerEntity.isFlipped) rot += 270;
            else rot += 90;

            rot = (float)GeomUtils.DegreeToRadian(rot);

            // Next's upper bound is exclusive, so this yields 3 or 4 particles.
            int particleAmount = MathUtils.random.Next(3, 5);
            for (int p = 0; p < particleAmount; p++)
            {
                float pSpread = 35;
                // Subtracting half of the 35-degree range centres it, so each particle deviates up
                // to 17.5 degrees either side of rot.
                float pSpreadRot = (float)GeomUtils.DegreeToRadian((float)(MathUtils.random.NextDouble() * pSpread) - (pSpread / 2));

                MuzzleFlashParticle particle = new MuzzleFlashParticle(bulletSpawnLocation, rot + pSpreadRot, new Vector2(0.5f, 0.5f), 75);
                // Called inside the loop, so the light is requested once per particle at the spawn
                // point.
                map.WuLightRadiusDynamic(bulletSpawnLocation, 5);
                particle.Color = Color.Orange;
                map.ManualParticles.Add(particle);
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // While fire or reload is the current hold animation, attacks are refused without
            // consulting the base checks.
            if (_holdAnimationPlayer.CurrentAnimation == "fire" || _holdAnimationPlayer.CurrentAnimation == "reload")
            {
                return false;
            }
            else
            {
                return base.AllowAttack(playerEntity);
            }
        }
        #endregion
    }
}
