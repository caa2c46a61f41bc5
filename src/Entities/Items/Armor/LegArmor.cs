/*
 * Base class for leg armor. It holds texture names for the pelvis, thighs and lower legs, equips
 * itself into the player's leg slot, and draws each texture on the matching bone of the player's
 * animation. Drawing is split into two passes that callers run separately: one for the back leg
 * and pelvis, and one for the front leg.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;

namespace SpaceGame.Entities.Items.Armor
{
    class LegArmor : ArmorItem
    {
        /// <summary>
        /// All leg armor shares this value, which is passed to ArmorItem as the equip position.
        /// </summary>
        static string _equipPosition = "legs";
        /// <summary>
        /// These bone names are looked up in the player's animation player. They are fields because
        /// DrawBone takes them by ref.
        /// </summary>
        static string _backThighBoneName = "backThigh";
        static string _backLowerLegBoneName = "backLowerleg";
        static string _pelvisBoneName = "pelvis";
        static string _frontThighBoneName = "frontThigh";
        static string _frontLowerLegBoneName = "frontLowerleg";

        string _pelvisTextureName;

        string _frontUpperlegTextureName;
        string _backUpperlegTextureName;

        string _frontLowerlegTextureName;
        string _backLowerlegTextureName;

        /// <summary>
        /// The bone names are fixed in this class, so subclasses only choose textures. The first
        /// argument names the inventory icon, which is resolved to texture bounds before the base
        /// constructor runs.
        /// </summary>
        public LegArmor(string _itemTextureName, string itemName, string pelvisTextureName, string frontUpperlegTextureName, string backUpperLegTextureName, string frontLowerLegTextureName, string backLowerLegTextureName)
            : base(ContentHandler.GetItemTextureBounds(_itemTextureName), _equipPosition, itemName, true)
        {
            this._pelvisTextureName = pelvisTextureName;
            this._frontUpperlegTextureName = frontUpperlegTextureName;
            this._backUpperlegTextureName = backUpperLegTextureName;
            this._frontLowerlegTextureName = frontLowerLegTextureName;
            this._backLowerlegTextureName = backLowerLegTextureName;
            this.ArmorAttachmentSlot = ArmorAttachmentSlot.LEGS;
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.LEG);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.LEG);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// The pelvis is drawn last in this pass, after the back thigh and back lower leg.
        /// </summary>
        public void DrawBackLegAndPelvis(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Demina.Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backThighBoneName, ref _backUpperlegTextureName);
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backLowerLegBoneName, ref _backLowerlegTextureName);
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _pelvisBoneName, ref _pelvisTextureName);
        }

        /// <summary>
        /// The thigh is drawn before the lower leg, matching the order used for the back leg.
        /// </summary>
        public void DrawFrontLeg(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Demina.Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontThighBoneName, ref _frontUpperlegTextureName);
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontLowerLegBoneName, ref _frontLowerlegTextureName);
        }
    }
}
