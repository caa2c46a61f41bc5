/*
 * Defines pants that are drawn in three groups: pelvis, back leg and front leg. Each group calls
 * the inherited DrawBone helper, which pairs an animation bone name with a texture name. The
 * constructor takes one texture name per bone. A null lower-leg texture leaves only the thigh
 * drawn for that leg. Equipping and unequipping go through the player's PANTS slot before the base
 * call. The pants turn on _drawSkinUnder by default. Each subclass can change that flag after the
 * base constructor runs, as PantsCargo does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using SpaceGame.Entities.Items.Clothing;
using SpaceGame.Entities.Items.Armor;
using Demina;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class PantsClothing : ClothingItem
    {
        private static String _equipPosition = "pants";

        /// <summary>
        /// These must match the bone names in the animation. The static fields stay non-readonly
        /// because DrawBone receives them by ref.
        /// </summary>
        private static String _pelvisBoneName = "pelvis";
        private static String _backThighBoneName = "backThigh";
        private static String _backLowerLegBoneName = "backLowerleg";
        private static String _frontThighBoneName = "frontThigh";
        private static String _frontLowerLegBoneName = "frontLowerleg";

        /// <summary>
        /// The texture names are non-readonly instance fields so they can be passed by ref. Pelvis
        /// and thigh textures are drawn without a null check.
        /// </summary>
        private String _pelvisTextureName;
        private String _backThighTextureName;
        private String _backLowerLegTextureName;
        private String _frontThighTextureName;
        private String _frontLowerLegTextureName;

        /// <summary>
        /// Argument order is item texture, name, pelvis, back thigh, back lower leg, front thigh,
        /// front lower leg. The item texture goes only to GetItemTextureBounds.
        /// </summary>
        public PantsClothing(String itemTextureName, String itemName, String pelvisTexturName, String backThighTextureName, String backLowerLegTextureName, String frontThighTextureName, String frontLowerLegTextureName) 
            : base(ContentHandler.GetItemTextureBounds(itemTextureName), _equipPosition,itemName, true)
        {
            _pelvisTextureName = pelvisTexturName;
            _backThighTextureName = backThighTextureName;
            _backLowerLegTextureName = backLowerLegTextureName;
            _frontThighTextureName = frontThighTextureName;
            _frontLowerLegTextureName = frontLowerLegTextureName;

            ArmorAttachmentSlot = ArmorAttachmentSlot.PANTS;
            // The default is true, and a subclass constructor body may overwrite it because it
            // runs afterwards.
            _drawSkinUnder = true;
        }


        /// <summary>
        /// The player's slot is set before the base call runs.
        /// </summary>
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.PANTS);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
           playerEntity.UnequipSlot(EquipSlot.PANTS);
           base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// Draws only the pelvis bone's texture.
        /// </summary>
        public void DrawPelvis(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _pelvisBoneName, ref _pelvisTextureName);
        }

        /// <summary>
        /// The thigh is always submitted first, and the lower leg follows only if a texture was
        /// given.
        /// </summary>
        public void DrawBackLeg(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backThighBoneName, ref _backThighTextureName);
            if(_backLowerLegTextureName != null)
            {
                DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backLowerLegBoneName, ref _backLowerLegTextureName);
            }
        }

        /// <summary>
        /// Mirrors DrawBackLeg for the front thigh and front lower leg bones.
        /// </summary>
        public void DrawFrontLeg(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontThighBoneName, ref _frontThighTextureName);
            if(_frontLowerLegTextureName != null)
            {
                DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontLowerLegBoneName, ref _frontLowerLegTextureName);
            }
        }

    }

    /// <summary>
    /// Passes the same thigh and lower-leg textures for both legs, so the back and front legs look
    /// the same.
    /// </summary>
    class PantsDenim : PantsClothing
    {
        private static String _itemTextureName ="pants_denim";
        private static String _itemName = "Denim Pants";
        private static String _pelvisTextureName = "pants_denim_pelvis";
        private static String _thighTextureName = "pants_denim_upperleg";
        private static String _lowerLegTextureName = "pants_denim_lowerleg";
        private static InventoryItemType _itemType = InventoryItemType.PANTS_DENIM;

        public PantsDenim()
            : base(_itemTextureName, _itemName,  _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }

    class PantsCargo : PantsClothing
    {
        private static String _itemTextureName = "pants_cargo";
        private static String _itemName = "Cargo Pants";
        private static String _pelvisTextureName = "pants_cargo_pelvis";
        private static String _thighTextureName = "pants_cargo_upperleg";
        private static String _lowerLegTextureName = "pants_cargo_lowerleg";
        private static InventoryItemType _itemType = InventoryItemType.PANTS_CARGO;

        public PantsCargo()
            : base(_itemTextureName, _itemName, _pelvisTextureName, _thighTextureName, _lowerLegTextureName, _thighTextureName, _lowerLegTextureName)
        {
            NewInventoryItemType = _itemType;
            // Overrides the true set by PantsClothing, which is safe because the base constructor
            // has already finished.
            _drawSkinUnder = false;
        }
    }
}
