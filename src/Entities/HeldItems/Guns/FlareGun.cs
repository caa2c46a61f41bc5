/*
 * Flare gun held item. It loads a two-part sprite (barrel and base) from a texture dictionary,
 * places each part from bones of the hold animation, and fires one of two flare projectile kinds
 * depending on the selected shell. Animation-end events drive the cycle: finishing "fire" starts a
 * reload while shells remain, and finishing "reload" returns to "hold" and calls ReloadEnd.
 * AllowAttack refuses attacks while either of those animations plays. For quick use, QuickUse arms
 * a one-shot flag, and QuickReachedCorrectHoldRotation then fires once from the arm's bone
 * position and sends the shot to the client.
 */
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;
namespace SpaceGame.Entities.HeldItems.Guns
{
    class FlareGun: Gun
    {
        private static string _name = "Flare Gun";
        private static string _gunItemTextureName = "gun_flaregun";

        protected string _barrelBoneName = "flaregun_barrel";
        protected string _baseBoneName = "flaregun_base";

        protected BoneTransformation _barrelTransformation;
        protected BoneTransformation _baseTransformation;

        protected string _barrelTextureName = "flaregun_barrel";
        protected string _baseTextureName = "flaregun_base";

        protected TextureBounds _barrelTextureBounds;
        protected TextureBounds _baseTextureBounds;

        public FlareGun(): base(_name, _gunItemTextureName)
        {
            _gunTexture = ContentHandler.GetTexture("Weapons/Guns/FlareGun/flaregunCompiled");
            _gunDictionary = ContentHandler.getTextureDictionary("Weapons/Guns/FlareGun/flaregunDict");
            // Both part regions are looked up by name in the dictionary loaded just above, so the
            // dictionary must be assigned first.
            _barrelTextureBounds = _gunDictionary.TextureCollection[_barrelTextureName];
            _baseTextureBounds = _gunDictionary.TextureCollection[_baseTextureName];
            Spread = 0.05;
            // This is the spawn point 60 units along the barrel before rotation.
            // QuickReachedCorrectHoldRotation rotates it by the hold rotation and mirrors it when
            // the player is flipped.
            BulletSpawnOffset = new Vector2(60, 0);
            PossibleActualAmmoType.Add(InventoryItemType.EAT_IT_FLARE_SHELL);
            PossibleActualAmmoType.Add(InventoryItemType.FLARE_GUN_SHELL);

            // Flare shells are the starting ammo; both shell types were added to the allowed list
            // above.
            SetAmmo(InventoryItemType.FLARE_GUN_SHELL);
            NewInventoryItemType = InventoryItemType.FLARE_GUN;
            CanGoInQuickSlot = true;
            QuickSlotOverrides = true;
            RateOfFire = 1f;
            ReloadSpeed = 2.0f;
            _hidesBackArm = true;
        }

        public override void Reload()
        {
            base.Reload();
            // The reload animation plays only if shells remain after the base reload; with none
            // left, the current animation is not changed here.
            if (GetAmmoRemaining(CurAmmoType) > 0)
            {
                _holdAnimationPlayer.TransitionToAnimation("reload", 0.1f);
            }
        }

        protected override void LoadAnimations()
        {
            AddAnimation("fire", ContentHandler.GetAnimation("Weapons/Guns/FlareGun/flaregun_fire"));
            AddAnimation("hold", ContentHandler.GetAnimation("Weapons/Guns/FlareGun/flaregun_default"));
            AddAnimation("reload", ContentHandler.GetAnimation("Weapons/Guns/FlareGun/flaregun_reload"));
        }
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            string objId = e.TriggerString;
            // Only the end-of-animation trigger is handled; every other keyframe string is
            // ignored.
            if (objId == "animationComplete")
            {
                if (_holdAnimationPlayer.CurrentAnimation == "fire")
                {
                    // With no shells left, nothing is started after the fire animation.
                    if (GetAmmoRemaining(CurAmmoType) > 0)
                    {
                        Reload();
                    }
                }
                else if (_holdAnimationPlayer.CurrentAnimation == "reload")
                {
                    // Finishing the reload ends a quick use, before the gun returns to hold.
                    if (QuickUsing == true)
                    {
                        QuickUsing = false;
                    }
                    _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                    ReloadEnd();
                }
            }
        }

        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer)
        {
            // DrawHeldItem reads the transforms stored here, so it shows the pose from the latest
            // call.
            int index = holdAnimationPlayer.GetBoneTransformIndex(_barrelBoneName);
            _barrelTransformation = holdAnimationPlayer.BoneTransformations[index];
            index = holdAnimationPlayer.GetBoneTransformIndex(_baseBoneName);
            _baseTransformation = holdAnimationPlayer.BoneTransformations[index];
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // The barrel is drawn first and the base over it, both at unit scale from the same
            // packed texture.
            spriteBatch.Draw(_gunTexture,
                new Vector2(_barrelTransformation.Position.X, _barrelTransformation.Position.Y),
                _barrelTextureBounds.Location,
                Color.White,
                _barrelTransformation.Rotation,
                _barrelTextureBounds.Origin,
                new Vector2(1.0f, 1.0f),
                SpriteEffects.None, 0);
            spriteBatch.Draw(_gunTexture,
                new Vector2(_baseTransformation.Position.X, _baseTransformation.Position.Y),
                _baseTextureBounds.Location,
                Color.White,
                _baseTransformation.Rotation,
                _baseTextureBounds.Origin,
                new Vector2(1.0f, 1.0f),
                SpriteEffects.None, 0);
        }

        public override void Fire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnLocation, float bulletRotation)
        {
            Audio.AudioHandler.TempPlayFlare();
            // Each flare is launched at speed 10. Any ammo type other than the two shells falls
            // back to a plain flare.
            if (CurAmmoType == InventoryItemType.FLARE_GUN_SHELL)
            {
                Flare newFlare = new Flare(bulletSpawnLocation.X, bulletSpawnLocation.Y, bulletRotation, 10f,  playerEntity);
                EntityHandler.AddTopProjectile(map, newFlare);
            }
            else if (CurAmmoType == InventoryItemType.EAT_IT_FLARE_SHELL)
            {
                // This flare also takes the player's current velocity.
                EatItFlare newEatItFlare = new EatItFlare(bulletSpawnLocation.X, bulletSpawnLocation.Y,
                    bulletRotation, 10f,  playerEntity.Velocity, playerEntity);
                EntityHandler.AddTopProjectile(map, newEatItFlare);
            }
            else
            {
                Flare newFlare = new Flare(bulletSpawnLocation.X, bulletSpawnLocation.Y, bulletRotation, 10f, playerEntity);
                EntityHandler.AddTopProjectile(map, newFlare);
            }
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            // No new shot is allowed while firing or reloading; otherwise the base rules decide.
            if (_holdAnimationPlayer.CurrentAnimation == "fire" || _holdAnimationPlayer.CurrentAnimation == "reload")
            {
                return false;
            }
            return base.AllowAttack(playerEntity);
        }

        public override void QuickUse(GameTime gameTime)
        {
            // Clearing _quickFired lets QuickReachedCorrectHoldRotation fire exactly once for this
            // quick use.
            QuickUsing = true;
            _quickFired = false;
            PlayHoldAnimation();
            
            
        }

        /// <summary>
        /// Guards quick-use firing: it is set by the first QuickReachedCorrectHoldRotation call and
        /// cleared by QuickUse.
        /// </summary>
        private bool _quickFired = false;

        public override void QuickReachedCorrectHoldRotation()
        {
            if (_quickFired == false)
            {
                _quickFired = true;
                PlayerEntity pi = SpaceGame._playerEntity;
                Map map = pi.GetMap();
                _curFireTime = 0;
                PlayFireAnimation(pi);
                // The shot starts at the player's front upper-arm bone, mirrored about the
                // player's X. With X 100, offset 0 and bone X 10, the start is 90 unflipped and
                // 110 flipped.
                int index = pi._animationPlayer.GetBoneTransformIndex("frontUpperarm");
                BoneTransformation curHandTransform = pi._animationPlayer.BoneTransformations[index];
                Vector2 pos = curHandTransform.Position;
                float posX;
                float posY = pi.Y + pi._animationOffsetY + pos.Y;
                // This uses DestHoldRotation rather than the current hold rotation.
                float holdRotation = pi.DestHoldRotation;
                if (!pi.isFlipped)
                {
                    posX = pi.X + pi._animationOffsetX - pos.X;
                }
                else
                {
                    posX = pi.X + pi._animationOffsetX + pos.X;
                }
                // The offset is mirrored in X when flipped and always negated in Y, then rotated.
                // At rotation 0, (60, 0) stays (60, 0) unflipped and becomes (-60, 0) flipped.
                Matrix m = Matrix.CreateScale(1 * (pi.isFlipped == true ? -1 : 1), -1, 1) * Matrix.CreateRotationZ(holdRotation);
                Matrix.CreateTranslation(posX, posY, 0);
                Vector2 ms = Vector2.Transform(BulletSpawnOffset, m);
                // When not flipped, the projectile rotation is turned by half a turn (pi radians).
                if (pi.isFlipped == false)
                {
                    holdRotation += -3.1415926535897931f;
                }

                // Adding the arm position to the rotated offset gives the world spawn point.
                ms.X += posX;
                ms.Y += posY;
                // One shell leaves the clip before the local Fire and the network notice, which
                // both use the same point and rotation.
                AmmoInClip -= 1;
                Fire(pi, map, ms, holdRotation);
                SpaceGame._client.SendPlayerGunFire(pi, map, ms, holdRotation);
            }
        }
    }
}
