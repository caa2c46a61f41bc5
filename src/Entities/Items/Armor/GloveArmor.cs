/*
 * Glove armor covering both hands with a single texture. The inventory bounds come from that
 * texture's rectangle in the man animation dictionary. Equipping registers the GLOVE slot and sets
 * the texture as the graphic for both hand bones. The draw methods paint it onto the back or front
 * hand bone, using the animation player the caller supplies.
 */
using System;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Items;
using Demina;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Armor
{
    class GloveArmor : ArmorItem
    {
        private static String _animationDictionaryPath = "Animations/Man/_manDict";
        private static String _equipPosition = "glove";
        private static String _backHandBoneName = "backHand";
        private static String _frontHandBoneName = "frontHand";
        /// <summary>
        /// One texture name serves both hands, both for the EquipGraphic calls and for the draw
        /// calls.
        /// </summary>
        public String _itemAnimationTextureName;

        public GloveArmor(String itemAnimationTextureName, String itemName)
            : base(ContentHandler.getTextureRectangle(itemAnimationTextureName, _animationDictionaryPath),
            _equipPosition, itemName)
        {
            _itemAnimationTextureName = itemAnimationTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.HANDS;
        }

        /// <summary>
        /// The hand names passed to EquipGraphic are the same strings as the bone name fields used
        /// when drawing. The base equip runs last and receives notifyNetwork.
        /// </summary>
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.GLOVE);
            playerEntity.EquipGraphic("frontHand", _itemAnimationTextureName);
            playerEntity.EquipGraphic("backHand", _itemAnimationTextureName);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// Clears the GLOVE slot, then runs the base unequip with notifyNetwork.
        /// </summary>
        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {

            playerEntity.UnequipSlot(EquipSlot.GLOVE);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawBackGlove(ref SpriteBatch spriteBatch, PlayerEntity playerEntity,
            ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backHandBoneName, ref _itemAnimationTextureName);
        }

        public void DrawFrontGlove(ref SpriteBatch spriteBatch, PlayerEntity playerEntity,
            ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontHandBoneName, ref _itemAnimationTextureName);
        }
    }
}
