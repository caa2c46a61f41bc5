/*
 * Arm armor piece that maps four texture names onto the player's front and back upper-arm and
 * forearm bones. Construction takes the icon bounds from the item texture name and registers the
 * piece with type "arms" through the ArmorItem constructor that skips the compiled body texture.
 * Equipping fills the ARM slot and each bone graphic before the base call does the optional
 * network send. DrawBackArm and DrawFrontArm later paint the stored textures through the shared
 * DrawBone routine, upper arm first and forearm second.
 */
using System;
using Demina;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Armor
{
    class ArmArmor : ArmorItem
    {
        public String _frontUpperArmTextureName;
        public String _backUpperArmTextureName;
        public String _frontLowerArmTextureName;
        public String _backLowerArmTextureName;

        /// <summary>
        /// Passed as the armor type; ArmorItem.Use matches "arms" to route this piece into the
        /// equip window's Arms slot.
        /// </summary>
        private static string _equipPosition = "arms";

        //used for drawing on bones
        private static string _backUpperArmBoneName = "backUpperarm";
        private static string _backForearmBoneName = "backForearm";

        private static string _frontUpperArmBoneName = "frontUpperarm";
        private static string _frontForearmBoneName = "frontForearm";

        /// <summary>
        /// The trailing true only selects the four-argument ArmorItem constructor; the front and
        /// back texture of each arm segment are kept separately.
        /// </summary>
        public ArmArmor(string _itemTextureName, string itemName, String frontUpperArmTextureName, String backUpperArmTextureName, String frontLowerArmTextureName, String backLowerArmTextureName) :
            base(ContentHandler.GetItemTextureBounds(_itemTextureName), _equipPosition, itemName, true)
        {
            this._frontUpperArmTextureName = frontUpperArmTextureName;
            this._backUpperArmTextureName = backUpperArmTextureName;
            this._frontLowerArmTextureName = frontLowerArmTextureName;
            this._backLowerArmTextureName = backLowerArmTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.ARMS;
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            // The bone keys used here are the same strings as the static bone-name fields that the
            // draw methods pass to DrawBone.
            playerEntity.EquipArmor(this, EquipSlot.ARM);
            playerEntity.EquipGraphic("frontUpperarm", _frontUpperArmTextureName);
            playerEntity.EquipGraphic("frontForearm", _frontLowerArmTextureName);
            playerEntity.EquipGraphic("backUpperarm", _backUpperArmTextureName);
            playerEntity.EquipGraphic("backForearm", _backLowerArmTextureName);
            // The base call comes last, so any network send happens after the slot and graphics
            // have been changed.
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {            
            playerEntity.UnequipSlot(EquipSlot.ARM);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawBackArm(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref AnimationPlayer animationPlayer, ref Animation animation)
        {            
            // The bone names and texture names go by ref only because DrawBone's parameters are
            // ref; DrawBone only reads them.
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backUpperArmBoneName, ref _backUpperArmTextureName);
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backForearmBoneName, ref _backLowerArmTextureName);
        }

        public void DrawFrontArm(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontUpperArmBoneName, ref _frontUpperArmTextureName);
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontForearmBoneName, ref _frontLowerArmTextureName);
        }
    }
}
