/*
 * Back armor that gives thrust and hover. Using is called when thrust is applied: it lowers VelY
 * by the thrust acceleration and sets _recentlyUsed. UpdateEquipped runs each update. It fades or
 * grows a light, applies hover, emits particles and starts the thrust animation, then clears
 * _recentlyUsed. Thrust effects therefore continue only while Using keeps being called between
 * updates.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Demina;
using SpaceGame.Utils;
using SpaceGame.Particles;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class Jetpack : BackArmor {


        private static string _textureName = "man_jetpack";
        /// <summary>
        /// Velocity change per thrust or hover step, in the same units as VelY.
        /// </summary>
        private float _jetpackAccel = 0.6f;
        /// <summary>
        /// A 0 to 1 scale for the light radius. The radius is _maxLightRange times this value.
        /// </summary>
        private float _lightPercent = 0.0f;
        /// <summary>
        /// Rate per second for both growing and fading. At 16.67 ms per update each step is 0.05,
        /// so continuous thrust takes the light from 0 to 1 in 20 updates.
        /// </summary>
        private float _lightPercentAccelPerSecond = 3.0f;
        private float _maxLightRange = 3.0f;
        private bool _recentlyUsed = false;

        public bool _hover = false;

        public Jetpack()
            : base(_textureName, "Jetpack") {

            NewInventoryItemType = InventoryItemType.JETPACK;

        }

        public override void UpdateEquipped(GameTime gameTime, PlayerEntity playerEntity) {

            // The light fades only on updates where Using was not called.
            if(_lightPercent > 0.0f && !_recentlyUsed) {
                _lightPercent -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * _lightPercentAccelPerSecond;
                if(_lightPercent < 0.0f) {
                    _lightPercent = 0.0f;
                }
            }
            Vector2 pos;
            if(_lightPercent > 0.0f) {
                pos = DetermineJetpackEffectEmitPosition(playerEntity);
                playerEntity._map.WuLightRadiusDynamic(pos, _maxLightRange * _lightPercent);

            }

            //Hover
            if(!_recentlyUsed && _hover) {
                float yDiff = Math.Abs(playerEntity.VelY - Physics.NORMAL_GRAVITY);
                if(yDiff > 0.5f) {
                    float diff = playerEntity.VelY - Physics.NORMAL_GRAVITY;
                    if(diff > _jetpackAccel) {
                        playerEntity.VelY -= _jetpackAccel;
                    } else {
                        playerEntity.VelY -= diff;
                    }
                } else {
                    // Within 0.5 of NORMAL_GRAVITY, the velocity is set to the negated gravity
                    // value.
                    playerEntity.VelY = -Physics.NORMAL_GRAVITY;
                }
            }
            if(_recentlyUsed || _hover) {
                if(_lightPercent < 1.0f) {
                    _lightPercent += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000 * _lightPercentAccelPerSecond;

                }
                if(_lightPercent > 1.0f) {
                    _lightPercent = 1.0f;
                }
                pos = DetermineJetpackEffectEmitPosition(playerEntity);
                ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/jetpack_test").Trigger(pos);
                // Checking both the current and the transition animation keeps the 0.25 s
                // transition from restarting on every update.
                if(playerEntity._animationPlayer.CurrentAnimation != "jetpackThrust" && playerEntity._animationPlayer.transitionAnimation != "jetpackThrust") {

                    playerEntity._animationPlayer.TransitionToAnimation("jetpackThrust", 0.25f);
                }

            }
            _recentlyUsed = false;
        }

        /// <summary>
        /// Finds the particle and light origin. It starts at the entity position plus its animation
        /// offset, then applies the "jetpack" bone's X offset, mirrored by flip. It moves 15 units
        /// back along the bone angle and 10 units along its perpendicular, toward the side that
        /// flip selects.
        /// </summary>
        private Vector2 DetermineJetpackEffectEmitPosition(PlayerEntity playerEntity) {

            int index = playerEntity._animationPlayer.GetBoneTransformIndex("jetpack");
            BoneTransformation b = playerEntity._animationPlayer.BoneTransformations[index];
            Vector2 result = new Vector2(playerEntity.X + playerEntity._animationOffsetX, playerEntity.Y + playerEntity._animationOffsetY);

            if(playerEntity.isFlipped) {
                result.X += b.Position.X;
            } else {
                result.X -= b.Position.X;
            }
            Vector2 angleVec;

            if(playerEntity.isFlipped) {
                angleVec = GeomUtils.angleRadToVector(b.Rotation);
            } else {
                // The rotation is negated when the entity is not flipped, to mirror the angle.
                angleVec = GeomUtils.angleRadToVector(-b.Rotation);
            }
            Vector2 rotatedForWidthVec = new Vector2(-angleVec.Y, angleVec.X);
            result -= angleVec * 15;
            if(playerEntity.isFlipped) {
                result += rotatedForWidthVec * 10;
            } else {
                result -= rotatedForWidthVec * 10;
            }
            return result;

        }

        public void Using(GameTime gameTime, PlayerEntity playerEntity) {

            playerEntity.VelY -= _jetpackAccel;
            _recentlyUsed = true;
        }




    }
}
