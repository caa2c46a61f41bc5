/*
 * Armor piece worn on the back. Its inventory bounds come from the man animation dictionary's
 * rectangle for the given texture name. Equipping and unequipping go through the player's BACK
 * slot before the base handling runs. DrawBack paints that same texture onto the jetpack bone,
 * using the player's own animation player.
 */
using System;
using SpaceGame.Items;
using Demina;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace SpaceGame.Entities.Items.Armor
{
    class BackArmor : ArmorItem
    {
        private static String _animationDictionaryPath = "Animations/Man/_manDict";
        private static String _equipPosition = "back";
        private static String _boneName = "jetpack";

        private String _textureName;

        public BackArmor(String textureName, String itemName)
            : base(ContentHandler.getTextureRectangle(textureName, _animationDictionaryPath), _equipPosition, itemName)
        {
            _textureName = textureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.BACK;
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            // The BACK slot is filled before the base equip runs, and the base call receives
            // notifyNetwork. Unequip follows the same order.
            playerEntity.EquipArmor(this, EquipSlot.BACK);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.BACK);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawBack(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _boneName, ref _textureName);
        }
    }
}
