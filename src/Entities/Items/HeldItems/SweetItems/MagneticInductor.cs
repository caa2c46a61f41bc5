/*
 * Implements a quick-slot gadget that refills the current player's energy at a fixed rate and
 * plays a shaking hold animation. Update and UpdateQuickSlot both route into PrimaryAttackUpdate,
 * where the refill happens. The held sprite is drawn at the induction_generator bone, which
 * CalculateHeldItemPositions caches from the hold animation, so that method must run before
 * DrawHeldItem.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Entities.HeldItems;
using Demina;
using SpaceGame.Items;
using SpaceGame.Utils;
using SpaceGame.Particles;

namespace SpaceGame.Entities.Items.HeldItems.SweetItems
{
    class MagneticInductor : HeldItem
    {
        protected Texture2D _animationTexture;
        protected TextureDictionary _animationDictionary;
        protected BoneTransformation _magneticInductorTransformation;
        protected TextureBounds _magneticInductorTextureBounds;
        protected float _rotationSpeedDeg = 2000;

        private static string _compiledInventoryTexturePath = "SpriteSheets/InventorySpriteSheet";
        /// <summary>
        /// Energy restored per second of game time; PrimaryAttackUpdate scales it by the frame
        /// length.
        /// </summary>
        private static float ENERGY_GAIN_PER_SECOND = 10.0f;

        /// <summary>
        /// The inventory icon comes from the shared inventory sprite sheet. The held sprite is cut
        /// from a separate compiled texture, using the induction_generator entry of its texture
        /// dictionary.
        /// </summary>
        public MagneticInductor()
            : base(0, 0, 
                ContentHandler.GetTexture (_compiledInventoryTexturePath)
                , ContentHandler.GetItemTextureBounds ("magnetic_inductor"))
        {
            Name = "Magnetic Inductor";
            Description = "Shake, shake, shake Senora, shake your body line.  Shake, shake shake Senora, shake it all the time.";
            Category = "Gadget";

            this.NewInventoryItemType = InventoryItemType.MAGNETIC_INDUCTOR;

            _animationTexture = ContentHandler.GetTexture("HeldItems/MagneticInductor/magneticInductorCompiled");
            _animationDictionary = ContentHandler.getTextureDictionary("HeldItems/MagneticInductor/magneticInductorDict");
            _magneticInductorTextureBounds = _animationDictionary.TextureCollection["induction_generator"];

            this.CanGoInQuickSlot = true;
            QuickSlotToggles = true;
            QuickSlotOverrides = true;

        }

        public override void Equipped(PlayerEntity playerEntity)
        {
        }


        public override void UpdateQuickSlot(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.UpdateQuickSlot(gameTime, map, playerEntity);

            // Refills energy on each quick-slot update as well as on regular updates.
            PrimaryAttackUpdate (gameTime, this._curPlayerEntity);
        }

        protected override void LoadAnimations()
        {
            AddAnimation("hold", ContentHandler.GetAnimation("HeldItems/MagneticInductor/_MIShake"));
        }

        /// <summary>
        /// Caches the bone transform so that DrawHeldItem can place and rotate the sprite.
        /// </summary>
        protected override void CalculateHeldItemPositions(Demina.AnimationPlayer holdAnimationPlayer)
        {
            int boneTransformationIndex = holdAnimationPlayer.GetBoneTransformIndex("induction_generator");
            this._magneticInductorTransformation = holdAnimationPlayer.BoneTransformations[boneTransformationIndex];
        }


        /// <summary>
        /// Draws at the cached bone position and rotation, pivoting on the texture bounds' origin,
        /// at scale 1 with no flipping.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw (this._animationTexture, new Vector2 (this._magneticInductorTransformation.Position.X, this._magneticInductorTransformation.Position.Y), _magneticInductorTextureBounds.Location, Color.White, this._magneticInductorTransformation.Rotation, this._magneticInductorTextureBounds.Origin, new Vector2(1.0f, 1.0f), SpriteEffects.None, 0.0f);
        }

        public override void Update (GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update (gameTime, map, playerEntity);

            PrimaryAttackUpdate (gameTime, this._curPlayerEntity);
        }

        /// <summary>
        /// Raises energy by elapsed seconds times ENERGY_GAIN_PER_SECOND and clamps it to
        /// MaxEnergy. Example: a 16.7 ms frame adds about 0.167; at 99.9 of 100, the sum of about
        /// 100.07 is clamped back to 100. It acts on _curPlayerEntity, not on the playerEntity
        /// argument.
        /// </summary>
        public override void PrimaryAttackUpdate (GameTime gameTime, PlayerEntity playerEntity)
        {
            base.PrimaryAttackUpdate (gameTime, playerEntity);

            // we need to restore energy consumed by the item
            if (_curPlayerEntity.Energy < _curPlayerEntity.MaxEnergy)
            {
                this._curPlayerEntity.Energy += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * ENERGY_GAIN_PER_SECOND ;
                if (_curPlayerEntity.Energy > _curPlayerEntity.MaxEnergy)
                {
                    _curPlayerEntity.Energy = _curPlayerEntity.MaxEnergy;
                }
            }


        }


        /// <summary>
        /// Turning on sets QuickUsing and starts the hold animation; turning off only clears the
        /// flag and leaves the animation as it is.
        /// </summary>
        public override void QuickToggle()
        {
            if (!this.QuickUsing)
            {
                this.QuickUsing = true;
                PlayHoldAnimation();

            }
            else
            {
                this.QuickUsing = false;

            }

        }



    }

}
