/*
 * A held consumable that the player either drinks or throws, driven by the state of its hold
 * animation. A primary press moves from "hold" to "drink", and HandleAnimations calls DrinkAction
 * once that animation passes keyframe 35. A secondary press moves to "tossHold" and builds up pull
 * time until SecondaryAttackStop starts "tossRelease"; when that ends, Throw launches one unit
 * into the map with speed scaled by the pull. A thrown item records its velocity on every map
 * update and bursts into particles through Shatter on a fast enough collision. Subclasses supply
 * the drink effect and can retune the particle colours and spread through the protected accessors.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.Items;
using SpaceGame.Particles;
using Demina;
using SpaceGame.Utils;
using SpaceGame.Items;
using SpaceGame.IO;

namespace SpaceGame.Entities.Items.Consumables
{
    class Potion : HeldItem
    {
        private static string _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
        private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
        private static int MAX_LOST_TARGET_TIME = 2000;
        private bool _pulling, _tossed;
        /// <summary>
        /// Full charge time in milliseconds; pull time is clamped to it and divided by it to get a
        /// power fraction from 0 to 1.
        /// </summary>
        private float _maxPullTime = 1000;//1 seconds
        /// <summary>
        /// Throw speed reached at full charge; see Throw for the scaling.
        /// </summary>
        private float _maxPower = 10;
        private float _pullTime;
        /// <summary>
        /// Velocity copied at the end of each map update, read by Collided to judge how hard the
        /// item hit.
        /// </summary>
        private float _lastVelX, _lastVelY;

        private bool _shattered;
        private int _curLostTargetTime;
        private int _lastSpitSeed;


        //SpitParticle
        private Color _spitStartColor = new Color(1f, .8f, .2f);
        private Color _spitEndColor = new Color(1f, .4f, 0f);
        private Vector2 _spitStartScale = new Vector2(.035f, .035f);
        private Vector2 _spitEndScale = new Vector2(.02f, .02f);
        /// <summary>
        /// Multiplies the random speed of 2 to 7 given to each shatter particle.
        /// </summary>
        private double _magnitudeScale = 1f;

        /// <summary>
        /// The sprite comes from a shared inventory sheet, and textureName picks its sub-rectangle
        /// from the sheet's compiled map.
        /// </summary>
        public Potion(string textureName):
            base(0, 0, ContentHandler.GetTexture(_compiledTexturePath), ContentHandler.GetCompiledRectangle(_textureMapPath, textureName))
        {
            _holdAnimationPlayer = new AnimationPlayer();

            AddAnimation("drink", ContentHandler.GetAnimation("Animations/Held Objects/_armDrink"));
            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Held Objects/_armGenericHold"));
            AddAnimation("tossHold", ContentHandler.GetAnimation("Animations/Held Objects/_armTossHold"));
            AddAnimation("tossRelease", ContentHandler.GetAnimation("Animations/Held Objects/_armTossRelease"));

            this.Category = "consumables";
            this.Name = "potion";
            this.Stackable = true;

            ProjectileSpawnOffset = new Vector2(20,-20);
            Category = "Throwable";
            DisplayHUDAmmo = true;
        }

        /// <summary>
        /// Returns to the idle hold pose and clears any half-finished charge or throw.
        /// </summary>
        public override void Reset()
        {
            PlayHoldAnimation();
            _pulling = false;
            _tossed = false;
            _pullTime = 0;
        }

        public override void Update(GameTime gameTime, Map map, PlayerEntity playerEntity)
        {
            base.Update(gameTime, map, playerEntity);
            // Accumulates held time in milliseconds each frame while a player holds the item.
            _curFireTime += gameTime.ElapsedGameTime.Milliseconds;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // Recorded after the base update, so Collided compares against the velocity from the
            // last finished update.
            _lastVelX = VelX;
            _lastVelY = VelY;
        }

        protected override void DrawHeldItem(SpriteBatch spriteBatch)
        {
            // Draws the potion at the animated front hand, rotated with the hand bone less 1.5
            // radians and pivoted at (13, 8) in sprite pixels.
            int frontHandIndex = _holdAnimationPlayer.GetBoneTransformIndex("frontHand");
            BoneTransformation frontHandBone = _holdAnimationPlayer.BoneTransformations[frontHandIndex];

            spriteBatch.Draw(ad, new Vector2(frontHandBone.Position.X, frontHandBone.Position.Y), new Rectangle((int)_spriteBounds.X, (int)_spriteBounds.Y, (int)_spriteBounds.Width, (int)_spriteBounds.Height), Color.White, frontHandBone.Rotation - 1.5f, new Vector2(13f - 0, 8), new Vector2(1f, 1f), SpriteEffects.None, 0.0f);
        }

        public override void Equipped(PlayerEntity playerEntity)
        {
            base.Equipped(playerEntity);
            _tossed = false;
            _pulling = false;
        }

        public override void HandleAnimations(GameTime gameTime, PlayerEntity playerEntity)
        {
            base.HandleAnimations(gameTime, playerEntity);

            // The effect fires at keyframe 35 rather than at the end of the animation. Switching
            // back to hold right away stops this condition from being met again on later frames,
            // so DrinkAction runs once per drink.
            if (_holdAnimationPlayer.CurrentAnimation == "drink" && !_holdAnimationPlayer.Transitioning && _holdAnimationPlayer.CurrentKeyframe >= 35)
            {
                DrinkAction();
                _holdAnimationPlayer.TransitionToAnimation("hold", .1f);
            }

            if (_holdAnimationPlayer.CurrentAnimation == "tossRelease" && !_holdAnimationPlayer.Transitioning)
            {
                _holdAnimationPlayer.TransitionToAnimation("hold", .1f);
                // Only the local player's copy performs the throw, so only that copy spawns the
                // item and sends it through the client.
                if (playerEntity == SpaceGame._playerEntity)
                {
                    _tossed = true;
                    Throw();
                }
            }

            // _tossed stays true only when the last unit was thrown, because Throw clears it when
            // units remain. The emptied slot is therefore cleared once the hold pose resumes.
            if (_tossed && _holdAnimationPlayer.CurrentAnimation == "hold")
            {
                playerEntity.GetInventory().RemoveItem(this);
                playerEntity.EquipHeldItem(null, true);
            }

        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (_holdAnimationPlayer.CurrentAnimation == "hold" && !_holdAnimationPlayer.Transitioning)
            {
                //transition to the using animation

                _holdAnimationPlayer.TransitionToAnimation("drink", .1f);
            }
        }
        public override void SecondaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity)
        {
            if (_holdAnimationPlayer.CurrentAnimation == "hold" && !_holdAnimationPlayer.Transitioning)
            {
                // The first frame of a held secondary press starts the wind-up. Later frames only
                // add pull time, because the animation is no longer hold.
                _holdAnimationPlayer.TransitionToAnimation("tossHold", 1f);
                _pulling = true;
            }
            if (_pulling)
            {
                // Example: after 600 ms of holding, _pullTime is 600; anything past 1000 stays at
                // 1000.
                _pullTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_pullTime > _maxPullTime)
                {
                    _pullTime = _maxPullTime;
                }
            }
        }

        /// <summary>
        /// Releasing matters only if a wind-up started; the throw itself waits in HandleAnimations
        /// for tossRelease to finish.
        /// </summary>
        public override void SecondaryAttackStop(PlayerEntity playerEntity)
        {
            if (_pulling)
            {
                _pulling = false;
                _holdAnimationPlayer.TransitionToAnimation("tossRelease", .2f);
            }
        }

        private void Throw()
        {
            Map map = SpaceGame._playerEntity.Map;
            PlayerEntity player = CurPlayerEntity;
            var shoulderBone = player._animationPlayer.GetBoneTransformIndex("frontUpperarm");
            var shoulder = player._animationPlayer.BoneTransformations[shoulderBone];
            var offset = shoulder.Position;
            float aimAngle;
            float sourcex;
            float sourcey = player.Y + player._animationOffsetY + offset.Y;
            Vector2 cursorPosition = new Vector2(GameInput._currentMouseState.X, GameInput._currentMouseState.Y);
            float rotation = 0f;
            // A Direction of -1 counts as facing right here, and _turned inverts that.
            bool isFacingRight = (player.Direction == -1);
            if (player._turned)
                isFacingRight = !isFacingRight;
            // The shoulder's X offset is mirrored to the side the player faces, and the order of
            // the aim-angle arguments is swapped to match. Both points are brought into screen
            // space by subtracting the map's screen position before the angle is taken.
            if (!isFacingRight)
            {
                sourcex = player.X + player._animationOffsetX - shoulder.Position.X;
                aimAngle = GeomUtils.getAimAngleRad(cursorPosition.X, cursorPosition.Y, sourcex - map._screenGameFieldPosition.X, sourcey - map._screenGameFieldPosition.Y);
                rotation = aimAngle - (float)GeomUtils.DegreeToRadian(90);
            }
            else
            {
                sourcex = player.X + player._animationOffsetX + shoulder.Position.X;
                sourcey = player.Y + player._animationOffsetY + offset.Y;
                aimAngle = GeomUtils.getAimAngleRad(sourcex - map._screenGameFieldPosition.X, sourcey - map._screenGameFieldPosition.Y, cursorPosition.X, cursorPosition.Y);
                rotation = aimAngle - (float)GeomUtils.DegreeToRadian(90);
            }
            // The spawn offset is mirrored for a left-facing player and then rotated with the arm,
            // so the fixed (20, -20) offset follows the aim.
            var projectileOffsetTransformer = Matrix.CreateScale(1 * (!isFacingRight ? -1 : 1), 1, 1) * Matrix.CreateRotationZ(rotation);
            var finalOffset = Vector2.Transform(ProjectileSpawnOffset, projectileOffsetTransformer);
            if (isFacingRight)
                rotation -= (float)Math.PI;

            //relative to local map
            finalOffset.X += sourcex;
            finalOffset.Y += sourcey;

            // With more than one in the stack, a fresh item of the same type is thrown and this
            // one stays equipped with one fewer. Otherwise this very item leaves the inventory and
            // is thrown.
            InventoryItem tossedItem = this;
            if (this.Amount > 1)
            {
                _tossed = false;
                Amount -= 1;
                tossedItem = InventoryItemHandler.GetNewItemByItemType(this.NewInventoryItemType);
            }
            else
            {
                CurPlayerEntity.GetInventory().RemoveItem(tossedItem);
            }
            var direction = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(rotation) - 90);

            float speed = 1;
            // If the arm is still in the wind-up pose, the throw counts as fully charged.
            if (_holdAnimationPlayer.CurrentAnimation == "tossHold")
            {
                //pulling back
                _pullTime = _maxPullTime;
            }
            // Example: 500 ms of pull gives 500 / 1000 * 10 = 5. The pull is then cleared for the
            // next throw.
            speed = _pullTime / _maxPullTime * _maxPower;
            _pullTime = 0;
            tossedItem.Velocity += direction * speed;
            // The thrower's own velocity is added, so the item inherits the player's motion.
            tossedItem.VelX += SpaceGame._playerEntity.VelX;
            tossedItem.VelY += SpaceGame._playerEntity.VelY;

            // The item gets a local ID first, then is placed in the map and sent to the client, in
            // that order.
            NewSaveHandler.ApplyLocalItemIDRecursively(tossedItem);
            CurPlayerEntity.Map.DropItemAtLocal(finalOffset.X, finalOffset.Y, tossedItem);
            SpaceGame._client.SendLocalItem(tossedItem);
        }
        #region Things that get overridden
        /// <summary>
        /// Empty by default; subclasses put the potion's effect here, and HandleAnimations calls it
        /// once per drink.
        /// </summary>
        protected virtual void DrinkAction()
        {
        }

        public override void Collided(String sideName, Map map)
        {
            base.Collided(sideName, map);

            // Impact strength is the sum of the absolute speeds. Example: a last velocity of
            // (0.08, -0.05) gives 0.13, which is above the 0.1 limit, so the potion shatters.
            float totalVelLast = Math.Abs(_lastVelX) + Math.Abs(_lastVelY);
            float limit = .1f;
            if (totalVelLast > limit)
            {

                Shatter(map);

            }

        }

        public virtual void Shatter(Map map)
        {
            Random rand = new Random();
            // Each of the 50 particles flies at a random angle with a speed of 2 to 7 times
            // MagnitudeScale and starts at up to twice the base scale. It shifts from the start to
            // the end colour and fades to zero alpha, with a lifetime value of 5000.
            int num = 50;
            for (int i = 0; i < num; i++)
            {

                double randomAngle = rand.NextDouble() * 360;

                Vector2 outVector = GeomUtils.angleDegToVector(randomAngle);
                double magnitude = (rand.NextDouble() * 5f + 2f) * _magnitudeScale;
                Vector2 velocity = outVector * (float)magnitude;


                ManualParticle manualParticle = new ManualParticle(CurGlobalCenter,
                velocity, "smoke_test", 5000);
                manualParticle.DoLerpScale = true;
                manualParticle.StartScale = _spitStartScale * (float)(rand.NextDouble() * 2);
                manualParticle.EndScale = _spitEndScale;
                manualParticle.DoLerpColor = true;
                manualParticle.StartColor = _spitStartColor;
                manualParticle.EndColor = _spitEndColor;
                manualParticle.ColorLerpMultiplier = 5f;
                manualParticle.DoLerpAlpha = true;
                manualParticle.StartAlpha = 1f;
                manualParticle.EndAlpha = 0f;
                GetMap().ManualParticles.Add(manualParticle);

            }
        }
        #endregion
        #region Accessors
        protected bool Shattered
        {
            get { return _shattered; }
            set { _shattered = value; }
        }

        /// <summary>
        /// Lets subclasses recolour the shatter particles.
        /// </summary>
        protected Color SpitStartColor
        {
            get { return _spitStartColor; }
            set { _spitStartColor = value; }
        }

        protected Color SpitEndColor
        {
            get { return _spitEndColor; }
            set { _spitEndColor = value; }
        }

        protected double MagnitudeScale
        {
            get { return _magnitudeScale; }
            set { _magnitudeScale = value; }
        }
        #endregion
    }
}
