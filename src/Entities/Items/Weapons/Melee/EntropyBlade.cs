/*
 * A melee weapon drawn from one compiled texture atlas as a rigged set of handle, wing and blade
 * pieces. Keyframe triggers in its animations toggle _extendBlade. Update moves
 * _bladeLengthPercent toward 1 or 0 and, while it is above zero, lights the hand with a radius
 * scaled by that length. DrawHeldItem places each piece from the hold animation's bone transforms
 * and stretches the glowing blades by the length. Both attack entry points charge energy and start
 * the matching animation only when no attack is playing, then notify the client.
 */
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Items;
using SpaceGame.Utils;
using System.Collections.Generic;

namespace SpaceGame.Entities.Items.Weapons.Melee {
    class EntropyBlade : MeleeWeapon {
        /// <summary>
        /// Set and cleared only by the "bladeExtend" and "bladeRetract" keyframe triggers.
        /// </summary>
        bool _extendBlade = false;
        /// <summary>
        /// Blade extension from 0 (hidden) to 1 (full length), clamped to that range in Update.
        /// </summary>
        float _bladeLengthPercent = 0.0f;
        /// <summary>
        /// At 16 per second, a full extension takes 1/16 s, which is 62.5 ms, or about 4 frames at
        /// 60 fps.
        /// </summary>
        float _bladeLengthExtendPerSecond = 16.0f;

        /// <summary>
        /// Screen-space position of the handle bone, recomputed each Update while the blade is out.
        /// </summary>
        Vector2 _handPosition = Vector2.Zero;

        /// <summary>
        /// Maximum light radius. At half extension, the radius is 2.
        /// </summary>
        float _lightRange = 4.0f;

        /// <summary>
        /// Energy taken from the player for each started attack.
        /// </summary>
        float _energyRequired = 5;

        static string _compiledTexturePath = "SweetItems/EntropyBlade/entropyBladeCompiled";
        static string _compiledTextureDictPath = "SweetItems/EntropyBlade/entropyBladeDict";

        static string _itemName = "Entropy Blade";
        static string _itemTextureName = "entropy_blade";
        static string _collisionBoneName = "entblade_centerblade";

        /// <summary>
        /// Each bone name equals the texture name of the piece drawn on it, so a piece's atlas
        /// bounds and transform share one string.
        /// </summary>
        static string _handleBoneName = "entblade_handle";
        static string _leftWingBoneName = "entblade_leftwing";
        static string _rightWingBonename = "entblade_rightwing";
        static string _centerWingBoneName = "entblade_center";

        static string _leftBladeBoneName = "entblade_leftblade";
        static string _rightBladeBoneName = "entblade_rightblade";
        static string _centerBladeBoneName = "entblade_centerblade";

        static string _handleTextureName = "entblade_handle";
        static string _leftWingTextureName = "entblade_leftwing";
        static string _rightWingTextureName = "entblade_rightwing";
        static string _centerWingTextureName = "entblade_center";

        static string _leftBladeTextureName = "entblade_leftblade";
        static string _rightBladeTextureName = "entblade_rightblade";
        static string _centerBladeTextureName = "entblade_centerblade";

        TextureBounds _handleTextureBounds;
        TextureBounds _leftWingTextureBounds;
        TextureBounds _rightWingTextureBounds;
        TextureBounds _centerWingTextureBounds;

        TextureBounds _leftBladeTextureBounds;
        TextureBounds _rightBladeTextureBounds;
        TextureBounds _centerBladeTextureBounds;

        /// <summary>
        /// Atlas texture that every piece in DrawHeldItem is drawn from, using per-piece source
        /// rectangles.
        /// </summary>
        protected Texture2D _compiledTexture;
        protected TextureDictionary _animationDict;

        public EntropyBlade() : base(_itemName, _itemTextureName, _collisionBoneName) {
            Category = "Melee";

            AddAnimation("hold", ContentHandler.GetAnimation("SweetItems/EntropyBlade/entblade_hold"));
            AddAnimation("primaryAttack", ContentHandler.GetAnimation("SweetItems/EntropyBlade/entblade_swing"));
            AddAnimation("secondaryAttack", ContentHandler.GetAnimation("SweetItems/EntropyBlade/entblade_thrust"));

            _compiledTexture = ContentHandler.GetTexture(_compiledTexturePath);
            _animationDict = ContentHandler.getTextureDictionary(_compiledTextureDictPath);

            _handleTextureBounds = ContentHandler.getTextureBounds(_handleTextureName, _compiledTextureDictPath);
            _leftWingTextureBounds = ContentHandler.getTextureBounds(_leftWingTextureName, _compiledTextureDictPath);
            _rightWingTextureBounds = ContentHandler.getTextureBounds(_rightWingTextureName, _compiledTextureDictPath);
            _centerWingTextureBounds = ContentHandler.getTextureBounds(_centerWingTextureName, _compiledTextureDictPath);

            _leftBladeTextureBounds = ContentHandler.getTextureBounds(_leftBladeTextureName, _compiledTextureDictPath);
            _rightBladeTextureBounds = ContentHandler.getTextureBounds(_rightBladeTextureName, _compiledTextureDictPath);
            _centerBladeTextureBounds = ContentHandler.getTextureBounds(_centerBladeTextureName, _compiledTextureDictPath);

            //Extract stats from xml config
            var cfgData = Config.GetMeleeWeaponConfigData(_itemName);

            //Order the collision points so that the origin is 0, 0
            Vector2 centerBladeBounds = _centerBladeTextureBounds.Origin;

            List<Vector2> collisionPoints = cfgData.CollisionPoints;
            List<Vector2> orderedCollisionPoints = new List<Vector2>();

            foreach (Vector2 curPoint in collisionPoints) {
                orderedCollisionPoints.Add(new Vector2(curPoint.X-centerBladeBounds.X, curPoint.Y-centerBladeBounds.Y));
            }

            // The shifted points replace the weapon's collision points. This runs once per
            // instance, at construction.
            CollisionPoints = orderedCollisionPoints;

            NewInventoryItemType = InventoryItemType.ENTROPY_BLADE;
        }

        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e) {
            // The base handler runs first. Trigger strings other than these two leave _extendBlade
            // unchanged.
            base.KeyframeTriggerEvent(sender, e);
            if(e.TriggerString == "bladeExtend") {
                _extendBlade = true;
            } else if(e.TriggerString == "bladeRetract") {
                _extendBlade = false;
            }
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity) {
            
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            base.Update(gameTime, map, playerEntity);

            if(_extendBlade) {
                // Scales by frame time. At 16.67 ms this adds about 0.267, so the blade reaches 1
                // on the fourth frame and is clamped there.
                _bladeLengthPercent += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _bladeLengthExtendPerSecond;
                if(_bladeLengthPercent > 1.0f) _bladeLengthPercent = 1.0f;
            } else {
                _bladeLengthPercent -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _bladeLengthExtendPerSecond;
                if(_bladeLengthPercent < 0.0f) _bladeLengthPercent = 0.0f;
            }

            // No light is added once the blade is fully retracted.
            if(_bladeLengthPercent > 0.0f) {
                // The hand holds the handle bone, placed on the screen as DrawHolding places it:
                // mirrored by the facing, turned by the aim, from the shoulder.
                float facing = playerEntity.isFlipped ? 1 : -1;
                Vector2 shoulderOffset = playerEntity._animationPlayer.BoneTransformations[playerEntity._animationPlayer.GetBoneTransformIndex(PlayerEntity._frontUpperArmBoneName)].Position;
                Vector2 handleOffset = _holdAnimationPlayer.BoneTransformations[_holdAnimationPlayer.GetBoneTransformIndex(_handleBoneName)].Position;
                // The result is in screen space because the map's screen offset is subtracted.
                // Rotation applies only to the handle offset: with HoldRotation of pi/2, a handle
                // offset of (10, 0) becomes (0, 10).
                _handPosition = new Vector2(playerEntity.X + playerEntity._animationOffsetX + facing * shoulderOffset.X, playerEntity.Y + playerEntity._animationOffsetY + shoulderOffset.Y) - playerEntity._map._screenGameFieldPosition
                    + Vector2.Transform(new Vector2(facing * handleOffset.X, handleOffset.Y), Matrix.CreateRotationZ(playerEntity.HoldRotation));
                // Adding the screen offset back gives the world position for the light. Its radius
                // shrinks with the blade, down to 0 as it retracts.
                playerEntity._map.WuLightRadiusDynamic(_handPosition + playerEntity._map._screenGameFieldPosition, _lightRange * _bladeLengthPercent);
            }
        }


        protected override void HitEntity(LivingEntity livingEntity) {
            
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch) {
            // Each piece's bone transform index is looked up by name on every draw, and its
            // position and rotation are read from the hold animation player.
            int transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_handleBoneName);
            BoneTransformation handleTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];
            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_leftWingBoneName);
            BoneTransformation leftWingTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];
            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_rightWingBonename);
            BoneTransformation rightWingTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];
            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_centerWingBoneName);
            BoneTransformation centerWingTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];

            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_leftBladeBoneName);
            BoneTransformation leftBladeTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];
            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_rightBladeBoneName);
            BoneTransformation rightBladeTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];
            transIndex = _holdAnimationPlayer.GetBoneTransformIndex(_centerBladeBoneName);
            BoneTransformation centerBladeTransformation = _holdAnimationPlayer.BoneTransformations[transIndex];

            // All three glowing blades reuse the center blade's atlas region. Their origin is
            // moved down by half the region height, so the Y scale stretches them from that point.
            // Example: a region 40 px high gives a pivot 20 px below the texture origin.
            Rectangle combBladeLocation = _centerBladeTextureBounds.Location;
            spriteBatch.Draw(_compiledTexture, new Vector2(handleTransformation.Position.X, handleTransformation.Position.Y),
                new Rectangle?(_handleTextureBounds.Location), Color.White, handleTransformation.Rotation,
                _handleTextureBounds.Origin, new Vector2(1f, 1f),
                SpriteEffects.None, 0f);
            spriteBatch.Draw(_compiledTexture, new Vector2(handleTransformation.Position.X, handleTransformation.Position.Y),
                new Rectangle?(_handleTextureBounds.Location), Color.White, handleTransformation.Rotation,
                _handleTextureBounds.Origin, new Vector2(1f, 1f),
                SpriteEffects.None, 0f);
            // The side blades are tilted 0.8 rad outward from their wing bones and drawn at 0.9
            // alpha. They are scaled in Y by half the blade length, so at a length of 0 they have
            // zero height.
            spriteBatch.Draw(_compiledTexture, new Vector2(leftWingTransformation.Position.X, leftWingTransformation.Position.Y),
                new Rectangle?(combBladeLocation), Color.White * 0.9f, leftWingTransformation.Rotation+-0.8f,
                _centerBladeTextureBounds.Origin+new Vector2(0f, _centerBladeTextureBounds.Location.Height/2), new Vector2(1f, _bladeLengthPercent/2f),
                SpriteEffects.None, 0f);
            spriteBatch.Draw(_compiledTexture, new Vector2(rightWingTransformation.Position.X, rightWingTransformation.Position.Y),
                new Rectangle?(combBladeLocation), Color.White * 0.9f , rightWingTransformation.Rotation+0.8f,
                _centerBladeTextureBounds.Origin + new Vector2(0f, _centerBladeTextureBounds.Location.Height / 2), new Vector2(1f, _bladeLengthPercent / 2f),
                SpriteEffects.None, 0f);
            // The center blade uses the full length as its Y scale. At 1.0 it is twice as tall as
            // the side blades.
            spriteBatch.Draw(_compiledTexture, new Vector2(centerWingTransformation.Position.X, centerWingTransformation.Position.Y),
                new Rectangle?(combBladeLocation), Color.White*0.9f, centerWingTransformation.Rotation,
                _centerBladeTextureBounds.Origin + new Vector2(0f, _centerBladeTextureBounds.Location.Height / 2), new Vector2(1f, _bladeLengthPercent),
                SpriteEffects.None, 0f);
            // The wing pieces are drawn after the blades, at scale 1 with their own atlas origins.
            spriteBatch.Draw(_compiledTexture, new Vector2(leftWingTransformation.Position.X, leftWingTransformation.Position.Y),
                new Rectangle?(_leftWingTextureBounds.Location), Color.White, leftWingTransformation.Rotation,
                _leftWingTextureBounds.Origin, new Vector2(1f, 1f),
                SpriteEffects.None, 0f);
            spriteBatch.Draw(_compiledTexture, new Vector2(rightWingTransformation.Position.X, rightWingTransformation.Position.Y),
                new Rectangle?(_rightWingTextureBounds.Location), Color.White, rightWingTransformation.Rotation,
                _rightWingTextureBounds.Origin, new Vector2(1f, 1f),
                SpriteEffects.None, 0f);

            spriteBatch.Draw(_compiledTexture, new Vector2(centerWingTransformation.Position.X, centerWingTransformation.Position.Y),
                new Rectangle?(_centerWingTextureBounds.Location), Color.White, centerWingTransformation.Rotation,
                _centerWingTextureBounds.Origin, new Vector2(1f, 1f),
                SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Identifier 0 starts the primary swing and 1 the secondary thrust; any other value does
        /// nothing. No new attack starts during a transition or while either attack is playing.
        /// Energy is checked and taken before the animation starts; with too little, the method
        /// returns with nothing changed. Example: energy 7 drops to 2, and the next attempt is
        /// refused because 2 is less than 5.
        /// </summary>
        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier) {
            if(identifier == 0) { //Primary
                if(!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "primaryAttack" && _holdAnimationPlayer.CurrentAnimation != "secondaryAttack") {
                    if(playerEntity.Energy >= _energyRequired) {
                        playerEntity.Energy -= _energyRequired;
                    } else {
                        return;
                    }

                    _attacking = true;
                    // The attack starts with no previous global collision points, so none left
                    // over from an earlier attack carry into this one.
                    LastGlobalCollisionPoints.Clear();
                    // Blends into the attack over 15/60 s, which is 0.25 s. The play speed is then
                    // set from AttackSpeed.
                    _holdAnimationPlayer.TransitionToAnimation("primaryAttack", (1 / 60f) * 15);
                    _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;

                    // The action is sent only after the local attack has started and energy has
                    // been taken.
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                }
            } else if(identifier == 1) { //Secondary
                if(!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "primaryAttack" && _holdAnimationPlayer.CurrentAnimation != "secondaryAttack") {
                    if(playerEntity.Energy >= _energyRequired) {
                        playerEntity.Energy -= _energyRequired;
                    } else {
                        return;
                    }

                    _attacking = true;
                    LastGlobalCollisionPoints.Clear();
                    _holdAnimationPlayer.TransitionToAnimation("secondaryAttack", (1 / 60f) * 15);
                    _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;

                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                }
            }
        }


        /// <summary>
        /// Follows the same rules as ClickedSwing: the same animation guard, energy check and
        /// deduction, animation start and network message for each identifier.
        /// </summary>
        protected override void Swing(PlayerEntity playerEntity, int identifier) {
            if (identifier == 0)//Primary
            {
                if (!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "primaryAttack" && _holdAnimationPlayer.CurrentAnimation != "secondaryAttack") {
                    if (playerEntity.Energy >= _energyRequired) {
                        playerEntity.Energy -= _energyRequired;
                    } else {
                        return;
                    }

                    _attacking = true;
                    LastGlobalCollisionPoints.Clear();
                    _holdAnimationPlayer.TransitionToAnimation("primaryAttack", (1 / 60f) * 15);
                    _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;

                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                }
            }
            else if (identifier == 1)//Secondary
            {
                if (!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "primaryAttack" && _holdAnimationPlayer.CurrentAnimation != "secondaryAttack") {
                    if (playerEntity.Energy >= _energyRequired) {
                        playerEntity.Energy -= _energyRequired;
                    } else {
                        return;
                    }

                    _attacking = true;
                    LastGlobalCollisionPoints.Clear();
                    _holdAnimationPlayer.TransitionToAnimation("secondaryAttack", (1 / 60f) * 15);
                    _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;

                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                }
            }
        }

        /// <summary>
        /// The empty override replaces the base tile check, so the blade's collision points are
        /// never tested against tiles.
        /// </summary>
        protected override void checkTileCollisions(PlayerEntity playerEntity, Map map, List<Vector2> curGlobalCollisionPoints, List<Vector2> lastGlobalCollisonPoints) {
            //no checks
        }
    }
}
