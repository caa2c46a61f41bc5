/*
 * A held gun that draws its sprite at a bone of the shared arm-hold animation and fires 9mm rounds
 * with random spread. The constructor loads the hold texture and sprite dictionary, then looks up
 * this gun's bounds in that dictionary. CalculateHeldItemPositions stores the bone transformation
 * that DrawHeldItem reads, so it has to run before a draw for the sprite to follow the arm. Fire
 * turns each shot into one Round_9mm projectile on the map.
 */
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class PulseRifle: Gun
    {
        private static string _name = "Pulse Rifle";
        private static string _gunItemTextureName = "rifle_pulserifle";
        protected BoneTransformation _gunTransformation;
        protected TextureBounds _gunTextureBounds;

        protected string _gunBoneName = "pulserifle";
        protected string _gunTextureName = "pulserifle";
        private static Rectangle spriteBounds = new Rectangle(0, 137, 55, 20);

        public PulseRifle() : base(_name, _gunItemTextureName)
        {
            _gunTexture = ContentHandler.GetTexture(@"Animations/Man/armHoldWIPCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary(@"Animations/Man/armHoldWIPDict"); 
            FireDelay = 100f;
            Spread = 0.05;
            // Reads this gun's source rectangle and origin from the dictionary loaded two lines
            // above, so the dictionary has to be set first.
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunTextureName];
            // Fire spawns 9mm rounds, so it takes 9mm ammo.
            PossibleActualAmmoType.Add(InventoryItemType.AMMO_9MM);
            SetAmmo(InventoryItemType.AMMO_9MM);
            BulletSpawnOffset = new Vector2(60, 2);

            NewInventoryItemType = InventoryItemType.PULSE_RIFLE;

            _hidesBackArm = true;
        }

        protected override void LoadAnimations()
        {
            AddAnimation("hold", ContentHandler.GetAnimation(@"Animations/Man/armHoldWIP"));
        }

        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            int boneTransformIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            // Stores the bone's position and rotation as they are this frame; DrawHeldItem uses
            // them as the sprite's place and angle.
            _gunTransformation = holdAnimationPlayer.BoneTransformations[boneTransformIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_gunTexture, new Vector2(_gunTransformation.Position.X, _gunTransformation.Position.Y), _gunTextureBounds.Location, Color.White, _gunTransformation.Rotation, _gunTextureBounds.Origin, Vector2.One, SpriteEffects.None, 0);
        }

        public override void PlayHoldAnimation()
        {
            _holdAnimationPlayer.StartAnimation("hold");
        }

        public override void PlayFireAnimation(PlayerEntity playerEntity)
        {
            _holdAnimationPlayer.StartAnimation("hold", true);
            // Scales the hold animation to the fire rate: with the fire delay of 100 set in the
            // constructor it plays at 2x, and a delay of 400 would give 0.5x.
            _holdAnimationPlayer.PlaySpeedMultiplier = (200f / _fireDelay);
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            // Adds an offset in [-Spread, Spread) to the aim: with Spread 0.05 and NextDouble 0.75
            // the offset is 0.75 * 0.1 - 0.05 = 0.025.
            bulletRotation += (float)((MathUtils.random.NextDouble() * (Spread * 2) - Spread));
            // Each shot is one 5 by 5 round, placed at the given spawn location and owned by the
            // firing player.
            EntityHandler.AddTopProjectile(map, new Round_9mm(bulletSpawnLocation.X, bulletSpawnLocation.Y, 5, 5, bulletRotation, playerEntity));
        }
    }
}
