/*
 * A held gadget that spends the user's energy to cast a directional dynamic light from the hand.
 * Each quick-slot update runs PrimaryAttackUpdate. While energy covers the frame's cost, that
 * method moves the hold animation to "shine", deducts the energy, places the light from the
 * player's arm bone and the held item's hand bone, and emits the light on the map.
 * HandleAnimations reads and then clears the _shining flag, so it returns to "hold" whenever no
 * shine was set since its previous call. CalculateHeldItemPositions caches the bone transforms
 * that DrawHeldItem draws with.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using Demina;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.HeldItems.SweetItems {
    class Flashlight : HeldItem {

        static private string _compiledInventoryTexturePath = "SpriteSheets/InventorySpriteSheet";
        static private string _heldItemTexturePath = "HeldItems/Flashlight/flashlightCompiled";
        static private string _heldItemDictPath = "HeldItems/Flashlight/flashlightDict";
        static private string _flashlightBoneName = "flashlight";
        static private string _flashlightGlowBoneName = "flashlight_glow";

        protected float _rotationSpeedDeg = 2000f;

        protected Texture2D _animationTexture;
        protected TextureDictionary _animationDictionary;
        protected BoneTransformation _flashlightTransformation;
        protected TextureBounds _flashlightTextureBounds;
        protected BoneTransformation _glowTransformation;
        protected TextureBounds _glowTextureBounds;

        private bool _shining = false;

        private static float ENERGY_DRAIN_RATE_PER_SECOND = 4f;

        public Flashlight()
            : base(0, 0, ContentHandler.GetTexture(_compiledInventoryTexturePath), ContentHandler.GetItemTextureBounds("flashlight")) {
                Name = "Flashlight";
                Description = "A small portable device used to illuminate an area near the user.";
                Category = "Gadget";
                NewInventoryItemType = InventoryItemType.FLASHLIGHT;
                _animationTexture = ContentHandler.GetTexture(_heldItemTexturePath);
                _animationDictionary = ContentHandler.getTextureDictionary(_heldItemDictPath);
                _flashlightTextureBounds = _animationDictionary.TextureCollection["flashlight"];

                _glowTextureBounds = _animationDictionary.TextureCollection["flashlight_glow"];

                CanGoInQuickSlot = true;
                QuickSlotToggles = true;
                QuickSlotOverrides = false;
        }

        /// <summary>
        /// While equipped, the back upper arm, forearm and hand are hidden.
        /// </summary>
        public override void Equipped(Entities.PlayerEntity playerEntity) {
            hide("backUpperarm");
            hide("backForearm");
            hide("backHand");
        }

        /// <summary>
        /// After the base quick-slot update, the shine logic runs on every call, so the light also
        /// works from the quick slot.
        /// </summary>
        public override void UpdateQuickSlot(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            base.UpdateQuickSlot(gameTime, map, playerEntity);
            PrimaryAttackUpdate(gameTime, _curPlayerEntity);
        }
        #region Animations

        protected override void LoadAnimations() {
            AddAnimation("hold", ContentHandler.GetAnimation("HeldItems/Flashlight/_flashlightHold"));
            AddAnimation("shine", ContentHandler.GetAnimation("HeldItems/Flashlight/_flashlightShine"));
        }

        /// <summary>
        /// Bone indexes are looked up by name on each call. DrawHeldItem uses whatever transform
        /// was stored here last, so this must run before drawing to show the current frame.
        /// </summary>
        protected override void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer) {
            int boneIndex = holdAnimationPlayer.GetBoneTransformIndex(_flashlightBoneName);
            _flashlightTransformation = holdAnimationPlayer.BoneTransformations[boneIndex];
            boneIndex = holdAnimationPlayer.GetBoneTransformIndex(_flashlightGlowBoneName);
            _glowTransformation = holdAnimationPlayer.BoneTransformations[boneIndex];
        }

        /// <summary>
        /// Only the flashlight body sprite is drawn, at the cached bone position and rotation with
        /// scale 1.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch) {
            spriteBatch.Draw(_animationTexture,
                            new Vector2(_flashlightTransformation.Position.X,
                                        _flashlightTransformation.Position.Y),
                                        _flashlightTextureBounds.Location,
                                        Color.White,
                                        _flashlightTransformation.Rotation,
                                        _flashlightTextureBounds.Origin,
                                        new Vector2(1, 1),
                                        SpriteEffects.None,
                                        0);
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {
            base.PrimaryAttackUpdate(gameTime, playerEntity);

            float energyLossPerSecond = ENERGY_DRAIN_RATE_PER_SECOND;
            // Elapsed milliseconds are turned into seconds and multiplied by the drain rate. For
            // example, a 16.7 ms frame costs 0.0167 × 4 ≈ 0.067 energy.
            float energyLoss = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000f) * energyLossPerSecond;
            // If energy cannot cover this frame's cost, nothing below runs. _shining then stays
            // false and HandleAnimations falls back to "hold".
            if (_curPlayerEntity.Energy >= energyLoss) {

                // A transition is started only when none is running and "shine" is not already
                // current, so the 0.25 blend is not restarted every frame.
                if (!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "shine") {
                    _holdAnimationPlayer.TransitionToAnimation("shine", .25f);
                }

                _shining = true;
                _curPlayerEntity.Energy -= energyLoss;
                if (_curPlayerEntity.Energy < 0) {
                    _curPlayerEntity.Energy = 0;
                }
                // Calculate light position
                Map map = playerEntity._map;
                int boneIndex = playerEntity._animationPlayer.GetBoneTransformIndex("frontUpperarm");
                BoneTransformation armTransformation = playerEntity._animationPlayer.BoneTransformations[boneIndex];
                Vector2 armOrigin = armTransformation.Position;
                // The light's vertical base is the player's Y plus the animation offset plus the
                // arm bone's Y.
                float bottomY = playerEntity.Y + playerEntity._animationOffsetY + armOrigin.Y;
                float angle = playerEntity.HoldRotation;

                // While the item is quick-used but not displayed, the beam follows the pointing
                // rotation instead of the hold rotation.
                if (this.QuickUsing && !this.QuickDisplaying) {
                    angle = playerEntity.PointRotation;
                }

                float x;
                // The arm's X offset is mirrored by facing: it is subtracted when not flipped and
                // added when flipped.
                if (!playerEntity.isFlipped) {
                    x = playerEntity.X + playerEntity._animationOffsetX - armOrigin.X;
                } else {
                    x = playerEntity.X + playerEntity._animationOffsetX + armOrigin.X;
                }

                // This mirrors X when flipped, always negates Y, and then rotates by the angle.
                // XNA transforms row vectors, so the scale applies before the rotation.
                Matrix matrix1 = Matrix.CreateScale(1 * (playerEntity.isFlipped ? -1 : 1), -1, 1f);
                matrix1*= Matrix.CreateRotationZ(angle);
                Matrix translation = Matrix.CreateTranslation(x, bottomY, 0);

                boneIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
                BoneTransformation handBone = _holdAnimationPlayer.BoneTransformations[boneIndex];

                // The negated hand bone position, nudged by (-5, -1), is a local offset turned by
                // the matrix. For example, a hand at (10, 4) becomes (-15, -5) before the
                // transform.
                Vector2 glowPoint = Vector2.Transform(new Vector2(-handBone.Position.X - 5, -handBone.Position.Y - 1), matrix1);

                // Normalize angle for light emission, otherwise the flashlight sweeps unless flipped.
                if (!playerEntity.isFlipped) {
                    angle -= (float)Math.PI;
                }
                // Adding x and bottomY moves the rotated offset into world space next to the arm.
                glowPoint.X = glowPoint.X + x;
                glowPoint.Y = glowPoint.Y + bottomY;

                float multiplier = 1f;

                // Below 5 energy the light shrinks in proportion. At 2.5 energy the multiplier is
                // 0.5, so the last two arguments become 20 and 10.
                if (playerEntity.Energy < 5) {
                    multiplier = (float)playerEntity.Energy / 5f;
                }

                // No light is emitted during the 0.25 blend into "shine", only once that animation
                // is fully current. The angle is handed over in degrees.
                if (!_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation == "shine") {   
                    map.pointLightDynamic((int)glowPoint.X, (int)glowPoint.Y, (float)GeomUtils.RadianToDegree(angle), 40f * multiplier, 20f * multiplier);
                }
            }

        }

        public override void HandleAnimations(GameTime gameTime, Entities.PlayerEntity playerEntity) {

            // Because the flag is reset right after this check, each call sees only what
            // PrimaryAttackUpdate set since the previous call.
            if (!_shining && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "hold") {
                _holdAnimationPlayer.TransitionToAnimation("hold", .25f);
            }
            _shining = false;

        }

        #endregion

        /// <summary>
        /// Turning on sets QuickUsing and starts the hold animation; turning off only clears
        /// QuickUsing.
        /// </summary>
        public override void QuickToggle() {
            if (!QuickUsing) {
                QuickUsing = true;
                PlayHoldAnimation();
            }
            else {
                QuickUsing = false;
            }
        }
        
    }
}
