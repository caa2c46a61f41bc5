/*
 * Clothing item for the belt slot. Equipping and unequipping update the player's BELT slot before
 * the base handling runs. DrawBelt draws the stored belt texture on the player's pelvis bone.
 */
using Microsoft.Xna.Framework.Graphics;

using Demina;

using SpaceGame.Entities.Items.Clothing;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class BeltClothing : ClothingItem
    {
        static string _equipPosition = "belt";

        private static string _pelvisBoneName = "pelvis";

        string _beltTextureName;

        /// <summary>
        /// The item rectangle comes from the armor animation dictionary; the third argument is kept
        /// as the texture drawn on the pelvis.
        /// </summary>
        public BeltClothing(string itemAnimationTextureName, string itemName, string footTextureName)
            : base(ContentHandler.getTextureRectangle(itemAnimationTextureName, ArmorItem._animationDictionaryPath), _equipPosition, itemName)
        {
            _beltTextureName = footTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.BELT;
        }


        public override void equipPlayer(Entities.PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.BELT);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(Entities.PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.BELT);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawBelt(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            // Passes the player's own animation player, so the belt follows the pelvis bone of
            // whatever pose that player is in.
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _pelvisBoneName, ref _beltTextureName);
        }
    }
}
