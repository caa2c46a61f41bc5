/*
 * Defines a base inventory item that the player holds and uses. It owns its own hold animation
 * player and turns mouse-button state into one-time Start/Stop calls for primary, secondary and
 * middle actions. It draws the player's arms and the item in layered, rotated sprite batches.
 * Subclasses fill in the empty virtual hooks (LoadAnimations, CalculateHeldItemPositions,
 * DrawHeldItem, the attack and quick-slot hooks). Each frame, HandleState updates the action
 * flags, HandleAttacks runs the Update hooks for the flags that are set, and Update advances the
 * hold animation and clears the effect flag.
 */
using System;
using System.Collections.Generic;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.HeldItems {
    /// <summary>
    /// Derives from InventoryItem, so the same object is both an inventory entry and the thing
    /// drawn in the player's hand; both constructors put it in the weapons category.
    /// </summary>
    class HeldItem : global::SpaceGame.Items.InventoryItem {
        #region Hold Item Fields
        private static String _compiledInventoryTexturePath =
            "SpriteSheets/InventorySpriteSheet";

        private static String _texturePath = "entitySpriteSheet";

        /// <summary>
        /// These bone names are looked up in the item's hold animation and in the player's own
        /// animation, so both rigs must use the same names.
        /// </summary>
        private static String _backUpperArmBoneName = "backUpperarm";
        private static String _backForearmBoneName = "backForearm";

        private static String _frontUpperArmBoneName = "frontUpperarm";
        private static String _frontForearmBoneName = "frontForearm";

        /// <summary>
        /// Holds every animation passed to AddAnimation so that hide and unHide can walk all
        /// keyframes; an animation added to _holdAnimationPlayer any other way is not in this list.
        /// </summary>
        protected List<Animation> _animations = new List<Animation>();
        #endregion

        #region Protected Draw Fields
        protected Texture2D _visibleCollisionThing;
        protected AnimationPlayer _holdAnimationPlayer;
        /// <summary>
        /// _curFireTime is reset to the full delay whenever FireDelay is assigned, and nothing else
        /// in this class changes it.
        /// </summary>
        protected float _curFireTime;
        protected float _fireDelay;
        protected global::SpaceGame.Items.InventoryItemType _curAmmoType;
        /// <summary>
        /// HandleState sets these flags when a button goes down and clears them on release, so each
        /// Start and Stop hook runs once per press; HandleAttacks reads them to run the Update
        /// hooks each frame.
        /// </summary>
        protected bool _primaryActive = false;
        protected bool _secondaryActive = false;
        protected bool _middleActive = false;
        private bool _drawEffectThisFrame;
        #endregion

        #region Public Draw Fields
        public float _holdRotation = 0;
        #endregion

        #region Weapon Fields
        private int _damage;
        private float _rateOfFire;
        private int _durability;
        private float _minDamage;
        private float _maxDamage;
        private Vector2 _projectileSpawnOffset;
        #endregion

        #region Player Fields
        protected PlayerEntity _curPlayerEntity;
        #endregion

        #region Quick Fields

        // Quick Slot Overrides
        private bool _quickSlotOverrides = false;

        // Quick Slot Shortcut
        private bool _canGoInQuickSlot = false;
        private bool _quickSlotToggles = false;
        private bool _quickSlotToggled = false;
        private bool _quickUsing = false;
        private bool _quickDisplaying = false;

        #endregion

        #region Draw Props

        /// <summary>
        /// When true, DrawHolding draws the back arm itself in the rotated batch before the body,
        /// and passes the negation of this flag to DrawPlayer.
        /// </summary>
        protected bool _hidesBackArm = false;
        protected float _holdReach = 2000f;

        /// <summary>
        /// Layering: _inFrontOfHand draws the item after the front arm. Otherwise _inFrontOfPlayer
        /// true draws it after the body, and false draws it with the back arm, behind the body.
        /// With both false and _hidesBackArm false, DrawHolding draws no item at all.
        /// </summary>
        protected bool _inFrontOfHand = false;
        protected bool _inFrontOfPlayer = true;

        private List<global::SpaceGame.Items.InventoryItemType> _possibleActualAmmoTypes = new List<global::SpaceGame.Items.InventoryItemType>();

        /// <summary>
        /// The ammo item for the current ammo type. Equipped and SetAmmo rebuild it only when
        /// _curPlayerEntity is the game's main player; otherwise it keeps its old value, null by
        /// default.
        /// </summary>
        private global::SpaceGame.Items.InventoryItem _curAmmoItem;

        #endregion

        #region Constructors

        /// <summary>
        /// Places the item at 0,0 using the shared inventory sprite sheet, with the source
        /// rectangle looked up by item name.
        /// </summary>
        public HeldItem(String itemName)
            : base(0, 0, ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet"),
                    ContentHandler.GetItemTextureBounds(itemName)) {
            Category = "weapons";

            _visibleCollisionThing = ContentHandler.GetTexture("Sprites/visibileCollisionThing");

            _holdAnimationPlayer = new AnimationPlayer();

            // Subscribes the virtual handler so that subclasses can react to keyframe triggers
            // raised by the hold animation player.
            _holdAnimationPlayer.KeyframeTriggerEvent +=
                new KeyframeTriggerEventHandler(KeyframeTriggerEvent);

            // LoadAnimations is virtual and runs inside the base constructor, so an override sees
            // the subclass's field initializers but not the assignments in its constructor body.
            LoadAnimations();

        }

        /// <summary>
        /// Does the same setup as the name-based constructor, but with a position, texture and
        /// source rectangle supplied by the caller.
        /// </summary>
        public HeldItem(float locX, float locY, Texture2D texture, Rectangle spriteBounds)
            : base(locX, locY, texture, spriteBounds) {
            Category = "weapons";

            _visibleCollisionThing = ContentHandler.GetTexture("Sprites/visibileCollisionThing");

            _holdAnimationPlayer = new AnimationPlayer();

            _holdAnimationPlayer.KeyframeTriggerEvent +=
                new KeyframeTriggerEventHandler(KeyframeTriggerEvent);

            LoadAnimations();

        }

        #endregion

        #region Virtual Protected Methods

        protected virtual void KeyframeTriggerEvent(object sender,
            KeyframeTriggerEventArgs e) {

        }

        protected virtual void LoadAnimations() {

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Draws the upper arm and then the forearm, so the forearm lands on top. The keyframe is
        /// sampled from _holdAnimationPlayer's current animation, while the transforms come from
        /// the animationPlayer argument.
        /// </summary>
        protected void DrawDefaultBackArm(ref SpriteBatch spriteBatch,
            ref AnimationPlayer animationPlayer, ref PlayerEntity playerEntity) {
            var curAnimation = _holdAnimationPlayer.animations[_holdAnimationPlayer.CurrentAnimation];

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref curAnimation, ref _backUpperArmBoneName, ref playerEntity);
            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref curAnimation, ref _backForearmBoneName, ref playerEntity);
        }

        /// <summary>
        /// Same as DrawDefaultBackArm but for the front arm, here with both the animation and the
        /// transforms taken from animationPlayer.
        /// </summary>
        protected void DrawDefaultFrontArm(ref SpriteBatch spriteBatch,
            ref AnimationPlayer animationPlayer, ref PlayerEntity playerEntity) {
            var curAnimation = animationPlayer.animations[animationPlayer.CurrentAnimation];

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref curAnimation, ref _frontUpperArmBoneName, ref playerEntity);
            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref curAnimation, ref _frontForearmBoneName, ref playerEntity);
        }

        /// <summary>
        /// Draws one player body-part texture at the pose of the same-named bone in
        /// animationPlayer. It returns early if the bone is hidden in the given animation's current
        /// keyframe or in the player's current keyframe. The texture index comes from the player's
        /// keyframe and is resolved in PlayerEntity._defaultAnimation.
        /// </summary>
        public void DrawDefaultBone(ref SpriteBatch spriteBatch,
            ref AnimationPlayer animationPlayer, ref Animation animation, ref String boneName, ref PlayerEntity playerEntity) {
            // The same index selects both the keyframe's Bones entry and the BoneTransformations
            // entry, so the two must share one bone order.
            var index = animationPlayer.GetBoneTransformIndex(boneName);
            var loc = animation.Keyframes[animationPlayer.currentKeyframeIndex].Bones[index];
            if (loc.Hidden) {
                return;
            }

            // Flips are done by negating the scale below, so the SpriteEffects argument stays
            // None; e.g. a bone flipped horizontally with scale (1,1) is drawn at (-1,1).
            SpriteEffects flip = SpriteEffects.None;

            var scale = animationPlayer.BoneTransformations[index].Scale;

            if (loc.TextureFlipHorizontal) {
                scale.X = scale.X * -1;
            }

            if (loc.TextureFlipVertical) {
                scale.Y = scale.Y * -1;
            }

            // Do this for player animation as well

            var curPlayerAnimation = playerEntity._animationPlayer.animations[playerEntity._animationPlayer.CurrentAnimation];

            var index2 = playerEntity._animationPlayer.GetBoneTransformIndex(boneName);
            var loc2 = curPlayerAnimation.Keyframes[playerEntity._animationPlayer.currentKeyframeIndex].Bones[index2];
            if (loc2.Hidden) {
                return;
            }

            var textureIndex = loc2.TextureIndex;

            // Position, rotation and scale come from the item's animation player; only the
            // texture, its source rectangle and its origin come from the player's default
            // animation.
            spriteBatch.Draw(PlayerEntity._defaultAnimation.Textures[textureIndex].Texture,
                animationPlayer.BoneTransformations[index].Position,
                PlayerEntity._defaultAnimation.Textures[textureIndex].TextureBounds.Location,
                Color.White,
                animationPlayer.BoneTransformations[index].Rotation,
                PlayerEntity._defaultAnimation.Textures[textureIndex].TextureBounds.Origin,
                scale,
                flip,
                0);
        }

        /// <summary>
        /// Chooses the front upper-arm texture by priority: equipped arms, then equipped shirt,
        /// then the skin texture for that bone.
        /// </summary>
        public Demina.TextureBounds GetUpperArmTextureBounds(PlayerEntity playerEntity) {
            if (playerEntity._equippedArms != null) {
                return playerEntity._playerTextureDictionary.TextureCollection[playerEntity._equippedArms._frontUpperArmTextureName];
            }
            else if (playerEntity._equippedShirt != null) {
                return playerEntity._playerTextureDictionary.TextureCollection[playerEntity._equippedShirt._frontUpperArmTextureName];
            }
            return playerEntity._playerTextureDictionary.TextureCollection[playerEntity.GetCurSkinTextureName(PlayerEntity._frontUpperArmBoneName)];
        }

        /// <summary>
        /// Uses the same priority as the upper arm, except that a shirt only counts if it names a
        /// forearm texture; otherwise the skin texture is used.
        /// </summary>
        public Demina.TextureBounds GetForearmTextureBounds(PlayerEntity playerEntity) {
            if (playerEntity._equippedArms != null) {
                return playerEntity._playerTextureDictionary.TextureCollection[playerEntity._equippedArms._frontLowerArmTextureName];
            }
            else if (playerEntity._equippedShirt != null && playerEntity._equippedShirt._frontForearmTextureName != null) {
                return playerEntity._playerTextureDictionary.TextureCollection[playerEntity._equippedShirt._frontForearmTextureName];
            }
            return playerEntity._playerTextureDictionary.TextureCollection[playerEntity.GetCurSkinTextureName(PlayerEntity._frontForearmBoneName)];
        }

        /// <summary>
        /// Uses the glove's animation texture when a glove is equipped, and the skin texture for
        /// the front hand bone otherwise.
        /// </summary>
        public Demina.TextureBounds GetHandTextureBounds(PlayerEntity playerEntity) {
            if(playerEntity._equippedGlove != null) {
                return playerEntity._playerTextureDictionary.TextureCollection[playerEntity._equippedGlove._itemAnimationTextureName];
            }
            return playerEntity._playerTextureDictionary.TextureCollection[playerEntity.GetCurSkinTextureName(PlayerEntity._frontHandBoneName)];
        }

        #endregion

        #region Virtual Draw Methods

        /// <summary>
        /// Draws the player and the item in up to three layers, under a transform that mirrors,
        /// rotates by playerEntity.HoldRotation and moves to the front upper arm. Each batch is
        /// begun and ended here, so spriteBatch must not already be open when this is called.
        /// </summary>
        public virtual void DrawHolding(SpriteBatch spriteBatch,
            Vector2 screenGameFieldPosition, Vector2 drawPosition,
            bool isFlipped, AnimationPlayer holdAnimationPlayer, PlayerEntity playerEntity, Texture2D manCompiledTexture) {


            #region Get Upper Arm, Forearm and Hand Texture

            var upperArmBounds = GetUpperArmTextureBounds(playerEntity);

            var forearmBounds = GetForearmTextureBounds(playerEntity);

            var handBounds = GetHandTextureBounds(playerEntity);

            #endregion

            #region Draw Item Hold

            // The pivot is drawPosition offset by the player's front upper-arm bone position, with
            // X mirrored when not flipped. E.g. drawPosition (100,200) and bone (10,-30) give
            // (110,170) when flipped and (90,170) when not.
            var tempOffset = playerEntity._animationPlayer.GetBoneTransformIndex(_frontUpperArmBoneName);

            BoneTransformation tempArmTransformation =
                playerEntity._animationPlayer.BoneTransformations[tempOffset];

            Vector2 armPositionForItem;
            Vector2 mousePosition = new Vector2(GameInput._currentMouseState.X, GameInput._currentMouseState.Y);

            float toAngle = playerEntity.HoldRotation;

            if (isFlipped) {
                armPositionForItem =
                    new Vector2(drawPosition.X + tempArmTransformation.Position.X,
                        drawPosition.Y + tempArmTransformation.Position.Y);
            }
            else {
                armPositionForItem =
                    new Vector2(drawPosition.X - tempArmTransformation.Position.X,
                        drawPosition.Y + tempArmTransformation.Position.Y);
            }

            // XNA multiplies row vectors, so scale applies first (X times -1 when not flipped),
            // then the rotation about the origin, then the move to the pivot; the item is drawn in
            // coordinates relative to the shoulder.
            Matrix holdRotation = Matrix.CreateScale((isFlipped) ? 1 : -1, 1, 1) * // Places you on left / right
                Matrix.CreateRotationZ(toAngle) *
                Matrix.CreateTranslation(armPositionForItem.X, armPositionForItem.Y, 0);

            // The subclass computes item positions from the hold animation here, and again before
            // the front pass after the body has been drawn.
            CalculateHeldItemPositions(holdAnimationPlayer);

            // Back layer: the back arm, plus the item when it belongs behind the player, drawn
            // under the hold transform.
            if (_hidesBackArm) {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, holdRotation);
                playerEntity.DrawEquippedBackArm(ref spriteBatch, this);
                if (!_inFrontOfPlayer && !_inFrontOfHand) {
                    DrawHeldItem(spriteBatch);
                }
                spriteBatch.End();
            }

            // The body is drawn between the two rotated passes, giving the order back arm and
            // item, body, item, front arm, item.
            playerEntity.DrawPlayer(ref spriteBatch, ref screenGameFieldPosition, !_hidesBackArm, false);

            CalculateHeldItemPositions(holdAnimationPlayer);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, holdRotation);

            if (_inFrontOfPlayer && !_inFrontOfHand) {
                DrawHeldItem(spriteBatch);
            }

            playerEntity.DrawEquippedFrontArm(ref spriteBatch, this);

            if (_inFrontOfHand) {
                DrawHeldItem(spriteBatch);
            }

            spriteBatch.End();

            #endregion


        }

        protected virtual void CalculateHeldItemPositions(AnimationPlayer holdAnimationPlayer) {

        }

        protected virtual void DrawHeldItem(SpriteBatch spriteBatch) {

        }

        #endregion

        #region Virtual AddAnimation

        /// <summary>
        /// Registers the animation in _animations (for hide/unHide) and with the hold player under
        /// the given name; adding the same animation twice lists it twice.
        /// </summary>
        public void AddAnimation(String animationName, Animation animation) {
            _animations.Add(animation);
            _holdAnimationPlayer.AddAnimation(animationName, animation);
        }

        #endregion

        #region Virtual GetHoldAnimationPlayer

        public AnimationPlayer GetHoldAnimationPlayer() {
            return _holdAnimationPlayer;
        }

        #endregion

        #region Animation Plays

        /// <summary>
        /// Requires an animation named hold to have been added to the hold player; Reset calls
        /// this.
        /// </summary>
        public virtual void PlayHoldAnimation() {
            _holdAnimationPlayer.StartAnimation("hold");
        }

        /// <summary>
        /// The speed multiplier is set before switching and stays in effect for later animations,
        /// including PlayHoldAnimation, which does not reset it.
        /// </summary>
        public void PlayAnimationTransition(String animationName, float transitionTime, float animationSpeed) {
            _holdAnimationPlayer.PlaySpeedMultiplier = animationSpeed;
            _holdAnimationPlayer.TransitionToAnimation(animationName, transitionTime);
        }

        public void PlayAnimation(String animationName, float animationSpeed) {
            _holdAnimationPlayer.PlaySpeedMultiplier = animationSpeed;
            _holdAnimationPlayer.StartAnimation(animationName);
        }

        #endregion

        #region Virtual HandleState

        public virtual void DrawEffect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {

        }

        public virtual void DrawEffectUnderPlayer(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {

        }

        public virtual void DrawEffectUnderEntities(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, PlayerEntity playerEntity) {

        }

        /// <summary>
        /// Turns the player's button flags into Start calls on press and Stop calls on release. The
        /// middle button is tracked only when this item is a GrabLaser.
        /// </summary>
        public virtual void HandleState(PlayerEntity playerEntity) {
            // If Player Has Grabbed An Item
            if (SpaceGame._playerEntity == playerEntity && GameInput.GetGrabbedItem() != null) {
                playerEntity.LeftMouseDown = false;
            }

            // The flag is set before the hook runs. If an override clears _primaryActive inside
            // PrimaryAttackStart, Start is called again on the next frame while the button stays
            // down.
            if (playerEntity.LeftMouseDown) {
                if (!_primaryActive) {
                    _primaryActive = true;
                    PrimaryAttackStart(playerEntity);
                }
            }
            else if (_primaryActive) {
                _primaryActive = false;
                PrimaryAttackStop(playerEntity);
            }

            if (playerEntity.RightMouseDown) {
                if (!_secondaryActive) {
                    _secondaryActive = true;
                    SecondaryAttackStart(playerEntity);
                }
            }
            else if (_secondaryActive) {
                _secondaryActive = false;
                SecondaryAttackStop(playerEntity);
            }

            if (this is global::SpaceGame.Entities.HeldItems.Guns.GrabLaser) {
                if (playerEntity.MiddleMouseDown) {
                    if (!_middleActive) {
                        _middleActive = true;
                        MiddleAttackStart(playerEntity);
                    }
                }
                else if (_middleActive) {
                    _middleActive = false;
                    MiddleAttackStop(playerEntity);
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Advances the hold animation before HandleAnimations so subclasses see this frame's pose,
        /// then clears the effect flag; it stays true only if set after this call in the same
        /// frame.
        /// </summary>
        public virtual void Update(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            _holdAnimationPlayer.Update(gameTime);
            HandleAnimations(gameTime, playerEntity);

            DrawEffectThisFrame = false;
        }

        /// <summary>
        /// Runs the same steps as Update for quick-slot use; like Update, it does not call
        /// HandleAttacks.
        /// </summary>
        public virtual void UpdateQuickSlot(GameTime gameTime, Map map, PlayerEntity playerEntity) {
            _holdAnimationPlayer.Update(gameTime);
            HandleAnimations(gameTime, playerEntity);

            DrawEffectThisFrame = false;
        }

        public virtual void Reset() {
            PlayHoldAnimation();
        }

        public virtual void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity) {

        }

        /// <summary>
        /// Runs the Update hook of each active action. The middle action goes to the player's grab
        /// laser's PrimaryAttackUpdate, and only when this item is that grab laser.
        /// </summary>
        public virtual void HandleAttacks(GameTime gameTime, PlayerEntity playerEntity) {
            if (_primaryActive) {
                PrimaryAttackUpdate(gameTime, playerEntity);
            }

            if (_secondaryActive) {
                SecondaryAttackUpdate(gameTime, playerEntity);
            }

            if (_middleActive && this == playerEntity._grabLaser) {
                playerEntity._grabLaser.PrimaryAttackUpdate(gameTime, playerEntity);
            }
        }

        public virtual void MiddleAttackStart(PlayerEntity playerEntity) {
            _middleActive = true;
        }

        public virtual void MiddleAttackStop(PlayerEntity playerEntity) {
            _middleActive = false;
        }

        public virtual void PrimaryAttackStart(PlayerEntity playerEntity) {
            _primaryActive = true;
        }

        public virtual void PrimaryAttackStop(PlayerEntity playerEntity) {
            _primaryActive = false;
        }

        public virtual void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {

        }

        public virtual void SecondaryAttackStart(PlayerEntity playerEntity) {
            _secondaryActive = true;
        }

        public virtual void SecondaryAttackStop(PlayerEntity playerEntity) {
            _secondaryActive = false;
        }

        public virtual void SecondaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {

        }
        #endregion

        #region Fire Delay
        /// <summary>
        /// Setting the delay also restarts the timer at the full value; e.g. FireDelay = 0.5f
        /// leaves _curFireTime at 0.5f.
        /// </summary>
        public float FireDelay {
            get {
                return _fireDelay;
            }
            set {
                _fireDelay = value;
                _curFireTime = _fireDelay;
            }
        }
        #endregion

        #region Virtual Equipped
        /// <summary>
        /// Checks _curPlayerEntity, not the playerEntity argument, so CurPlayerEntity must be
        /// assigned first for the ammo item to be rebuilt.
        /// </summary>
        public virtual void Equipped(PlayerEntity playerEntity) {
            if(_curPlayerEntity == SpaceGame._playerEntity) {
                _curAmmoItem = global::SpaceGame.Entities.Items.InventoryItemHandler.GetNewItemByItemType(CurAmmoType);
            }
        }
        #endregion

        #region Hide / Unhide Bone

        /// <summary>
        /// Marks the named bone hidden in every keyframe of every listed animation, matching each
        /// bone's SelfIndex against the hold player's index for the name. Bones are changed in
        /// place, so the effect lasts until unHide, and DrawDefaultBone skips them.
        /// </summary>
        public void hide(String boneName) {
            var boneIndex = _holdAnimationPlayer.GetBoneTransformIndex(boneName);

            foreach (var animation in _animations) {
                foreach (var keyframe in animation.Keyframes) {
                    foreach (var bone in keyframe.Bones) {
                        if (bone.SelfIndex == boneIndex) {
                            bone.Hidden = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes hide for the same bone across every animation in _animations.
        /// </summary>
        public void unHide(String boneName) {
            var boneIndex = _holdAnimationPlayer.GetBoneTransformIndex(boneName);

            foreach (var animation in _animations) {
                foreach (var keyframe in animation.Keyframes) {
                    foreach (var bone in keyframe.Bones) {
                        if (bone.SelfIndex == boneIndex) {
                            bone.Hidden = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses the attack, calling OutOfAmmo, only when the inventory returns null for the
        /// current ammo type; any non-null result allows it.
        /// </summary>
        protected virtual bool AllowAttack(PlayerEntity playerEntity) {
            var combinedAmmo = playerEntity.GetInventory().GetCombinedAmmo(CurAmmoType);
            if(combinedAmmo == null) {
                OutOfAmmo();
                return false;
            }   
            return true;
        }

        #endregion

        #region Quick Slot Virtual

        /// <summary>
        /// Empty quick-slot hooks for subclasses to override.
        /// </summary>
        public virtual void QuickUse(GameTime gameTime) {
            
        }

        public virtual void QuickEquipped() {

        }

        public virtual void QuickToggle() {
            
        }

        public virtual void QuickReachedCorrectHoldRotation() {

        }

        #endregion

        #region Virtual AllowAttack and OutOfAmmo

        protected virtual void OutOfAmmo() {

        }

        #endregion

        #region SetAmmo - Set Ammo

        /// <summary>
        /// The ammo type is always stored, but the ammo item is rebuilt only when the owner is the
        /// game's main player.
        /// </summary>
        public virtual void SetAmmo(global::SpaceGame.Items.InventoryItemType itemType) {
            _curAmmoType = itemType;
            if(_curPlayerEntity == SpaceGame._playerEntity) {
                _curAmmoItem = global::SpaceGame.Entities.Items.InventoryItemHandler.GetNewItemByItemType(CurAmmoType);
            }
        }

        public global::SpaceGame.Items.InventoryItem CurAmmoItem {
            get {
                return _curAmmoItem;
            }
        }

        #endregion

        #region Properties
        protected bool DrawEffectThisFrame {
            get {
                return _drawEffectThisFrame;
            }
            set {
                _drawEffectThisFrame = value;
            }
        }

        protected bool DrewEffectLastFrame {
            get {
                return _drawEffectThisFrame;
            }
            set {
                _drawEffectThisFrame = value;
            }
        }
        #region Public Property Damage
        public int Damage {
            get {
                return _damage;
            }
            set {
                _damage = value;
            }
        }
        #endregion

        #region Public Property RateOfFire
        public float RateOfFire {
            get {
                return _rateOfFire;
            }
            set {
                _rateOfFire = value;
            }
        }
        #endregion

        #region Public Property Durability

        public int Durability {
            get {
                return _durability;
            }
            set {
                _durability = value;
            }
        }

        #endregion

        #region ActualAmmoType

        /// <summary>
        /// The getter hands out the list itself and the setter replaces the reference, so callers
        /// can change the ammo choices in place.
        /// </summary>
        public List<global::SpaceGame.Items.InventoryItemType> PossibleActualAmmoType {
            get {
                return _possibleActualAmmoTypes;
            }
            set {
                _possibleActualAmmoTypes = value;
            }
        }

        /// <summary>
        /// Read-only; it changes only through SetAmmo or a subclass writing _curAmmoType.
        /// </summary>
        public global::SpaceGame.Items.InventoryItemType CurAmmoType {
            get {
                return _curAmmoType;
            }
        }

        #endregion

        #region For Damage Calculation

        public float MinDamage {
            get {
                return _minDamage;
            }
            set {
                _minDamage = value;
            }
        }

        public float MaxDamage {
            get {
                return _maxDamage;
            }
            set {
                _maxDamage = value;
            }
        }
        #endregion

        #region Projectile

        public Vector2 ProjectileSpawnOffset {
            get {
                return _projectileSpawnOffset;
            }
            set {
                _projectileSpawnOffset = value;
            }
        }

        #endregion

        #region CurPlayerEntity
        public PlayerEntity CurPlayerEntity {
            get {
                return _curPlayerEntity;
            }
            set {
                _curPlayerEntity = value;
            }
        }
        #endregion

        #region QuickSlot
        public bool QuickSlotOverrides {
            get {
                return _quickSlotOverrides;
            }
            set {
                _quickSlotOverrides = value;
            }
        }
        #endregion

        #region QuickSlotShortcut

        public bool CanGoInQuickSlot {
            get {
                return _canGoInQuickSlot;
            }
            set {
                _canGoInQuickSlot = value;
            }
        }

        public bool QuickSlotToggles {
            get {
                return _quickSlotToggles;
            }
            set {
                _quickSlotToggles = value;
            }
        }

        public bool QuickSlotToggled {
            get {
                return _quickSlotToggled;
            }
            set {
                _quickSlotToggled = value;
            }
        }

        public bool QuickUsing {
            get {
                return _quickUsing;
            }
            set {
                _quickUsing = value;
            }
        }

        public bool QuickDisplaying {
            get {
                return _quickDisplaying;
            }
            set {
                _quickDisplaying = value;
            }
        }

        #endregion
        #endregion
    }
}
