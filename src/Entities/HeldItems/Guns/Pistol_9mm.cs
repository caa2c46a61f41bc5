/*
 * Defines a pistol that fires 9mm rounds: its constructor fixes the bullet offset, ammo type and
 * inventory type, and it registers fire, hold, reload, whip and charge animations. Each frame the
 * gun's transform is read from a named bone of the hold animation, and the gun sprite is drawn at
 * that position and rotation. Firing plays a positional sound, adds a randomly spread projectile
 * to the map, and scatters orange muzzle-flash particles with dynamic light at the spawn point.
 * Attacks are refused while the fire or reload animation is playing.
 */
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Renderers;
using SpaceGame.Audio;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class Pistol_9mm : Pistol
    {
        static string _name = "9mm Pistol";
        static string _gunItemTextureName = "gun_9mm";
        static string _gunAnimationTextureName = "pistol_9mm";

        public Pistol_9mm()
            : base(_name, _gunItemTextureName, _gunAnimationTextureName)
        {
            this.BulletSpawnOffset = new Vector2(65, 4);
            // Registers 9mm as an allowed ammo type and then selects it as the current ammo.
            PossibleActualAmmoType.Add(InventoryItemType.AMMO_9MM);
            this.SetAmmo(InventoryItemType.AMMO_9MM);
            this.NewInventoryItemType = InventoryItemType.PISTOL_9MM;
        }

        protected override void LoadAnimations()
        {
            this.AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolFire"));
            this.AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolHold"));
            this.AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolReload"));

            this.AddAnimation("pistolWhip", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolWhip"));
            this.AddAnimation("pistolCharge", ContentHandler.GetAnimation("Weapons/Guns/Pistol/pistolCharge"));
        }

        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            // The bone is looked up by name on every call, and its transform is stored so
            // DrawHeldItem can use its position and rotation.
            int boneIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            this._gunTranformation  = holdAnimationPlayer.BoneTransformations[boneIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // Draw gun
            spriteBatch.Draw(
                this._gunTexture,
                new Vector2(this._gunTranformation.Position.X, this._gunTranformation.Position.Y),
                this._gunTextureBounds.Location,
                Color.White,
                this._gunTranformation.Rotation,
                this._gunTextureBounds.Origin,
                1.0f,
                SpriteEffects.None,
                0);
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            AudioHandler.PlayPositionalSoundFX("Gunshot9mm", this.CurGlobalCenter);

            // add some spread
            bulletRotation += (float)(MathUtils.random.NextDouble() * (this.Spread * 2) - this.Spread);
            EntityHandler.AddTopProjectile(map, new Round_9mm(bulletSpawnLocation.X, bulletSpawnLocation.Y, 5, 5, bulletRotation, playerEntity));

            // The hold rotation is converted to degrees so a quarter-turn offset can be added, and
            // it is converted back to radians below.
            float muzzleFlashRotation = (float)GeomUtils.RadianToDegree(playerEntity.HoldRotation);

            // 270 degrees is the same as -90, so a flipped player gets the flash turned the
            // opposite way from the unflipped +90.
            if (playerEntity.isFlipped)
            {
                muzzleFlashRotation += 270;
            }
            else
            {
                muzzleFlashRotation += 90;
            }
            muzzleFlashRotation = (float)GeomUtils.DegreeToRadian(muzzleFlashRotation);

            // The upper bound of Random.Next is exclusive, so each shot spawns 3 or 4 flashes.
            int numFlashes = MathUtils.random.Next(3, 5);

            for (int i = 0; i < numFlashes; i++)
            {
                float spread = 35;
                // Each flash deviates by a random angle in [-17.5, 17.5) degrees around the muzzle
                // direction.
                float oscillation = (float)GeomUtils.DegreeToRadian(((float)MathUtils.random.NextDouble() * spread) - (spread / 2));
                MuzzleFlashParticle flash = new MuzzleFlashParticle(bulletSpawnLocation,
                     muzzleFlashRotation + oscillation, new Vector2(.5f, .5f), 75);
                // The light is added inside the loop, so each shot adds it 3 or 4 times at the
                // same point.
                map.WuLightRadiusDynamic(bulletSpawnLocation, 5);
                flash.Color = Color.Orange;
                map.ManualParticles.Add(flash);
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            if (this._holdAnimationPlayer.CurrentAnimation == "fire" || this._holdAnimationPlayer.CurrentAnimation == "reload")
                return false;

            return base.AllowAttack(playerEntity);
        }
    }
}
