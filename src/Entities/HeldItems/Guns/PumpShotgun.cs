/*
 * Sets up a pump-action shotgun on top of the Shotgun base. The constructor loads the gun sprite
 * sheet, picks the gun's region from its texture dictionary, and sets pellets, spread, muzzle
 * offset and shotgun-shell ammo. It then starts the hold animation and hides the arm bones. The
 * three animations registered here are the ones AllowAttack checks before firing.
 */
using System;

using SpaceGame.Entities.HeldItems.Guns;

using Demina;

using Microsoft.Xna.Framework;


namespace SpaceGame.Entities.HeldItems.Guns
{
    class PumpShotgun : Shotgun
    {
        private static string _name = "Pump Action Shotgun";

        private static string _gunItemTextureName = "shotgun_pistolgrip";
        private static string _gunAnimationTextureName = "pump_shotgun";
        private static string _gunBoneName = "shotgun";

        public PumpShotgun()
            : base(_name, _gunItemTextureName, _gunAnimationTextureName,_gunBoneName)
        {
            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/Shotguns/PumpShotgun/pumpShotgunCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/Shotguns/PumpShotgun/pumpShotgunDict");
            // The region is found under the animation texture name, so the dictionary must contain
            // a "pump_shotgun" entry.
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];

            _inFrontOfPlayer = false;
            // Each shot fires 6 pellets, scattered by the spread set below.
            _numPellets = 6;

            Spread = 0.12f;

            BulletSpawnOffset = new Vector2(65, -3);

            // Shells are added as an allowed ammo type before SetAmmo selects them as the loaded
            // ammo.
            PossibleActualAmmoType.Add(global::SpaceGame.Items.InventoryItemType.AMMO_SHOTGUNSHELL);
            SetAmmo(global::SpaceGame.Items.InventoryItemType.AMMO_SHOTGUNSHELL);
            NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.PUMP_SHOTGUN;

            PlayHoldAnimation();
            //Hide unwanted bones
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
            // These keys are the names AllowAttack compares against CurrentAnimation, so renaming
            // one here means changing it there too.
            AddAnimation("fire",   ContentHandler.GetAnimation("Weapons/Guns/Shotguns/PumpShotgun/shotgun_fire"));
            AddAnimation("hold",   ContentHandler.GetAnimation("Weapons/Guns/Shotguns/PumpShotgun/shotgun_default"));
            AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/PumpShotgun/shotgun_pump"));
        }

        protected override void CalculateHeldItemPositions(Demina.AnimationPlayer holdAnimationPlayer)
        {
            // Looks up the "shotgun" bone in the hold animation and copies its transform, which
            // places the gun sprite.
            int shotgunIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[shotgunIndex];
        }




        protected override void DrawHeldItem(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // Draws the whole hold animation player with no extra offset; bones hidden in the
            // constructor stay hidden.
            _holdAnimationPlayer.Draw(ref spriteBatch, Color.White, Vector2.Zero);
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // No new shot can start while the fire or pump animation is playing, so each shot
            // needs the full fire-and-pump cycle first.
            if (_holdAnimationPlayer.CurrentAnimation == "fire"
                || _holdAnimationPlayer.CurrentAnimation == "reload") { return false; }
            return base.AllowAttack(playerEntity);            
        }
    }
}
