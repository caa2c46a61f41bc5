/*
 * Spear weapon built on MeleeWeapon. It loads its spear clips, compiled texture and
 * origin-adjusted collision points, and draws the held sprite at the spear bone. ClickedSwing and
 * Swing choose a primary, secondary or critical attack, run it locally through PerformWeaponAction
 * and send it through the client. PerformWeaponAction records _comboState, which HitEntity and
 * HitBlock read together with _lastHitTime. A primary hit bounces into glance, which blocks new
 * attacks. A click within _comboTimeout of the last hit becomes a critical attack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame;
using SpaceGame.Entities.Items;
using Microsoft.Xna.Framework.Graphics;
using System.Data.SQLite;
using Demina;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    class Spear : MeleeWeapon
    {
        protected Texture2D _weaponCompiledTexture;
        protected TextureDictionary _weaponDict;

        /// <summary>
        /// 0 is primary, 1 secondary and 2 critical, set by PerformWeaponAction. _comboTimeout is
        /// the combo window in milliseconds, measured from _lastHitTime, the game time of the last
        /// entity or tile hit.
        /// </summary>
        protected int _comboState = 0;
        protected int _comboTimeout = 250;
        protected int _lastHitTime = 0;

        protected float _lastHoldRotation = 0;
        protected float _rotationSpeedDeg = 2000.0f;

        private SpearType _spearType;

        List<BoneTransformation> _recentWeaponBoneTransformations = new List<BoneTransformation>();

        public Spear(String itemName, String itemTextureName, String heldTextureName, String collisionBoneName)
            : base(itemName, itemTextureName, collisionBoneName)
        {
            // PerformWeaponAction looks these keys up; criticalAttack and secondaryAttack share
            // spear_combo_2, and glance reuses the hold clip.
            this.AddAnimation("hold", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_hold"));
            this.AddAnimation("idle", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_idle"));
            this.AddAnimation("criticalAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_combo_2"));
            this.AddAnimation("primaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_combo_1"));
            this.AddAnimation("secondaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_combo_2"));
            this.AddAnimation("glance", ContentHandler.GetAnimation("Animations/Weapons/Melee/Spear/spear_hold"));

            _weaponCompiledTexture = ContentHandler.GetTexture("Animations/Weapons/Melee/Spear/spearCompiled");
            _weaponDict = ContentHandler.getTextureDictionary("Animations/Weapons/Melee/Spear/spearDict");

            // Bounds of the held texture in the spear dictionary. Its Location is the draw source
            // rectangle, and its Origin is both the draw pivot and the offset subtracted from
            // collision points.
            _collisionBoneTextureBounds = ContentHandler.getTextureBounds(heldTextureName, "Animations/Weapons/Melee/Spear/spearDict");

            XML.MeleeWeaponData mwd = Config.GetMeleeWeaponConfigData(itemName);

            // Origin is derived from texture definitions.
            Vector2 origin = _collisionBoneTextureBounds.Origin;

            // Set points reference collision point offsets from the origin.
            List<Vector2> rawCollisionPoints = mwd.CollisionPoints;
            List<Vector2> adjustedCollisionPoints = new List<Vector2>();

            // Config points are in texture coordinates; subtracting the origin makes them pivot
            // offsets, e.g. raw (40, 10) with origin (8, 10) becomes (32, 0).
            foreach(Vector2 vec in rawCollisionPoints)
            {
                adjustedCollisionPoints.Add(new Vector2(vec.X - origin.X, vec.Y - origin.Y));
            }
            this.CollisionPoints = adjustedCollisionPoints;

            this.HasWarTime = true;
            this._hidesBackArm = true;
        }

        /// <summary>
        /// Builds a spear from a row's FourthType column read as a byte; only IRON_SPEAR is mapped,
        /// and any other value returns null.
        /// </summary>
        public static Spear DeSerializeSpearDB(SQLiteDataReader reader)
        {
            SpearType t = (SpearType)Convert.ToByte(reader["FourthType"]);

            Spear spear = null;

            switch (t)
            {
                case SpearType.IRON_SPEAR:
                    spear = new IronSpear();
                    break;
            }

            return spear;
        }

        public override void PlayHoldAnimation()
        {
            // With no current player there is no WarTime to read, so no animation starts.
            if (_curPlayerEntity == null)
                return;

            // While WarTime is above zero the spear starts in hold; otherwise it starts in idle.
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
        /// Records the hit time that opens the combo window and ends the attack. After a primary
        /// attack (state 0) it bounces into glance, which ClickedSwing and Swing won't interrupt;
        /// after a secondary or critical attack it returns to hold. Neither transition starts while
        /// another is running.
        /// </summary>
        public override void HitBlock(PlayerEntity playerEntity, Map map, int tileX, int tileY)
        {
            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;
            _attacking = false;

            // Play bounce back animation when comboState == 0
            if (_comboState == 0)
            {
                if (_holdAnimationPlayer.CurrentAnimation != "glance" && !_holdAnimationPlayer.Transitioning)
                {
                    this._holdAnimationPlayer.TransitionToAnimation("glance", 0.25f);
                    this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;

                    return;
                }
            }
            else
            {
                if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                {
                    this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                    this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                }
            }
        }

        /// <summary>
        /// Same rules as HitBlock for entity hits; _attacking is not cleared here because
        /// checkEntityCollision clears it right after this call.
        /// </summary>
        protected override void HitEntity(LivingEntity livingEntity)
        {
            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;

            // Play bounce back animation when comboState == 0
            if (_comboState == 0)
            {
                if (_holdAnimationPlayer.CurrentAnimation != "glance" && !_holdAnimationPlayer.Transitioning)
                {
                    this._holdAnimationPlayer.TransitionToAnimation("glance", 0.25f);
                    this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;

                    return;
                }
            }
            else
            {
                if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                {
                    this._holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                    this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                }
            }
        }

        /// <summary>
        /// When not attacking, eases to hold quickly (0.1) while WarTime lasts and to idle slowly
        /// (0.6) afterwards; during an attack it leaves the animation alone.
        /// </summary>
        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (!_attacking)
            {
                if (playerEntity.WarTime > 0)
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                    {
                        this._holdAnimationPlayer.TransitionToAnimation("hold", 0.1f);
                        this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    }
                }
                else
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "idle" && !_holdAnimationPlayer.Transitioning)
                    {
                        this._holdAnimationPlayer.TransitionToAnimation("idle", 0.6f);
                        this._holdAnimationPlayer.PlaySpeedMultiplier = this.AttackSpeed;
                    }
                }
            }
        }

        protected static String _spearBoneName = "spear";

        /// <summary>
        /// Draws the compiled spear texture at the spear bone with its rotation, using the
        /// held-texture bounds as source rectangle and pivot, at scale 1.
        /// </summary>
        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            int boneIndex = _holdAnimationPlayer.GetBoneTransformIndex(_spearBoneName);
            BoneTransformation spearBoneTransformation = _holdAnimationPlayer.BoneTransformations[boneIndex];

            spriteBatch.Draw(_weaponCompiledTexture, new Vector2(spearBoneTransformation.Position.X, spearBoneTransformation.Position.Y), _collisionBoneTextureBounds.Location, Color.White, spearBoneTransformation.Rotation, _collisionBoneTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0);
        }

        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {
            // Any press renews WarTime, which keeps HandleAnimations choosing hold over idle.
            playerEntity.WarTime = 5000;

            // Determine combo vs regular attack.

            int curTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;
            
            // Combo check: last hit at 10000 ms and a click at 10200 gives 200 < 250, so the click
            // becomes a critical attack if ComboFailureTime is not above zero; a click at 10300
            // falls through. It runs before the _attacking check, so it can fire mid-swing.
            if (curTime - _lastHitTime < _comboTimeout && playerEntity.ComboFailureTime <= 0)
            {
                this.PerformWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.CRITICAL_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.CRITICAL_ATTACK);
                return;
            }

            if (_attacking)
            {
                // Pressing during an attack sets this to 1000; while it stays above zero, the
                // combo branch above is skipped.
                playerEntity.ComboFailureTime = 1000;
            }

            // A plain attack needs no attack in progress and no glance playing; it runs locally
            // and is also sent through the client.
            if (identifier == 0 && !_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !_attacking && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.SECONDARY_ATTACK);
            }
        }

        /// <summary>
        /// Held-button path: like ClickedSwing but with no combo logic, and it also waits for any
        /// transition to end, so holding the button starts the next attack only after the previous
        /// one settles.
        /// </summary>
        protected override void Swing(PlayerEntity playerEntity, int identifier)
        {
            playerEntity.WarTime = 5000;

            // Perform Weapon Action, Network Weapon Action
            if (identifier == 0 && !_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.PRIMARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.PRIMARY_ATTACK);
            }
            else if (identifier == 1 && !_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance")
            {
                this.PerformWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.SECONDARY_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, Entities.HeldItems.WeaponAction.SECONDARY_ATTACK);
            }
        }

        /// <summary>
        /// The base starts the attack first; the combo state then records which kind it was, for
        /// HitEntity and HitBlock.
        /// </summary>
        protected override void PerformWeaponAction(PlayerEntity playerEntity, Entities.HeldItems.WeaponAction weaponAction)
        {
            base.PerformWeaponAction(playerEntity, weaponAction);

            switch (weaponAction)
            {
                case Entities.HeldItems.WeaponAction.PRIMARY_ATTACK:
                    _comboState = 0;
                    break;
                case Entities.HeldItems.WeaponAction.SECONDARY_ATTACK:
                    _comboState = 1;
                    break;
                case Entities.HeldItems.WeaponAction.CRITICAL_ATTACK:
                    _comboState = 2;
                    break;
                default:
                    break;
            }
        }

        public SpearType SpearType
        {
            get { return _spearType; }
            set { _spearType = value; }
        }
    }
}
