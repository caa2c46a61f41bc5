/*
 * Defines shoes drawn on the player's back and front foot bones through the inherited DrawBone
 * helper. Both feet share one foot texture, which the constructor copies into two fields. The
 * item's texture rectangle is looked up by animation texture name, as for hats. Equipping and
 * unequipping update the player's SHOES slot before the base call. Each of the three subclasses
 * passes the same string as its item texture and its foot texture.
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
    class ShoesClothing : ClothingItem
    {
        private static String _equipPosition = "shoes";

        /// <summary>
        /// Must match the foot bone names in the animation. They are non-readonly because DrawBone
        /// takes them by ref.
        /// </summary>
        private static String _backFootBoneName = "backFoot";
        private static String _frontFootBoneName = "frontFoot";

        /// <summary>
        /// There are two fields holding the same value because each foot passes its own variable by
        /// ref to DrawBone.
        /// </summary>
        private String _backFootTextureName;
        private String _frontFootTextureName;

        /// <summary>
        /// The base call can use only static members such as _equipPosition, since instance fields
        /// are not yet assigned.
        /// </summary>
        public ShoesClothing(String itemAnimationTextureName, String itemName, String footTextureName) : base (ContentHandler.getTextureRectangle(itemAnimationTextureName, _animationDictionaryPath), _equipPosition, itemName)
        {
            _backFootTextureName = footTextureName;
            _frontFootTextureName = footTextureName;
            ArmorAttachmentSlot = ArmorAttachmentSlot.SHOES;
        }

        /// <summary>
        /// The player's slot is set first, then the base runs with the same notifyNetwork flag.
        /// </summary>
        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this, EquipSlot.SHOES);
            base.equipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// The SHOES slot is cleared before the base is notified.
        /// </summary>
        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.SHOES);
            base.unEquipPlayer(playerEntity, notifyNetwork);
        }

        /// <summary>
        /// The caller sets the drawing order of this foot relative to the other body parts.
        /// </summary>
        public void DrawBackFoot(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _backFootBoneName, ref _backFootTextureName);
        }

        /// <summary>
        /// Same as DrawBackFoot, for the front foot bone.
        /// </summary>
        public void DrawFrontFoot(ref SpriteBatch spriteBatch, PlayerEntity playerEntity, ref Animation animation)
        {
            DrawBone(ref spriteBatch, ref playerEntity._animationPlayer, ref animation, ref _frontFootBoneName, ref _frontFootTextureName);
        }
    }

    /// <summary>
    /// Item texture and foot texture are the same string, so one texture supplies the item
    /// rectangle and both feet.
    /// </summary>
    class ShoesSuede : ShoesClothing
    {
        private static String _itemTextureName = "shoes_suede";
        private static String _itemName = "Suede Shoes";
        private static String _shoeTextureName = "shoes_suede";
        private static InventoryItemType _itemType = InventoryItemType.SHOES_SUEDE;

        public ShoesSuede()
            : base(_itemTextureName, _itemName, _shoeTextureName)
        {
            // Set after the base constructor, which does not assign the item type.
            NewInventoryItemType = _itemType;
        }
    }

    /// <summary>
    /// Follows ShoesSuede, with its own texture name, display name and item type.
    /// </summary>
    class ShoesSpaceflex : ShoesClothing
    {
        private static String _itemTextureName = "shoes_spaceflex_boots";
        private static String _itemName = "Spaceflex Boots";
        private static String _shoeTextureName = "shoes_spaceflex_boots";
        private static InventoryItemType _itemType = InventoryItemType.SHOES_SPACEFLEX;

        public ShoesSpaceflex()
            : base(_itemTextureName, _itemName, _shoeTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }

    /// <summary>
    /// Follows ShoesSuede, with its own texture name, display name and item type.
    /// </summary>
    class ShoesSneakers : ShoesClothing
    {
        private static String _itemTextureName = "shoes_sneakers_black";
        private static String _itemName = "Sneakers";
        private static String _shoeTextureName = "shoes_sneakers_black";
        private static InventoryItemType _itemType = InventoryItemType.SHOES_SNEAKERS;

        public ShoesSneakers()
            : base(_itemTextureName, _itemName, _shoeTextureName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
