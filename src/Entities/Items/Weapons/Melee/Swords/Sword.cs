using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceGame.Utils;

using SpaceGame.Entities;
using SpaceGame.Particles;
using SpaceGame.Items;
using SpaceGame.Entities.HeldItems;
using SpaceGame.XML;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using ProjectMercury;
using SpaceGame.Entities.Items.Blueprints;
using Lidgren.Network;
using Demina;

namespace SpaceGame.Entities.Items.Weapons.Melee.Swords
{
    /// <summary>
    /// Melee sword with hold and idle poses, primary and secondary attacks, and a timed critical
    /// combo.
    /// </summary>
    class Sword: MeleeWeapon
    {
        protected static string _swordBoneName = "sword";

        protected Texture2D _pickCompiledTexture;
        protected TextureDictionary _pickDict;

        /// <summary>
        /// A swing within this many ms of the last hit counts as a combo and becomes a critical.
        /// </summary>
        protected int _comboTimeout = 250;
        protected int _lastHitTime = 0;

        protected float _rotationSpeedDeg = 2000;
        protected float _lastHoldRotation = 0;

        List<BoneTransformation> _recentWeaponBoneTransformations = new List<BoneTransformation>();

        SwordType _swordType;

        // For use on the client only; represents an entity we hit earlier that should be displayed as a hit if we didn't miss. :D
        LivingEntity _delayedHitEntity;
        float _delayedHitEntityTime;

        public Sword(string itemName, string itemTextureName, string heldTextureName, string collisionBoneName)
            : base(itemName, itemTextureName, collisionBoneName)
        {
            Name = itemName;

            // Add some animations!
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_hold"));
            AddAnimation("idle", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_idle"));
            AddAnimation("criticalAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_crit"));
            AddAnimation("primaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_swing"));
            AddAnimation("secondaryAttack", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_thrust"));
            AddAnimation("glance", ContentHandler.GetAnimation("Animations/Weapons/Melee/Sword/sword_glance")); // This is the animation when we fail to attack for some reason

            _pickCompiledTexture = ContentHandler.GetTexture("Animations/Weapons/Melee/Sword/swordCompiled");
            _pickDict = ContentHandler.getTextureDictionary("Animations/Weapons/Melee/Sword/swordDict");

            _collisionBoneTextureBounds = ContentHandler.getTextureBounds(heldTextureName, "Animations/Weapons/Melee/Sword/swordDict"); // hays hack

            //Load some data from our config yay!
            MeleeWeaponData mwd = Config.GetMeleeWeaponConfigData(itemName);

            // We need to set the collision points here (HACK) and make them relative to the axe's origin
            Vector2 origin = _collisionBoneTextureBounds.Origin;
            List<Vector2> adjustedPoints = mwd.CollisionPoints;

            List<Vector2> finalCollisionPoints = new List<Vector2>();
            foreach (Vector2 cp in adjustedPoints) 
            {
                finalCollisionPoints.Add(new Vector2(cp.X - origin.X, cp.Y - origin.Y));
            }

            CollisionPoints = finalCollisionPoints;

            // Make sure this is valid
            HasWarTime = true;
        }

        /// <summary>
        /// WarTime above zero means recently in combat: the sword is held ready. Otherwise it rests
        /// in the idle pose.
        /// </summary>
        public override void PlayHoldAnimation()
        {
            if (_curPlayerEntity == null)
            {
                return;
            }

            // Holding the axe in his hands
            if (_curPlayerEntity.WarTime > 0)
            {
                _holdAnimationPlayer.StartAnimation("hold");
            }
            else // Holding the axe on his back
            {
                _holdAnimationPlayer.StartAnimation("idle");
            }
        }

        public override void HitBlock(PlayerEntity playerEntity, Map map, int tileX, int tileY)
        {
            // Just tell the player to stop attacking
            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds; // For combo attacks
            _attacking = false;

            // Just die lol (not really, but this would be a good spot for crit cancellation (?))
            // Un-everything from attack dude (perhaps overhead required if we wont actually go directly to hold animation?)
            if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed;
            }
        }        

        protected override void HitEntity(LivingEntity livingEntity)
        {
            // client only; this means we can chain effects into the future in super interresting ways
            DelayHitEntity(livingEntity, 200);

            _lastHitTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds; // For combo attacks
        }

        private void DelayHitEntity(LivingEntity livingEntity, float delayTime)
        {
            _delayedHitEntity = livingEntity;
            _delayedHitEntityTime = delayTime;
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            // Return to the ready or idle pose only when no attack is playing.
            if (!_attacking)
            {
                // If we are on cooldown, return to a positon of readiness WOOOO!!!!
                if (playerEntity.WarTime > 0)
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "hold" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("hold", 0.25f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed; 
                    }
                }
                else // just return to our idle 1
                {
                    if (_holdAnimationPlayer.CurrentAnimation != "idle" && !_holdAnimationPlayer.Transitioning)
                    {
                        _holdAnimationPlayer.TransitionToAnimation("idle", 0.6f);
                        _holdAnimationPlayer.PlaySpeedMultiplier = AttackSpeed; 
                    }
                }
            }

            // really weird way to do this, will fix later hahhahahhah, we need this to let the user see what they hit, but only if they actually hit it (client only since only for displaying hit, see where we set delayedHitEntity in the base class)
            if (_delayedHitEntity != null)
            {
                _delayedHitEntityTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // The countdown can go below zero within a frame. The sword returns to "hold" on
                // the first frame it reaches 0 or less.
                if (_delayedHitEntityTime <= 0)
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
            int index = _holdAnimationPlayer.GetBoneTransformIndex(_swordBoneName);
            BoneTransformation bt = _holdAnimationPlayer.BoneTransformations[index];

            // Load up our axe
            // ig o we want to draw the sword at the position of the boneattach
            spriteBatch.Draw(_pickCompiledTexture, new Vector2(bt.Position.X, bt.Position.Y), _collisionBoneTextureBounds.Location, Color.White, bt.Rotation, _collisionBoneTextureBounds.Origin, new Vector2(1, 1), SpriteEffects.None, 0);
        }

        /**
         * Called as part of player key handling
         * */
        protected override void ClickedSwing(PlayerEntity playerEntity, int identifier)
        {
            // First things first, we need to reset our warTime to the default to draw the axe behind them
            playerEntity.WarTime = 5000; // HACK

            // Check for a critical (typically occurs within some ms)
            int curTime = (int)SpaceGame._curGameTime.TotalGameTime.TotalMilliseconds;

            // Example: last hit at 10000 ms and a click at 10200 gives 200 < 250, so this is a
            // critical, unless a spam penalty is still running.
            if ((curTime - _lastHitTime < _comboTimeout) && playerEntity.ComboFailureTime <= 0) // we say a combo occurs if we are close enough to completion of our last attack
            {
                PerformWeaponAction(playerEntity, WeaponAction.CRITICAL_ATTACK);
                SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.CRITICAL_ATTACK);
            }
            else // Do a normal goddamn steel swing
            {
                // Clicking during an attack sets a 1000 ms penalty. While it is above zero, combos
                // cannot trigger.
                if (_attacking) // we need to punish button presses during attack so as to discourage spamming click
                {
                    playerEntity.ComboFailureTime = 1000;
                }

                if (identifier == 0) // LMB
                {
                    // Waiting for "glance" to finish keeps attack animations from stacking.
                    if (!_attacking && _holdAnimationPlayer.CurrentAnimation != "glance") // this just makes sure we don't layer attack animations
                    {
                        PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                        SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                    }
                }
                else if (identifier == 1) // RMB
                {
                    if (!_attacking && _holdAnimationPlayer.CurrentAnimation != "glance") // duplicate code ahhhhh
                    {
                        PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                        SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                    }
                }
            }
        }

        /**
         * Called every frame while the local player holds the button; a received swing goes
         * through NetworkReceivedAction
         * */
        protected override void Swing(PlayerEntity playerEntity, int identifier)
        {
            // First things first, we need to reset our warTime to the default to draw the axe behind them
            playerEntity.WarTime = 5000; // HACK

            if (identifier == 0) // LMB
            {
                // the not transitioning thing is a hack and should be fixed in the anim player
                if (!_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance") // this just makes sure we don't layer attack animations
                {
                    PerformWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.PRIMARY_ATTACK);
                }
            }
            else if (identifier == 1) // RMB
            {
                if (!_attacking && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentAnimation != "glance") // duplicate code ahhhhh
                {
                    PerformWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                    SpaceGame._client.SendWeaponAction(playerEntity, WeaponAction.SECONDARY_ATTACK);
                }
            }
        }

        public SwordType SwordType
        {
            get { return _swordType; }
            set { _swordType = value; }
        }
    }
}
