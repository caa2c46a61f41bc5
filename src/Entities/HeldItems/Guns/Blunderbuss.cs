/*
 * Defines a shotgun variant with its own textures, animations and muzzle flash. The constructor
 * hands fixed names to Shotgun and loads the compiled texture and dictionary. It sets 12 pellets,
 * a spread and a spawn offset, and makes shotgun shells the ammo. Then it plays the hold animation
 * and hides the origin, arm and hand parts. CalculateHeldItemPositions takes the barrel bone's
 * transform from the hold animation. AllowAttack blocks firing while the fire or reload animation
 * plays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class Blunderbuss : Shotgun
    {
        static string _name = "Blunderbuss";
        static string _gunItemTextureName = "blunderbuss";
        static string _gunAnimationTextureName = "blunderbuss_barrel";
        static string _gunBoneName = "blunderbuss_barrel";

        public Blunderbuss()
            : base(_name, _gunItemTextureName, _gunAnimationTextureName, _gunBoneName)
        {
            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/Shotguns/Blunderbuss/blunderbussCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/Shotguns/Blunderbuss/blunderbussDict");
            // The animation texture name must be a key in the dictionary's texture collection.
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];
            _inFrontOfPlayer = false;
            _numPellets = 12;
            this.Spread = .4f;
            this.BulletSpawnOffset = new Vector2(55, -5);

            this.PossibleActualAmmoType.Add(InventoryItemType.AMMO_SHOTGUNSHELL);
            this.SetAmmo(InventoryItemType.AMMO_SHOTGUNSHELL);

            this.NewInventoryItemType = InventoryItemType.BLUNDERBUSS;

            // This plays the "hold" animation registered in LoadAnimations.
            PlayHoldAnimation();
            hide("origin");
            hide("frontUpperarm");
            hide("frontForearm");
            hide("backUpperarm");
            hide("backForearm");
            hide("frontHand");
            hide("backHand");

        }

        protected override void LoadAnimations()
        {
            // These keys must match the strings AllowAttack compares against and the hold
            // animation played in the constructor.
            AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/Blunderbuss/blunderbuss_fire"));
            AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/Blunderbuss/blunderbuss_default"));
            AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/Blunderbuss/blunderbuss_reload"));
        }


        protected override void CalculateHeldItemPositions(Demina.AnimationPlayer holdAnimationPlayer)
        {
            // The bone index is looked up by name, then used to read that bone's transform from
            // the hold player.
            int barrelTransformationIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[barrelTransformationIndex];
        }
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            _holdAnimationPlayer.Draw(ref spriteBatch, Color.White, Vector2.Zero);
        }

        protected override void MuzzleFlash(Map map, Vector2 bulletSpawnLocation, float firedPointAngle)
        {
            // The upper bound is exclusive, so this yields 3 or 4 particles.
            int numParticles = MathUtils.random.Next(3, 5) + 0;
            float maxSpread = 55;
            for (int i = 0; i < numParticles; i++)
            {
                // The angle offset is uniform over 27.5 degrees either side of the firing angle. A
                // random value of 0.8 gives 44 - 27.5 = 16.5 degrees.
                float randomRotation = (float)GeomUtils.DegreeToRadian(((float)(MathUtils.random.NextDouble() * maxSpread) - (maxSpread / 2)));
                MuzzleFlashParticle muzzleFlashParticle = new MuzzleFlashParticle(bulletSpawnLocation, firedPointAngle + randomRotation, new Vector2(1, 1), 75 );
                // This runs once per particle, adding a radius-5 light at the spawn point each
                // time.
                map.WuLightRadiusDynamic(bulletSpawnLocation, 5);
                muzzleFlashParticle.Color = Color.Orange;
                map.ManualParticles.Add(muzzleFlashParticle);
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // Firing is refused while either the fire or reload animation is the current one.
            // Otherwise the base class decides.
            if (_holdAnimationPlayer.CurrentAnimation == "fire")
            {
                return false;
            }
            if (_holdAnimationPlayer.CurrentAnimation == "reload")
            {
                return false;
            }
            return base.AllowAttack(playerEntity);
        }
    }
}
