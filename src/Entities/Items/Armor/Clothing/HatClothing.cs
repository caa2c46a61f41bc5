/*
 * Defines a hat clothing item and two concrete hats, drawn on the player's head bone. Equipping or
 * unequipping first updates the player's HAT equip slot and then calls the base implementation
 * with the same network flag. DrawHat does not call the DrawBone helper. It reads the head bone
 * for the current keyframe and that bone's computed transform, and draws the hat texture from the
 * player's default animation at that position, rotation and scale. Each subclass supplies only a
 * texture name, a display name and an inventory item type.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Clothing;
using SpaceGame.Entities.Items.Armor;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class HatClothing : ClothingItem
    {
        /// <summary>
        /// Static because the base constructor call uses it, and instance fields cannot be read
        /// there.
        /// </summary>
        private static String _equipPosition = "hat";

        // This is the name of the head bone in the animation's XML file.
        // If this does not match the one in the XML file, armor won't render.
        private static String _headBoneName = "head";

        /// <summary>
        /// The same name picks the texture rectangle in the constructor and the texture id in
        /// DrawHat, so it must exist in both lookups.
        /// </summary>
        private String _hatTextureName;

        public HatClothing(String itemAnimationTextureName, String itemName)
            : base(ContentHandler.getTextureRectangle(itemAnimationTextureName, _animationDictionaryPath), _equipPosition,itemName)
        {
            _hatTextureName = itemAnimationTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.HAT;
        }

        /// <summary>
        /// The player's slot is set before the base call, so the base logic runs with the hat
        /// already equipped.
        /// </summary>
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.HAT);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// The reverse of equipPlayer: the HAT slot is cleared first, then the base is notified.
        /// </summary>
        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.HAT);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawHat(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            // skip things normal armor doesn't do
            // 1. assume no inverse kinematics
            int BoneTransformIndex = playerEntity._animationPlayer.GetBoneTransformIndex(_headBoneName);
            // One index serves both the keyframe's bone list and BoneTransformations, so both must
            // use the same bone order.
            Bone bone = animation.Keyframes[playerEntity._animationPlayer.currentKeyframeIndex].Bones[BoneTransformIndex];

            // A bone hidden in this keyframe draws nothing and leaves the batch untouched.
            if (bone.Hidden) return;


            // Stays None; flips are applied through the scale sign instead.
            SpriteEffects spriteEffect = SpriteEffects.None;

            Vector2 NewScale = playerEntity._animationPlayer.BoneTransformations[BoneTransformIndex].Scale;
            // A negative scale mirrors the sprite around its origin, for example a transform scale
            // of (1, 1) with a horizontal flip becomes (-1, 1).
            if (bone.TextureFlipHorizontal) NewScale.X *= -1;
            if (bone.TextureFlipVertical) NewScale.Y *= -1;


            // The texture comes from the static default animation, not the animation passed in, so
            // the hat texture must be registered there.
            int TextureId = PlayerEntity._defaultAnimation.TextureIdDict[_hatTextureName];

            // A white tint keeps the texture's own colours, and the layer depth is 0.
            spriteBatch.Draw(
                PlayerEntity._defaultAnimation.Textures[TextureId].Texture,
                playerEntity._animationPlayer.BoneTransformations[BoneTransformIndex].Position,
                PlayerEntity._defaultAnimation.Textures[TextureId].TextureBounds.Location,
                Color.White,
                playerEntity._animationPlayer.BoneTransformations[BoneTransformIndex].Rotation,
                PlayerEntity._defaultAnimation.Textures[TextureId].TextureBounds.Origin,
                NewScale,
                spriteEffect, 0);
        }
    }

    class HatWinter : HatClothing
    {
        private static String _itemName = "Winter Hat";
        private static String _hatTextureName = "hat_winter";
        private static InventoryItemType _itemType = InventoryItemType.HAT_WINTER;
        public HatWinter()
            : base (_hatTextureName, _itemName)
        {
            // Set in the body because it runs only after the base constructor finishes.
            NewInventoryItemType = _itemType;
        }
    }

    /// <summary>
    /// Same pattern as HatWinter, with its own texture, name and item type.
    /// </summary>
    class HatConvict : HatClothing
    {
        private static String _itemName = "Convict Hat";
        private static String _hatTextureName = "hat_convict";
        private static InventoryItemType _itemType = InventoryItemType.HAT_CONVICT;
        public HatConvict()
            : base(_hatTextureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
