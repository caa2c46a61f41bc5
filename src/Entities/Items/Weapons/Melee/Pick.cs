/*
 * Implements a pickaxe held item whose hold, idle and two attack animations are driven by the
 * owner's WarTime. Clicking or swinging sets WarTime and starts an attack, both locally and
 * through the network client. HandleAnimations then keeps the pose at "hold" while WarTime is
 * positive and at "idle" once it reaches zero. The blade is drawn as one region of a compiled
 * texture, following the "pick" bone. Block hits are sent to the client rather than applied here,
 * and GetPower maps each pick material to a doubling power tier.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.HeldItems;
using Demina;

using SpaceGame.Utils;

using SpaceGame.XML;

namespace SpaceGame.Entities.Items.Weapons.Melee
{
    class Pick : MeleeWeapon
    {
        /// <summary>
        /// DrawHeldItem looks this bone up in the hold animation player to place and rotate the
        /// pick texture.
        /// </summary>
        protected static string _pickBoneName = "pick";

        protected Texture2D _pickCompiledTexture;
        protected TextureDictionary _pickDict;

        protected int _comboState;

        public Pick(string itemName, string itemTextureName, string heldTextureName, string collisionBoneName)
            : base(itemName, itemTextureName, collisionBoneName)
        {
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Weapons/Melee/Pick/pick_hold"));
            AddAnimation("idle", ContentHandler.GetAnimation("Animations/Weapons/Melee/Pick/pick_idle"));
            AddAnimation("primaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Pick/pick_swing"));
            AddAnimation("secondaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Pick/pick_alt_click"));

            _pickCompiledTexture = ContentHandler.GetTexture("Animations/Weapons/Melee/Pick/pickCompiled");
            _pickDict = ContentHandler.getTextureDictionary("Animations/Weapons/Melee/Pick/pickDict");

            // The bounds of the held texture inside the pick dictionary give both the draw
            // rectangle and the origin that the collision points are shifted by.
            _collisionBoneTextureBounds = ContentHandler.getTextureBounds(heldTextureName, "Animations/Weapons/Melee/Pick/pickDict");

            MeleeWeaponData d = Config.GetMeleeWeaponConfigData(itemName);

            Vector2 origin = _collisionBoneTextureBounds.Origin;

            // Collision points from the config are moved so they are relative to the texture
            // origin, e.g. a point (30, 10) with origin (12, 4) becomes (18, 6).
            List<Vector2> points = d.CollisionPoints;
            List<Vector2> collisionPoints = new List<Vector2>();
            foreach (Vector2 point in points)
            {
                collisionPoints.Add(new Vector2(point.X - origin.X, point.Y - origin.Y));
            }

            CollisionPoints = collisionPoints;

            HasWarTime = true;

            _hidesBackArm = true;
        }

        /// <summary>
        /// Does nothing until a player holds the item; afterwards it picks "hold" in war time and
        /// "idle" otherwise, with no transition.
        /// </summary>
        public override void PlayHoldAnimation()
        {
            if (_curPlayerEntity == null)
                return;

            if (_curPlayerEntity.WarTime > 0)
            {
                _holdAnimationPlayer.StartAnimation("hold");
            }
            else
            {
                _holdAnimationPlayer.StartAnimation("idle");
            }
        }

        /// <summary>
        /// Action performed when the player clicks on this item.
        /// </summary>
        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {
            // Setting WarTime before the identifier check means even an unknown identifier puts
            // the player into the hold pose.
            playerEntity.WarTime = 5000;

            //Primary attack anim
            if (identifier == 0)
            {
                // An attack starts only when none is running and the "glance" animation is not
                // playing; the local action and the network message are sent together so other
                // clients see the same attack.
                if (!_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
                {
                    PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                }
            }
            //Secondary attack anim
            else if (identifier == 1)
            {
                if (!_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
                {
                    PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                }
            }
        }

        /// <summary>
        /// Action performed when the player swings with this item.
        /// </summary>
        protected override void Swing(PlayerEntity playerEntity, int identifier)
        {
            // Unlike ClickedSwing, Swing also waits for any animation transition to finish before
            // it starts an attack.
            playerEntity.WarTime = 5000;

            //Primary attack anim
            if (identifier == 0)
            {
                if (!_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
                {
                    PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                }
            }
            //Secondary attack anim
            else if (identifier == 1)
            {
                if (!_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
                {
                    PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                }
            }
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            // Poses change only between attacks, so an attack animation is never cut short here.
            if (!_attacking)
            {
                if (playerEntity.WarTime > 0)
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                    {
                        // Turning collisions off in the hold and idle poses keeps a resting pick
                        // from hitting anything; the attack speed also scales the play speed of
                        // these poses.
                        _collisionsEnabled = false;
                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    }
                }
                else
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "idle" && !_holdAnimationPlayer.Transitioning)
                    {
                        _collisionsEnabled = false;
                        _holdAnimationPlayer.TransitionToAnimation("idle", 0.6f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    }
                }
            }
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // The bone's transform gives the draw position and rotation; the origin from the
            // texture bounds makes the sprite turn about its own pivot.
            int boneId = _holdAnimationPlayer.GetBoneTransformIndex(_pickBoneName);
            BoneTransformation boneTransform = _holdAnimationPlayer.BoneTransformations[boneId];

            spriteBatch.Draw(_pickCompiledTexture, new Vector2(boneTransform.Position.X, boneTransform.Position.Y), _collisionBoneTextureBounds.Location, Color.White, boneTransform.Rotation, _collisionBoneTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0f);
        }

        public override void HitBlock(PlayerEntity playerEntity, Map map, int tileX, int tileY)
        {
            // For a player with PooBrain set, block hits are dropped; otherwise the hit is only
            // reported to the client, and nothing on the map changes here.
            if (playerEntity.PooBrain)
                return;

            SpaceGame._client.SendMeleeHitBlock(playerEntity, this, tileX, tileY);
        }

        /// <summary>
        /// Each tier doubles the power, from 1 for copper to 64 for steel; any other item type
        /// gives 0.
        /// </summary>
        public float GetPower()
        {
            switch (NewInventoryItemType)
            {
                case global::SpaceGame.Items.InventoryItemType.COPPER_PICK:
                    return 1;
                case global::SpaceGame.Items.InventoryItemType.IRON_PICK:
                    return 2;
                case global::SpaceGame.Items.InventoryItemType.BRONZE_PICK:
                    return 4;
                case global::SpaceGame.Items.InventoryItemType.SILVER_PICK:
                    return 8;
                case global::SpaceGame.Items.InventoryItemType.GOLD_PICK:
                    return 16;
                case global::SpaceGame.Items.InventoryItemType.GEM_PICK:
                    return 32;
                case global::SpaceGame.Items.InventoryItemType.STEEL_PICK:
                    return 64;
            }

            return 0;
        }
    }
}
