/*
 * Shirt clothing drawn over the player's skeleton in pieces. The constructor takes an icon texture
 * for the inventory bounds plus one texture per body part. The draw methods map each texture onto
 * its bone through DrawBone, and equipping and unequipping use the SHIRT slot, so subclasses only
 * supply names. The torso is drawn with the player's own animation player, while each arm uses the
 * animation player the caller passes in.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Demina;
using SpaceGame.Entities.Items.Clothing;
using SpaceGame;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShirtClothing : ClothingItem
    {
        private static String _equipPosition = "shirt";
        private static String _torsoBoneName = "torso";
        private static String _backUpperArmBoneName = "backUpperarm";
        private static String _backForearmBoneName = "backForearm";
        private static String _frontUpperArmBoneName = "frontUpperarm";
        private static String _frontForearmBoneName = "frontForearm";

        /// <summary>
        /// Texture names per body part, set once in the constructor. A null forearm texture means
        /// that forearm is skipped when drawing.
        /// </summary>
        public String _torsoTextureName;
        public String _backUpperArmTextureName;
        public String _backForearmTextureName;
        public String _frontUpperArmTextureName;
        public String _frontForearmTextureName;

        /// <summary>
        /// Back and front arms take separate textures, so a subclass can make them differ or, as
        /// the concrete shirts here do, pass the same upper-arm and forearm pair twice.
        /// </summary>
        public ShirtClothing(String itemTextureName, String itemName,
            String torsoTextureName,
            String backUpperArmTextureName, String backForearmTextureName,
            String frontUpperArmTextureName, String frontForearmTextureName)
            : base(ContentHandler.GetItemTextureBounds(itemTextureName), _equipPosition, itemName, true)
        {
            _torsoTextureName = torsoTextureName;
            _backUpperArmTextureName = backUpperArmTextureName;
            _backForearmTextureName = backForearmTextureName;
            _frontUpperArmTextureName = frontUpperArmTextureName;
            _frontForearmTextureName = frontForearmTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.SHIRT;
        }

        /// <summary>
        /// The slot is filled before the base equip runs, and the base call receives notifyNetwork.
        /// Unequip below keeps the same order.
        /// </summary>
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.SHIRT);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.SHIRT);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        public void DrawTorso(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _torsoBoneName, ref _torsoTextureName);
        }

        /// <summary>
        /// The upper arm is always drawn. The forearm is drawn after it, and only when a forearm
        /// texture was given.
        /// </summary>
        public void DrawBackArm(ref SpriteBatch spriteBatch, PlayerEntity playerEntity,
            ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backUpperArmBoneName, ref _backUpperArmTextureName);
            if (_backForearmTextureName != null)
            {
                DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backForearmBoneName, ref _backForearmTextureName);
            }
        }

        /// <summary>
        /// Same as DrawBackArm, but for the front upper-arm and forearm bones.
        /// </summary>
        public void DrawFrontArm(ref SpriteBatch spriteBatch, PlayerEntity playerEntity,
            ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontUpperArmBoneName, ref _frontUpperArmTextureName);
            if (_frontForearmTextureName != null)
            {
                DrawBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontForearmBoneName, ref _frontForearmTextureName);
            }
        }
    }
}
