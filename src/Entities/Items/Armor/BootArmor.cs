/*
 * Boot armor that puts one texture on both the front and back foot bones of the player. Its icon
 * rectangle is looked up from that texture name in the man animation dictionary, and it uses the
 * ArmorItem constructor that carries the compiled body texture, with type "foot". Equipping fills
 * the BOOT slot and both foot graphics before the base network step. The two draw methods render
 * each foot through DrawBone with the player's own animation player.
 */
using Microsoft.Xna.Framework;

using Demina;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Armor
{
    class BootArmor : ArmorItem
    {
        /// <summary>
        /// Hides the inherited field with the same name and value; the constructor reads this one.
        /// </summary>
        private static string _animationDictionaryPath = "Animations/Man/_manDict";
        private static string _equipPosition = "foot";

        //used for drawing on bones
        private static string _backFootBoneName = "backFoot";
        private static string _frontFootBoneName = "frontFoot";

        //the file name of the animation
        private string _animationTextureName;

        public BootArmor(string animationTextureName, string itemName) : base(ContentHandler.getTextureRectangle(animationTextureName, _animationDictionaryPath), _equipPosition, itemName)
        {
            this._animationTextureName = animationTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.FEET;
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.BOOT);
            playerEntity.EquipGraphic("frontFoot", _animationTextureName);
            // Both feet get the same texture name.
            playerEntity.EquipGraphic("backFoot", _animationTextureName);
            

            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {            
            playerEntity.UnequipSlot(EquipSlot.BOOT);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawBackBoot(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            // The animation player is taken from the entity itself, while the arm draw methods
            // receive it as an argument.
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backFootBoneName, ref _animationTextureName);
        }

        public void DrawFrontBoot(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontFootBoneName, ref _animationTextureName);            
        }
    }
}
