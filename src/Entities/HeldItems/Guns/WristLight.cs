using System;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.HeldItems.Guns
{
    /// <summary>
    /// The wrist tool's lamp: while used it drains 2 energy per second and casts a cone of light
    /// from the wrist tool along the aim. In the quick slot it toggles on and off.
    /// </summary>
    class WristLight : HeldItem
    {
        private static string _itemName = "meg_light_HUD";
        private static string _wristToolBoneName = "wrist_tool";

        private static float ENERGY_DRAIN_RATE_PER_SECOND = 2f;

        public WristLight() : base(_itemName)
        {
            Name = "wrist light";
            Description = "A lamp built into the wrist tool. It lights the way ahead, as long as the suit has power for it.";
            Category = "Gadget";
            DisplayHUDAmmo = false;

            NewInventoryItemType = InventoryItemType.WRIST_LIGHT;

            CanGoInQuickSlot = true;
            QuickSlotToggles = true;
            QuickSlotOverrides = false;
        }

        protected override void LoadAnimations()
        {
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_default"));
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
        }

        protected override bool AllowAttack(PlayerEntity playerEntity)
        {
            return true;
        }

        public override void UpdateQuickSlot(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.UpdateQuickSlot(gameTime, map, playerEntity);
            // A toggled light keeps shining without the attack button.
            if (QuickUsing)
            {
                PrimaryAttackUpdate(gameTime, _curPlayerEntity);
            }
        }

        public override void QuickToggle()
        {
            QuickUsing = !QuickUsing;
        }

        /// <summary>
        /// Shines only when the frame's drain can be paid, so nothing happens at zero energy. Below
        /// 5 energy the cone shrinks in proportion.
        /// </summary>
        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.PrimaryAttackUpdate(gameTime, playerEntity);

            float energyLoss = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000f) * ENERGY_DRAIN_RATE_PER_SECOND;
            if (playerEntity.Energy < energyLoss)
            {
                return;
            }
            playerEntity.Energy -= energyLoss;

            // The wrist tool hangs off the front upper arm, mirrored in X by facing.
            int boneIndex = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation armTransformation = playerEntity._animationPlayer.BoneTransformations[boneIndex];
            Vector2 armOrigin = armTransformation.Position;
            float y = playerEntity.Y + playerEntity._animationOffsetY + armOrigin.Y;
            float x;
            if (!playerEntity.isFlipped)
            {
                x = playerEntity.X + playerEntity._animationOffsetX - armOrigin.X;
            }
            else
            {
                x = playerEntity.X + playerEntity._animationOffsetX + armOrigin.X;
            }

            float angle = playerEntity.HoldRotation;
            if (QuickUsing)
            {
                angle = playerEntity.PointRotation;
            }

            boneIndex = _holdAnimationPlayer.GetBoneTransformIndex(_wristToolBoneName);
            BoneTransformation toolBone = _holdAnimationPlayer.BoneTransformations[boneIndex];
            Matrix matrix = Matrix.CreateScale(1 * (playerEntity.isFlipped ? -1 : 1), -1, 1f) * Matrix.CreateRotationZ(angle);
            Vector2 lightPoint = Vector2.Transform(new Vector2(-toolBone.Position.X, -toolBone.Position.Y), matrix);
            lightPoint.X += x;
            lightPoint.Y += y;

            // Facing right, the angle is turned by half a turn so the cone points away from the
            // player.
            if (!playerEntity.isFlipped)
            {
                angle -= (float)Math.PI;
            }

            float multiplier = 1f;
            if (playerEntity.Energy < 5)
            {
                multiplier = playerEntity.Energy / 5f;
            }
            playerEntity._map.pointLightDynamic((int)lightPoint.X, (int)lightPoint.Y, (float)GeomUtils.RadianToDegree(angle), 40f * multiplier, 20f * multiplier);
        }
    }
}
