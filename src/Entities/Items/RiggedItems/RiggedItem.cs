/*
 * An inventory item whose look comes from a skeletal animation player instead of a single sprite.
 * The constructor creates the player and subscribes to its keyframe triggers. A trigger named
 * "animationComplete" is passed to the AnimationCompleted hook along with the name of the
 * animation currently playing. Update advances the base item first and then the animation, and
 * Draw renders the animation at the item's screen position. Hide works through the animations
 * registered by AddAnimation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Demina;

using SpaceGame.Items;

namespace SpaceGame.Entities.Items.RiggedItems
{
    class RiggedItem : InventoryItem
    {
        protected AnimationPlayer _animationPlayer;
        /// <summary>
        /// Mirrors the animations given to the player so that Hide can walk their keyframes;
        /// animations added straight through the AnimationPlayer property are not in this list.
        /// </summary>
        List<Animation> _animations;

        public RiggedItem(string itemImageName)
            : base(0, 0, ContentHandler.GetItemTextureBounds(itemImageName))
        {
            _animations = new List<Animation>();
            _animationPlayer = new AnimationPlayer();
            _animationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(KeyframeTriggerEvent);
        }

        protected virtual void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            // Every other trigger string is ignored here, so a subclass that needs other triggers
            // must override this method.
            if (e.TriggerString == "animationComplete")
            {
                AnimationCompleted(_animationPlayer.CurrentAnimation);
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to react when an animation reaches its
        /// "animationComplete" keyframe.
        /// </summary>
        protected virtual void AnimationCompleted(string animationName)
        {

        }

        public void AddAnimation(string animationName, Animation animation)
        {
            _animationPlayer.AddAnimation(animationName, animation);

            _animations.Add(animation);
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            _animationPlayer.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            float loopOffsetX = _map.DetermineEntityLoopOffsetX(this);

            // Combines the map's loop offset, the display position made relative to the screen,
            // and the inherited animation offsets.
            Vector2 drawPos = new Vector2(loopOffsetX + DisplayPos.X - screenGameFieldPosition.X + _animationOffsetX,
                DisplayPos.Y - screenGameFieldPosition.Y + _animationOffsetY);

            _animationPlayer.Draw(ref spriteBatch, Color.White, drawPos);
        }

        public void Hide(string boneName)
        {
            // Bones are matched by the player's bone index. Hidden is set on that bone in every
            // keyframe of every listed animation, so it stays hidden whichever animation plays.
            // Nothing here sets Hidden back to false.
            int boneIndex = _animationPlayer.GetBoneTransformIndex(boneName);

            //	Loop through each animation
            foreach (Animation animation in _animations)
            {
                foreach (Keyframe keyframe in animation.Keyframes)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        if (bone.SelfIndex == boneIndex)
                        {
                            bone.Hidden = true;
                        }
                    }
                }
            }
        }

        public AnimationPlayer AnimationPlayer { get { return _animationPlayer; } set { _animationPlayer = value; } }
    }
}
