/*
 * Base for helmet armor. The constructor resolves the texture rectangle from the shared armor
 * animation dictionary and sets the head attachment slot. Equip and unequip fill or clear the
 * player's HELMET slot before the ArmorItem logic runs. DrawHelmet draws the stored texture on the
 * head bone of the given animation.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demina;
using System.Data.SQLite;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor
{
    class HelmetArmor : ArmorItem
    {

        private static String _equipPosition = "helmet";
        private static String _headBoneName = "head";

        private String _textureName;

        public HelmetArmor(String textureName, String itemName)
            : base(
            ContentHandler.getTextureRectangle(textureName, ArmorItem._animationDictionaryPath),
            _equipPosition, itemName)
        {
            // Kept so DrawHelmet can name the texture to draw on the head bone.
            _textureName = textureName;
            this.ArmorAttachmentSlot = ArmorAttachmentSlot.HEAD;
        }

        //Equips the helmet
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            // The slot is filled first, so the helmet already sits in HELMET when the base equip
            // logic runs.
            playerEntity.EquipArmor(this, EquipSlot.HELMET);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        //Unequips the helmet.
        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.HELMET);
            // Unequipping calls base.unEquipPlayer, so the base unequip logic
            // runs after the slot is cleared.
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawHelmet(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            this.DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _headBoneName, ref _textureName);
        }
    }
}
