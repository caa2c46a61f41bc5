using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.UI;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    /// <summary>
    /// Base for held guns. Rounds leave the inventory when they are loaded into the clip at the end
    /// of a reload; each shot takes one round from the clip. Holding the primary attack fires
    /// whenever the fire delay has passed and the gun allows the shot.
    /// </summary>
    class Gun : HeldItem
    {
        protected Texture2D _gunTexture;
        protected TextureDictionary _gunDictionary;

        /// <summary>
        /// How many rounds one reload can load.
        /// </summary>
        protected int _clipSize = 1;
        private int _ammoInClip = 0;
        private float _reloadSpeed;
        private Vector2 _bulletSpawnOffset;
        /// <summary>
        /// In radians; each subclass applies it in its own Fire.
        /// </summary>
        private double _spread;

        public Gun(String name, String gunItemTextureName)
            : base(gunItemTextureName)
        {
            Name = name;
            Category = "Ranged";
            DisplayHUDAmmo = true;
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
            // Milliseconds since the last shot; AllowAttack compares it with the fire delay.
            _curFireTime += gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Only the local player shoots here; other players' shots arrive through the network and
        /// call PlayFireAnimation and Fire directly.
        /// </summary>
        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (playerEntity != SpaceGame._playerEntity)
            {
                return;
            }
            if (!AllowAttack(playerEntity))
            {
                return;
            }
            _curFireTime = 0;
            Map map = playerEntity.GetMap();
            PlayFireAnimation(playerEntity);

            float holdRotation = playerEntity.HoldRotation;
            Vector2 bulletSpawnLocation = GetBulletSpawnLocation(playerEntity, holdRotation);
            // Facing right, the rotation is turned by half a turn so the shot leaves the barrel
            // and not the shoulder.
            if (!playerEntity.isFlipped)
            {
                holdRotation += -3.1415926535897931f;
            }
            AmmoInClip -= 1;
            Fire(playerEntity, map, bulletSpawnLocation, holdRotation);
            SpaceGame._client.SendPlayerGunFire(playerEntity, map, bulletSpawnLocation, holdRotation);
        }

        /// <summary>
        /// The muzzle in world space: BulletSpawnOffset from the front upper arm bone, mirrored in
        /// X by facing and in Y always, then turned by the hold rotation.
        /// </summary>
        protected Vector2 GetBulletSpawnLocation(PlayerEntity playerEntity, float holdRotation)
        {
            int index = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation curHandTransform = playerEntity._animationPlayer.BoneTransformations[index];
            Vector2 pos = curHandTransform.Position;
            float posX;
            float posY = playerEntity.Y + playerEntity._animationOffsetY + pos.Y;
            if (!playerEntity.isFlipped)
            {
                posX = playerEntity.X + playerEntity._animationOffsetX - pos.X;
            }
            else
            {
                posX = playerEntity.X + playerEntity._animationOffsetX + pos.X;
            }
            Matrix m = Matrix.CreateScale(1 * (playerEntity.isFlipped == true ? -1 : 1), -1, 1) * Matrix.CreateRotationZ(holdRotation);
            Vector2 ms = Vector2.Transform(BulletSpawnOffset, m);
            ms.X += posX;
            ms.Y += posY;
            return ms;
        }

        public virtual void PlayFireAnimation(PlayerEntity playerEntity)
        {
            _holdAnimationPlayer.StartAnimation("fire");
        }

        /// <summary>
        /// Spawns what the gun shoots. bulletRotation is in radians.
        /// </summary>
        public virtual void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
        }

        /// <summary>
        /// Three or four orange flashes fanned 35 degrees around firedPointAngle, each lighting
        /// the muzzle.
        /// </summary>
        protected virtual void MuzzleFlash(Map map, Vector2 bulletSpawnLocation, float firedPointAngle)
        {
            int numFlashes = MathUtils.random.Next(3, 5);
            float spread = 35;
            for (int i = 0; i < numFlashes; i++)
            {
                float oscillation = (float)GeomUtils.DegreeToRadian(((float)MathUtils.random.NextDouble() * spread) - (spread / 2));
                MuzzleFlashParticle flash = new MuzzleFlashParticle(bulletSpawnLocation, firedPointAngle + oscillation, new Vector2(.5f, .5f), 75);
                map.WuLightRadiusDynamic(bulletSpawnLocation, 5);
                flash.Color = Color.Orange;
                map.ManualParticles.Add(flash);
            }
        }

        /// <summary>
        /// A shot needs the fire delay to have passed, no reload under way and a round in the clip.
        /// An empty clip starts a reload instead, or reports that the ammo is out when none is left
        /// to load.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            if (_curFireTime < _fireDelay || _holdAnimationPlayer.Transitioning || _holdAnimationPlayer.CurrentAnimation == "reload")
            {
                return false;
            }
            if (AmmoInClip <= 0)
            {
                if (GetAmmoRemaining(CurAmmoType) <= 0)
                {
                    OutOfAmmo();
                }
                Reload();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a reload. Subclasses play their reload animation and call ReloadEnd when it
        /// finishes; a gun without a reload animation loads at once.
        /// </summary>
        public virtual void Reload()
        {
            if (!_holdAnimationPlayer.animations.ContainsKey("reload"))
            {
                ReloadEnd();
            }
        }

        /// <summary>
        /// Tops the clip up from the holder's inventory, at most to the clip size and at most what
        /// the inventory holds of the current ammo type.
        /// </summary>
        public void ReloadEnd()
        {
            int numToLoad = Math.Min(_clipSize - AmmoInClip, GetAmmoRemaining(CurAmmoType));
            if (numToLoad <= 0)
            {
                return;
            }
            _curPlayerEntity.GetInventory().RemoveAmmo(CurAmmoType, numToLoad);
            AmmoInClip += numToLoad;
        }

        /// <summary>
        /// How many rounds of the type the holder's inventory still holds; 0 without a holder.
        /// </summary>
        public int GetAmmoRemaining(InventoryItemType ammoType)
        {
            if (_curPlayerEntity == null)
            {
                return 0;
            }
            CombinedAmmo combinedAmmo = _curPlayerEntity.GetInventory().GetCombinedAmmo(ammoType);
            if (combinedAmmo == null)
            {
                return 0;
            }
            return combinedAmmo.TotalQuantity;
        }

        public int AmmoInClip
        {
            get { return _ammoInClip; }
            set { _ammoInClip = value; }
        }

        public float ReloadSpeed
        {
            get { return _reloadSpeed; }
            set { _reloadSpeed = value; }
        }

        public Vector2 BulletSpawnOffset
        {
            get { return _bulletSpawnOffset; }
            set { _bulletSpawnOffset = value; }
        }

        public double Spread
        {
            get { return _spread; }
            set { _spread = value; }
        }
    }
}
