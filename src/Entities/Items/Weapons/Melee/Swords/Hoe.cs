/*
 * A hoe held as a melee weapon: a swing plays the swing animation, hitting a grass-covered tile
 * clears the grass, and hitting an entity schedules a return to the hold pose after a short delay.
 * Clicks and held swings both go through PerformWeaponAction, which starts the swing locally, and
 * the same action is then sent through the client. HitBlock and HandleAnimations end a swing by
 * blending back to "hold", and HandleAnimations also counts down the delayed entity hit. Collision
 * points come from the weapon config, shifted to be relative to the hoe texture's origin.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Items;
using SpaceGame.Types;
using SpaceGame.Utils;


namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class Hoe : MeleeWeapon
    {
        protected Texture2D _compiledTexture;
        protected TextureDictionary _textureDict;
        protected int _lastHitTime = 0;
        protected float _lastHoldRotation = 0f;
        private SwordType _swordType;
        /// <summary>
        /// Set by HitEntity and cleared by HandleAnimations once _delayedHitEntityTime, in
        /// milliseconds, runs out.
        /// </summary>
        private LivingEntity _delayedHitEntity = null;
        private float _delayedHitEntityTime = 0f;
        protected float _rotationSpeedDeg = 2000f;
        private List<BoneTransformation> _recentWeaponBoneTransformations = new List<BoneTransformation>();

        protected static string _swordBoneName = "hoe";

        public Hoe() : base("Hoe", "tool_hoe", "hoe")
        {
            Name = "Hoe";
            NewInventoryItemType = InventoryItemType.TOOL_HOE;

            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Tools/Hoe/hoe_default"));
            AddAnimation("swing", ContentHandler.GetAnimation("Animations/Tools/Hoe/hoe_swing"));

            _compiledTexture = ContentHandler.GetTexture("Animations/Tools/Hoe/hoeCompiled");
            _textureDict = ContentHandler.getTextureDictionary("Animations/Tools/Hoe/hoeDict");
            _collisionBoneTextureBounds = ContentHandler.getTextureBounds("hoe", "Animations/Tools/Hoe/hoeDict");

            XML.MeleeWeaponData weaponData = Config.GetMeleeWeaponConfigData(Name);
            Vector2 textureOrigin = _collisionBoneTextureBounds.Origin;
            // Center the collision points.
            List<Vector2> collisionPoints = weaponData.CollisionPoints;
            List<Vector2> realCollisionPoints = new List<Vector2>();
            // Config points are in texture pixels; subtracting the origin makes them
            // origin-relative, e.g. point (10, 5) with origin (4, 2) becomes (6, 3).
            foreach (Vector2 collisionPoint in collisionPoints)
            {
                realCollisionPoints.Add(new Vector2(collisionPoint.X - textureOrigin.X, collisionPoint.Y - textureOrigin.Y));
            }
            CollisionPoints = realCollisionPoints;

            HasWarTime = true;
        }

        public override void HitBlock(Entities.PlayerEntity playerEntity, Map map, int tileX, int tileY)
        {
            // Total game time in milliseconds, truncated to int.
            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;
            // A block hit ends the attack at once.
            _attacking = false;
            Tile hitTile = playerEntity._map.GetTileUnsafe(tileX, tileY);
            if (hitTile != null)
            {
                // Grass is removed only while the server is running, and the change goes through
                // SetTile so the map stores it.
                if (hitTile.CoveringType == CoveringType.GRASS && SpaceGame._server._serverRunning)
                {
                    hitTile.CoveringType = CoveringType.NULL;
                    playerEntity._map.SetTile(tileX, tileY, hitTile, true);
                }
            }
            // Returns to hold unless already there or mid-transition, resetting the play speed to
            // AttackSpeed.
            if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
            }
        }

        protected override void HitEntity(LivingEntity livingEntity)
        {
            // The return to hold is deferred 200 ms so the swing keeps playing briefly after
            // contact.
            DelayHitEntity(livingEntity, 200f);
            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;
        }

        private void DelayHitEntity(LivingEntity livingEntity, float delayTime)
        {
            _delayedHitEntity = livingEntity;
            _delayedHitEntityTime = delayTime;
        }

        public override void HandleAnimations(GameTime gameTime, Entities.PlayerEntity playerEntity)
        {
            // Once the attack flag is cleared, any pose other than hold is blended back.
            if (!_attacking && _holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
            }

            if (_delayedHitEntity != null)
            {
                _delayedHitEntityTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // When the delay runs out the hoe blends back to hold faster (0.1) than a normal
                // return and forgets the hit entity.
                if (_delayedHitEntityTime <= 0f)
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    }
                    
                    _delayedHitEntity = null;
                }
            }
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            int boneTransformIndex = _holdAnimationPlayer.GetBoneTransformIndex(_swordBoneName);
            BoneTransformation boneTransformation = _holdAnimationPlayer.BoneTransformations[boneTransformIndex];
            // Draws the hoe region of the compiled texture at the hoe bone's position and
            // rotation, pivoting on the region's origin.
            spriteBatch.Draw(_compiledTexture, new Vector2(boneTransformation.Position.X, boneTransformation.Position.Y),
                new Rectangle?(_collisionBoneTextureBounds.Location), Color.White, boneTransformation.Rotation, _collisionBoneTextureBounds.Origin, new Vector2(1f, 1f), SpriteEffects.None, 0f);
        }

        protected override void ClickedSwing(Entities.PlayerEntity playerEntity, int identifier)
        {
            playerEntity.WarTime = 5000;
            // A click starts a swing whenever none is running, even mid-transition, whereas Swing
            // below also waits for transitions to finish.
            if (!_attacking)
            {
                PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
        }

        protected override void Swing(Entities.PlayerEntity playerEntity, int identifier)
        {
            playerEntity.WarTime = 5000;
            if (!_attacking && !_holdAnimationPlayer.Transitioning)
            {
                PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
            }
        }

        protected override void PerformWeaponAction(Entities.PlayerEntity playerEntity, WeaponAction weaponAction)
        {
            // Only PRIMARY_ATTACK is handled; any other action does nothing.
            switch (weaponAction)
            {
                case WeaponAction.PRIMARY_ATTACK:
                    // Clears the points recorded during the previous swing so hits are tracked
                    // afresh.
                    LastGlobalCollisionPoints.Clear();
                    playerEntity.WarTime = 5000;
                    _attacking = true;
                    _holdAnimationPlayer.TransitionToAnimation("swing", 0.25f);
                    _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
                    break;
            }
        }
    }
}
