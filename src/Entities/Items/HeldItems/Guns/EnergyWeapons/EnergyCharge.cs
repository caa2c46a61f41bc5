/*
 * A glove gadget that drops an energy charge. Fire only records the player, the player's current
 * velocity and the spawn location. The charge itself is spawned by DropCharge when the animation
 * raises a "dropCharge" keyframe, so Fire must run before that event. AllowAttack gates attacks by
 * the base timeout and by the hold animation state, and deducts energy only when it allows an
 * attack.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons {
    class EnergyCharge : EnergyWeapon {
        protected BoneTransformation _gunTranformation;

        protected TextureBounds _gunTextureBounds;

        private static string _name = "Energy Charge";
        private static string _gunBoneName = "frontHand";
        private static string _gunAnimationTextureName = "energy_glove";

        PlayerEntity _playerEntity;
        private Vector2 _bulletSpawnLocation;

        /// <summary>
        /// Player velocity copied at Fire time and given to the charge, so the charge keeps the
        /// thrower's motion.
        /// </summary>
        private Vector2 _firePlayerVelocity = new Vector2();

        public EnergyCharge()
            : base(_name, "energyglove_charge") {
            Name = "Energy Charge";
            Description = "Drop the thing it go boom.";
            Category = "Gadget";

            EnergyCostPerShot = 5;

            NewInventoryItemType = InventoryItemType.ENERGY_GLOVE_CHARGE;

            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/EnergyWeapons/EnergyCharge/energyChargeCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/EnergyWeapons/EnergyCharge/energyChargeDict");
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];

            // Offset from the front upper arm to the spawn point, before DropCharge applies the
            // flip and rotation.
            BulletSpawnOffset = new Vector2(38, -4);

        }

        protected override void LoadAnimations() {
            AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyCharge/energycharge_release"));

            AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/EnergyWeapons/EnergyCharge/energycharge_default"));
        }

        public override void Equipped(PlayerEntity playerEntity) {
            hide("backUpperarm");
            hide("backForearm");
            hide("backHand");
        }

        /// <summary>
        /// When the fire animation completes, it blends back to hold over 0.1; the dropCharge
        /// keyframe is where the projectile spawns.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e) {
            if(e.TriggerString == "animationComplete") {
                if(_holdAnimationPlayer.CurrentAnimation == "fire") {
                    _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                }
            }
            if(e.TriggerString == "dropCharge") {
                DropCharge();
            }
        }

        /// <summary>
        /// Stores the front hand bone transform; DrawHeldItem is empty, so nothing extra is drawn
        /// there.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer) {
            int index = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[index];
        }
        protected override void DrawHeldItem(SpriteBatch spriteBatch) {
        }

        /// <summary>
        /// Anchors the spawn at the front upper arm bone, mirrored in X by the player's facing. It
        /// then transforms BulletSpawnOffset by a scale of (±1, -1) followed by a rotation of
        /// HoldRotation. Example: facing right with rotation 0, (38, -4) becomes (38, 4) from the
        /// anchor; when flipped it becomes (-38, 4).
        /// </summary>
        private void DropCharge() {
            Map map = _playerEntity.GetMap();

            // Restarts the fire timer from this drop.
            _curFireTime = 0;

            int frontUpperarmIndex = _playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");

            BoneTransformation frontUpperarm = _playerEntity._animationPlayer.BoneTransformations[frontUpperarmIndex];

            Vector2 posOffset = frontUpperarm.Position;

            float firePosX;
            float firePosY = _playerEntity.Y + _playerEntity._animationOffsetY + posOffset.Y;
            float rotation = _playerEntity.HoldRotation;

            if(!_playerEntity.isFlipped) {
                firePosX = _playerEntity.X + _playerEntity._animationOffsetX - posOffset.X;
            } else {
                firePosX = _playerEntity.X + _playerEntity._animationOffsetX + posOffset.X;
            }

            Matrix scaleMatrix = Matrix.CreateScale(1 * (_playerEntity.isFlipped ? -1 : 1), -1, 1);
            Matrix rotationMatrix = Matrix.CreateRotationZ(rotation);
            Matrix transformMatrix = scaleMatrix * rotationMatrix;

            Matrix holdItemTranslationMatrix = Matrix.CreateTranslation(firePosX, firePosY, 0);
            Vector2 position = Vector2.Transform(BulletSpawnOffset, transformMatrix);

            if(!_playerEntity.isFlipped) {
                rotation = rotation - (float)Math.PI;
            }

            position.X += firePosX;
            position.Y += firePosY;

            // The 1 by 1 charge starts with rotation 0 and the recorded player velocity, and is
            // added to the map's top projectile list.
            EnergyChargeProjectile projectile = new EnergyChargeProjectile(position.X, position.Y, 1, 1, 0, _playerEntity, _firePlayerVelocity);
            EntityHandler.AddTopProjectile(_playerEntity._map, projectile);
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation) {
            _firePlayerVelocity.X = playerEntity.VelX;
            _firePlayerVelocity.Y = playerEntity.VelY;
            _playerEntity = playerEntity;
            _bulletSpawnLocation = bulletSpawnLocation;
        }

        /// <summary>
        /// Refuses while the base timeout blocks, during an animation transition, or while "fire"
        /// is playing; energy is taken only after all these checks pass.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity) {
            bool isWeaponNotTimedOut = base.AllowAttack(playerEntity);
            if(!isWeaponNotTimedOut) {
                return false;
            }
            if(_holdAnimationPlayer.Transitioning ||
            _holdAnimationPlayer.CurrentAnimation == "fire") {
                return false;
            }

            TakeEnergy(playerEntity);
            return true;
        }
    }
}
