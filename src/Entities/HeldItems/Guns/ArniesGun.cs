/*
 * A shotgun whose look comes from a skeletal hold animation rather than a single sprite. The
 * constructor loads its compiled texture and dictionary, and sets six pellets with a spread of
 * 0.12. It makes shotgun shells its ammo, starts the hold clip and hides the body bones so that
 * only gun parts draw. CalculateHeldItemPositions reads the gun bone's transform. AllowAttack
 * refuses a shot while the fire or reload clip is playing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame;
using SpaceGame.Items;
using Demina;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class ArniesGun : Shotgun
    {
        private static string _name = "Arnie's Gun";
        private static string _gunItemTextureName = "shotgun_1887";
        private static string _gunAnimationTextureName = "arniesgun_base";
        private static string _gunBoneName = "arniesgun_base";

        public ArniesGun()
            : base(_name, _gunItemTextureName, _gunAnimationTextureName, _gunBoneName)
        {
            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/Shotguns/ArniesGun/arniesgunCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/Shotguns/ArniesGun/arniesgunDict");
            // The bounds come from the dictionary entry named arniesgun_base, the same key as the
            // animation texture.
            _gunTextureBounds = _gunDictionary.TextureCollection[_gunAnimationTextureName];
            _inFrontOfPlayer = false;

            _numPellets = 6;
            Spread = .12f;

            _hidesBackArm = false;


            //Where the bullets actually come out
            BulletSpawnOffset = new Vector2(90, 4);

            // Adds shells as accepted ammo before selecting them as the current ammo.
            PossibleActualAmmoType.Add(InventoryItemType.AMMO_SHOTGUNSHELL);
            SetAmmo(InventoryItemType.AMMO_SHOTGUNSHELL);
            NewInventoryItemType = InventoryItemType.ARNIES_GUN;
            PlayHoldAnimation();
            
            // Hides the origin and both arms' bones, so drawing the hold animation shows only the
            // gun.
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
            AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/ArniesGun/arniesgun_fire"));
            AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/ArniesGun/arniesgun_default"));
            AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/Shotguns/ArniesGun/arniesgun_reload_mod"));
        }

        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            // Looks up the bone index by name on each call, then takes that bone's transform from
            // the hold player.
            int gunIndex = holdAnimationPlayer.GetBoneTransformIndex(_gunBoneName);
            _gunTranformation = holdAnimationPlayer.BoneTransformations[gunIndex];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // Draws the whole hold animation in white with a zero offset.
            _holdAnimationPlayer.Draw(ref spriteBatch, Color.White, Vector2.Zero);
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // While either clip is current, no new shot can start over it; otherwise the base
            // rules decide.
            if (_holdAnimationPlayer.CurrentAnimation == "fire" || _holdAnimationPlayer.CurrentAnimation == "reload")
            {
                
                return false;
            }
            else
            {
                return base.AllowAttack(playerEntity);
            }
        }

        
    }
}
