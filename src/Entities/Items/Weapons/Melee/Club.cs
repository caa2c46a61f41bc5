/*
 * Melee club that loads its four animations, compiled texture and held-sprite bounds, and turns
 * configured collision points into offsets from the collision bone. A click or held swing sets the
 * player's WarTime to 5000, runs the chosen attack locally and then sends the same action through
 * the game client. While not attacking, a positive WarTime keeps the hold animation, otherwise it
 * blends back to idle. Drawing takes the collision bone's transform from the hold animation
 * player.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Entities.HeldItems;
using SpaceGame.XML;

namespace SpaceGame.Entities.Items.Weapons.Melee
{
    /// <summary>
    /// Blunt melee weapon: swings and thrusts like the axe, but only hits creatures and blocks.
    /// </summary>
    class Club : MeleeWeapon
    {
        /// <summary>
        /// Dictionary of sprite regions in the compiled club texture; the held sprite's bounds are
        /// looked up in it by heldTextureName.
        /// </summary>
        private static String _clubDictPath = "Animations/Weapons/Melee/Club/clubDict";

        protected Texture2D _clubCompiledTexture;
        protected TextureDictionary _clubDict;

        /// <summary>
        /// itemName also keys the melee config data, and heldTextureName must name a region in the
        /// club dictionary.
        /// </summary>
        public Club(String itemName, String itemTextureName, String heldTextureName, String collisionBoneName)
            : base(itemName, itemTextureName, collisionBoneName)
        {
            // "hold" and "idle" are the names PlayHoldAnimation and HandleAnimations switch
            // between.
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Weapons/Melee/Club/club_hold"));
            AddAnimation("idle", ContentHandler.GetAnimation("Animations/Weapons/Melee/Club/club_idle"));
            AddAnimation("primaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Club/club_swing"));
            AddAnimation("secondaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Club/club_alt_click"));
            _clubCompiledTexture = ContentHandler.GetTexture("Animations/Weapons/Melee/Club/clubCompiled");
            _clubDict = ContentHandler.getTextureDictionary(_clubDictPath);
            // Must be set before the collision points are built, since their origin comes from
            // these bounds.
            _collisionBoneTextureBounds = ContentHandler.getTextureBounds(heldTextureName, _clubDictPath);

            // Config points are in texture space; subtracting the held texture origin makes them
            // offsets from the collision bone.
            MeleeWeaponData meleeConfigData = Config.GetMeleeWeaponConfigData(itemName);
            Vector2 origin = _collisionBoneTextureBounds.Origin;
            List<Vector2> collisionPoints = new List<Vector2>();
            foreach (Vector2 point in meleeConfigData.CollisionPoints)
            {
                // For example, a config point (30, 12) with origin (8, 40) becomes (22, -28).
                collisionPoints.Add(new Vector2(point.X - origin.X, point.Y - origin.Y));
            }
            // A new list is assigned, and the loop above leaves the config data's own list
            // unchanged.
            CollisionPoints = collisionPoints;

            HasWarTime = true;
            _hidesBackArm = true;
        }

        public override void PlayHoldAnimation()
        {
            // With no current player there is no WarTime to read, so the animation is left as it
            // is.
            if (_curPlayerEntity == null)
            {
                return;
            }
            // WarTime above zero shows the combat stance; zero or less shows the idle pose.
            if (_curPlayerEntity.WarTime > 0)
            {
                _holdAnimationPlayer.StartAnimation("hold");
            }
            else
            {
                _holdAnimationPlayer.StartAnimation("idle");
            }
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            // During an attack the stance is not touched; it only changes between attacks.
            if (!_attacking)
            {
                if (playerEntity.WarTime > 0)
                {
                    // The Transitioning check keeps a blend already under way from being restarted
                    // every frame.
                    if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                    {
                        // Entering the stance blends over 0.1, much shorter than the 0.6 used to
                        // ease back to idle.
                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                        // Play speed is scaled by AttackSpeed on each switch, for idle as well as
                        // hold.
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    }
                }
                else
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "idle" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("idle", 0.6f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    }
                }
            }
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // Position and rotation come straight from the bone, drawn at scale 1 with no
            // flipping.
            int index = _holdAnimationPlayer.GetBoneTransformIndex(_collisionBoneName);
            BoneTransformation bt = _holdAnimationPlayer.BoneTransformations[index];
            spriteBatch.Draw(_clubCompiledTexture, new Vector2(bt.Position.X, bt.Position.Y), _collisionBoneTextureBounds.Location,
                Color.White, bt.Rotation, _collisionBoneTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0);
        }

        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {
            // Any swing attempt keeps the combat stance for 5 seconds.
            playerEntity.WarTime = 5000;
            // Identifier 0 is the primary attack and 1 the secondary; any other value does
            // nothing, and neither starts during an attack or while the glance animation plays.
            if (identifier == 0 && !_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                // The action runs locally first, then the same action is sent through
                // SpaceGame._client.
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
            }
        }

        protected override void Swing(PlayerEntity playerEntity, int identifier)
        {
            // Reset on each call even when no attack follows, so holding the button during an
            // attack keeps WarTime at 5000.
            playerEntity.WarTime = 5000;
            // A held swing also waits for any transition to finish.
            if (identifier == 0 && !_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                // Same order as ClickedSwing: run the attack locally, then send it through the
                // client.
                PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
            }
        }
    }
}
