/*
 * Body armor drawn on the torso bone. Unlike the back and glove pieces, it takes ready-made
 * inventory bounds and keeps the texture to draw separately. It equips through the TORSO slot
 * before the base handling runs.
 */
using System;
using SpaceGame.Items;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
namespace SpaceGame.Entities.Items.Armor
{
    class TorsoArmor : ArmorItem
    {
        private static String _equipPosition = "torso";
        private static String _torsoBoneName = "torso";

        private String _torsoTextureName;

        public TorsoArmor(Rectangle itemTextureBounds, String armorName,
            String torsoTextureName)
            : base(itemTextureBounds, _equipPosition, armorName, true)
        {
            _torsoTextureName = torsoTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.TORSO;
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.TORSO);
            
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.TORSO);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// Uses the player's own animation player rather than one passed in, unlike the shirt arm
        /// and glove draws.
        /// </summary>
        public void DrawTorso(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _torsoBoneName, ref _torsoTextureName);
        }

    }
}
