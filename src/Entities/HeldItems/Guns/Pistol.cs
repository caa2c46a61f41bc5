using System;
using Demina;

namespace SpaceGame.Entities.HeldItems.Guns
{
    /// <summary>
    /// A one-handed gun drawn from the shared pistol sheet. Firing plays "fire"; when it finishes
    /// with an empty clip and ammo left the pistol reloads, otherwise it returns to hold.
    /// </summary>
    class Pistol : Gun
    {
        private static String _animationTexturePath = "Weapons/Guns/Pistol/pistolCompiled";
        private static String _animationTextureMapPath = "Weapons/Guns/Pistol/pistolDict";

        protected String _gunBoneName = "pistol";
        protected BoneTransformation _gunTranformation;
        protected TextureBounds _gunTextureBounds;

        public Pistol(String name, String gunItemTextureName, String gunAnimationTextureName)
            : base(name, gunItemTextureName)
        {
            _gunTexture = ContentHandler.GetTexture(_animationTexturePath);
            _gunDictionary = ContentHandler.getTextureDictionary(_animationTextureMapPath);
            _gunTextureBounds = _gunDictionary.TextureCollection[gunAnimationTextureName];
            Spread = 0.1;
            _hidesBackArm = true;
        }

        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            if (e.TriggerString == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "fire")
                {
                    if (AmmoInClip <= 0 && GetAmmoRemaining(CurAmmoType) > 0)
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
                    // The rounds go into the clip only once the reload animation has played.
                    ReloadEnd();
                    _holdAnimationPlayer.TransitionToAnimation("hold", .1f);
                }
            }
        }

        /// <summary>
        /// The reload animation plays only when there is ammo left to load.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            if (GetAmmoRemaining(CurAmmoType) > 0)
            {
                _holdAnimationPlayer.TransitionToAnimation("reload", .1f);
            }
        }
    }
}
