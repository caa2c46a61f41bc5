/*
 * Base for wearable pieces. Each instance carries a type string naming its equip slot, and its
 * defense, set name and description come from the armor config keyed by item name. Use reads the
 * matching slot of the HUD equip window, swaps this piece in through UseEquipArmor and writes the
 * piece back into that slot; UseEquipArmor returns any previous piece to the local player's
 * inventory, centres this item in the slot, equips it with a network send and takes it out of the
 * world or its container. Subclasses override equipPlayer and unEquipPlayer for slot and graphic
 * work, and call DrawBone to paint textures on animated bones.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.UI;
using SpaceGame.Utils;
using SpaceGame.XML;
using Demina;

namespace SpaceGame.Entities.Items.Armor
{
    class ArmorItem : global::SpaceGame.Items.InventoryItem
    {
        protected static string _animationDictionaryPath = "Animations/Man/_manDict";

        //The name of the combined image of the man
        private static string _texturePath = "Animations/Man/_manCompiled";

        /// <summary>
        /// Shared by all instances and loaded on the first construction of any piece; either
        /// constructor fills it.
        /// </summary>
        protected static Texture2D _manCompiledTexture = null;

        /// <summary>
        /// Slot key compared in Use; a value that matches none of the cases there makes Use equip
        /// nothing.
        /// </summary>
        private string _type = "DEFAULT";
        private string _setString;
        private float _defense;

        public bool _drawSkinUnder = false;
        public float _damageReduction = 0;

        private ArmorAttachmentSlot _armorAttachmentSlot;

        /// <summary>
        /// Passes the compiled body texture to InventoryItem, so the icon is cut from it by
        /// spriteBounds.
        /// </summary>
        public ArmorItem(Rectangle spriteBounds, string type, string name) :
            base(0, 0, ContentHandler.GetTexture(_texturePath), spriteBounds)
        {
            _type = type;
            // Name must be set before the config lookup below, which is keyed by it; if the lookup
            // returns null, the property reads that follow throw.
            Name = name;
            Category = "armor";
            var l_armor = Config.GetArmorPieceConfigData(Name);
            SetString = l_armor.SetString;
            Defense = l_armor.Defense;
            this.Description = l_armor.Description;

            

            if (_manCompiledTexture == null)
            {
                _manCompiledTexture = ContentHandler.GetTexture(_texturePath);
            }
        }


        /// <summary>
        /// Same as the other constructor, but no texture goes to the base; the bool only selects
        /// this overload and is never read.
        /// </summary>
        public ArmorItem(Rectangle spriteBounds, string type, string name, bool ignoreThis) :
            base(0, 0, spriteBounds)
        {
            _type = type;
            Name = name;
            Category = "armor";
            ArmorPieceData l_armor = Config.GetArmorPieceConfigData(Name);
            SetString = l_armor.SetString;
            Defense = l_armor.Defense;
            this.Description = l_armor.Description;

            if (_manCompiledTexture == null)
            {
                _manCompiledTexture = ContentHandler.GetTexture(_texturePath);
            }
        }

        public virtual void UpdateEquipped(GameTime gameTime, PlayerEntity playerEntity)
        {

        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

            // World draw: subtracting the screen's field position turns world coordinates into
            // screen coordinates.
            spriteBatch.Draw(ad, new Vector2(DisplayPos.X - screenGameFieldPosition.X, DisplayPos.Y - screenGameFieldPosition.Y),
                _spriteBounds, Color.White);
        }

        public override void Draw(SpriteBatch spriteBatch, Container container)
        {
            // Container draw: the item's local position is offset by the container's origin.
            spriteBatch.Draw(ad, new Vector2(_localPosX + container.X, _localPosY + container.Y),
                _spriteBounds, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
        }

        public void Use(PlayerEntity playerEntity, Hud hud, Map map)
        {
            // Each branch reads the slot's current occupant and bounds, then assigns back what
            // UseEquipArmor returns, which is always this item.
            EquipWindow l_equipWindow = hud.getEquipWindow();
            ArmorItem l_armor;
            Rectangle l_equipBounds;
            if (_type == "helmet")
            {
                l_armor = l_equipWindow.Helmet;
                l_equipBounds = l_equipWindow._equipHeadBounds;
                l_equipWindow.Helmet = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "torso")
            {
                l_armor = l_equipWindow.Torso;
                l_equipBounds = l_equipWindow._equipTorsoBounds;
                l_equipWindow.Torso = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "legs")
            {
                l_armor = l_equipWindow.Leg;
                l_equipBounds = l_equipWindow._equipLegsBounds;
                l_equipWindow.Leg = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "foot")
            {
                l_armor = l_equipWindow.Foot;
                l_equipBounds = l_equipWindow._equipFeetBounds;
                l_equipWindow.Foot = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "glove")
            {
                l_armor = l_equipWindow.Glove;
                l_equipBounds = l_equipWindow._equipHandsBounds;
                l_equipWindow.Glove = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "back")
            {
                l_armor = l_equipWindow.Back;
                l_equipBounds = l_equipWindow._equipBackBounds;
                l_equipWindow.Back = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "arms")
            {
                l_armor = l_equipWindow.Arms;
                l_equipBounds = l_equipWindow._equipArmBounds;
                l_equipWindow.Arms = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "hat")
            {
                l_armor = l_equipWindow.Hat;
                l_equipBounds = l_equipWindow._equipHatBounds;
                l_equipWindow.Hat = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "shirt")
            {
                l_armor = l_equipWindow.Shirt;
                l_equipBounds = l_equipWindow._equipShirtBounds;
                l_equipWindow.Shirt = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "pants")
            {
                l_armor = l_equipWindow.Pants;
                l_equipBounds = l_equipWindow._equipPantsBounds;
                l_equipWindow.Pants = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "shoes")
            {
                l_armor = l_equipWindow.Shoes;
                l_equipBounds = l_equipWindow._equipShoesBounds;
                l_equipWindow.Shoes = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }
            else if (_type == "belt")
            {
                l_armor = l_equipWindow.Belt;
                l_equipBounds = l_equipWindow._equipBeltBounds;
                l_equipWindow.Belt = UseEquipArmor(playerEntity, hud, map, ref l_armor, l_equipBounds);
            }

            //remove the hover display bounds
            hud.HoveringOverItem(null);
        }

        /// <summary>
        /// armor is passed by ref but only read here; the caller updates the slot from the return
        /// value.
        /// </summary>
        private ArmorItem UseEquipArmor(PlayerEntity playerEntity, Hud hud, Map map, ref ArmorItem armor, Rectangle bounds)
        {
            if (armor != null)
            {                
                // The old piece is unequipped without a network send because equipPlayer below
                // sends once for the whole swap.
                armor.unEquipPlayer(playerEntity, false);
                // Only the local player gets the old piece back into the inventory; for any other
                // player entity it is just unequipped.
                if (playerEntity == SpaceGame._playerEntity)
                {                    
                    playerEntity.GetInventory().AddItemRandom(armor);
                }
            }
            // Centres the item in the slot using integer division: a slot at X 100 with width 40
            // and an item of width 20 give LocalX 100 + 20 - 10 = 110.
            LocalX = bounds.X + bounds.Width / 2 - Width / 2;
            LocalY = bounds.Y + bounds.Height / 2 - Height / 2;
            equipPlayer(playerEntity, true);
            removeItem(hud, map);
            return this;
        }

        /// <summary>
        /// A world item is removed from the map first, when a map is given; otherwise the item
        /// leaves its container; with neither, nothing is removed.
        /// </summary>
        private void removeItem(Hud hud, Map map)
        {
            //if it is a part of the world, remove it from the world
            if (IsInWorld && map != null)
            {
                map.RemoveItemFromWorld(this);
            }
            //if it is a part of a container, remove it there
            else if (getContainer() != null)
            {
                getContainer().RemoveItem(this);
            }
        }

        /// <summary>
        /// Base behaviour is only the optional network send; subclasses do their slot and graphic
        /// work and then call this.
        /// </summary>
        public virtual void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            if (notifyNetwork)
            {
                SpaceGame._client.SendEquipment();
            }
        }

        public virtual void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            if (notifyNetwork)
            {
                SpaceGame._client.SendEquipment();
            }
        }


        public string GetArmorType()
        {
            return _type;
        }

        /// <summary>
        /// Draws a named texture over a named bone. Position, rotation and scale come from the
        /// animation player's current bone transform, and the flip flags come from the passed
        /// animation's current keyframe.
        /// </summary>
        public void DrawBone(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation, ref string boneName, ref string _textureName)
        {
            //determine which kind of effect to apply to the bone
            int l_boneIndex = animationPlayer.GetBoneTransformIndex(boneName);
            Bone l_bone = animation.Keyframes[animationPlayer.currentKeyframeIndex].Bones[l_boneIndex];
            SpriteEffects l_spriteEffect = SpriteEffects.None;
            // Mirroring is done by negating scale axes, so the sprite effect stays None; a
            // horizontally flipped bone with scale (1, 1) draws with (-1, 1).
            Vector2 l_scale = animationPlayer.BoneTransformations[l_boneIndex].Scale;
            if (l_bone.TextureFlipHorizontal)
            {
                l_scale.X = l_scale.X * -1;
            }
            if (l_bone.TextureFlipVertical)
            {
                l_scale.Y = l_scale.Y * -1;
            }
            // Texture names resolve through the default player animation's id table, not through
            // the animation passed in, so the name must be present there.
            int l_textureHandle = PlayerEntity._defaultAnimation.TextureIdDict[_textureName];
            spriteBatch.Draw(PlayerEntity._defaultAnimation.Textures[l_textureHandle].Texture, animationPlayer.BoneTransformations[l_boneIndex].Position,
                                 PlayerEntity._defaultAnimation.Textures[l_textureHandle].TextureBounds.Location,
                                 Color.White, animationPlayer.BoneTransformations[l_boneIndex].Rotation,
                                 PlayerEntity._defaultAnimation.Textures[l_textureHandle].TextureBounds.Origin, l_scale,
                                 l_spriteEffect,
                                 0);
        }

        public string SetString { get { return _setString; } set { _setString = value; } }
        public float Defense { get { return _defense; } set { _defense = value; } }
        public bool IsInSet()
        {

            // Any non-null set name counts, including an empty string.
            if (SetString != null) return true;


            return false;
        }

        public ArmorAttachmentSlot ArmorAttachmentSlot { get { return this._armorAttachmentSlot; } set { this._armorAttachmentSlot = value; } }

    }
}
