/*
 * Gives a living entity a skeletal animation player, along with the bone math that ties attached
 * objects and hit tests to the animated pose. Update advances the animation only when the entity
 * is near the local player. The attach methods record each particle's or dynamic entity's offset
 * from a bone origin, and the per-frame update methods rotate that offset by the bone's current
 * rotation to place the object again. Both sets of methods mirror X when isFlipped is set.
 * GetBoneAtPoint works in reverse, mapping a world point into each bone's texture and testing the
 * alpha of that pixel. The animation list is kept beside the player so that Hide and unHide can
 * reach every keyframe.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SpaceGame.Utils;
using Demina;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Particles;

namespace SpaceGame.Entities
{
    class RiggedEntity : LivingEntity
    {
        /// <summary>
        /// Holds the same Animation objects that were added to _animationPlayer, so Hide and unHide
        /// can walk every keyframe.
        /// </summary>
        List<Animation> _animations;

        public AnimationPlayer _animationPlayer;

        //Bone ID's of emitter bones.
        public List<int> _particleEmitBoneIDs = new List<int>();

        //Attached to which bones this item is attached. Can attach multiple items to the same bone, for example in case of cape.
        protected Dictionary<DynamicEntity, Bone> _attachedDynamicEntityBoneDict = new Dictionary<DynamicEntity, Bone>();
        protected Dictionary<CollisionParticle, Bone> _attachedParticleBoneDict = new Dictionary<CollisionParticle, Bone>();


        int count = 0;

        public RiggedEntity(int width, int height)
            : base(width, height)
        {
            _animationPlayer = new AnimationPlayer();
            _animations = new List<Animation>();
            // Keyframes can fire trigger strings during playback, and KeyframeTriggerEvent reacts
            // to them.
            _animationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(KeyframeTriggerEvent);
            BoundingRadiusRough = 50;
        }

        public RiggedEntity(float x, float y, int width, int height)
            : base(x, y, width, height)
        {
            _animationPlayer = new AnimationPlayer();
            _animations = new List<Animation>();
            _animationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(KeyframeTriggerEvent);
        }

        protected virtual void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            // This trigger needs an animation registered as "idle"; the fade takes 0.3.
            if (e.TriggerString == "transitionToIdle")
            {
                _animationPlayer.TransitionToAnimation("idle", 0.3f);
            }
        }

        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);

            // The range test uses the local player, not the loop variable, and the break stops the
            // loop after the first update, so the animation advances at most once per frame and
            // not at all when the map has no players.
            foreach (PlayerEntity player in map.Players)
            {
                if (SpaceGame._playerEntity.CurChunk != null)
                {
                    // The loop offset shifts this entity's X onto the same copy of the wrapping
                    // map as the player before distances are compared.
                    float dx = _map.DetermineEntityLoopOffsetX(this);

                    // The range is three quarters of the screen plus the entity's rough radius,
                    // e.g. 0.75 × 1280 + 50 = 1010 pixels horizontally for a 1280-wide screen and
                    // a radius of 50.
                    float checkXDist = SpaceGame.SCREEN_WIDTH * 0.75f + BoundingRadiusRough;
                    float checkYDist = SpaceGame.SCREEN_HEIGHT * 0.75f + BoundingRadiusRough;

                    if (Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.X - (dx + CurGlobalCenter.X)) < checkXDist && Math.Abs(SpaceGame._playerEntity.CurGlobalCenter.Y - CurGlobalCenter.Y) < checkYDist)
                    {
                        _animationPlayer.Update(gameTime); break;
                    }
                }
            }
        }

        public override void DetachDynamicEntity(DynamicEntity dynamicEntity)
        {
            base.DetachDynamicEntity(dynamicEntity);
            // Dictionary.Remove returns false without throwing when the entity was never attached
            // to a bone.
            _attachedDynamicEntityBoneDict.Remove(dynamicEntity);
        }

        /// <summary>
        /// Update the positions and rotations of each attached dynamic entity.
        /// </summary>
        public override void UpdateAttachedDynamicEntities()
        {
            foreach (DynamicEntity dynamicEntity in _attachedDynamicEntities)
            {
                // Looks up every attached entity in the bone dictionary, so each one must have
                // been attached through AttachDynamicEntityToBone; otherwise this indexer throws.
                Bone bone = _attachedDynamicEntityBoneDict[dynamicEntity];
                BoneTransformation boneTransform = _animationPlayer.BoneTransformations[_animationPlayer.GetBoneTransformIndex(bone.Name)];

                Vector2 boneOrigin;
                // When flipped, the bone's X offset is mirrored about the entity origin, matching
                // the sprite drawn with isFlipped.
                if (isFlipped)
                    boneOrigin = new Vector2(X + _animationOffsetX - boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);
                else
                    boneOrigin = new Vector2(X + _animationOffsetX + boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);

                float boneRotation = boneTransform.Rotation;
                if (isFlipped)
                    boneRotation = -boneTransform.Rotation;

                // A single step of wrapping keeps the rotation in 0..2π for inputs within one
                // turn, e.g. -0.5 becomes about 5.78.
                if (boneRotation < 0)
                    boneRotation += MathHelper.TwoPi;
                else if (boneRotation > MathHelper.TwoPi)
                    boneRotation -= MathHelper.TwoPi;

                Vector2 itemDesiredGlobalPosition;
                // The stored offset has its X mirrored when flipped, which undoes the mirroring
                // done at attach time, and is then rotated about the bone origin.
                if (isFlipped)
                    itemDesiredGlobalPosition = GeomUtils.rotatePoint(new Vector2(boneOrigin.X - dynamicEntity._diffPos.X, boneOrigin.Y + dynamicEntity._diffPos.Y), boneOrigin, boneRotation);
                else
                    itemDesiredGlobalPosition = GeomUtils.rotatePoint(boneOrigin + dynamicEntity._diffPos, boneOrigin, boneRotation);

                dynamicEntity.X = itemDesiredGlobalPosition.X;
                dynamicEntity.Y = itemDesiredGlobalPosition.Y;

                // Flipped entities reflect the combined angle about the vertical axis, e.g. with a
                // bone rotation of 0.2 and a stored difference of 0.1, the result is 0.3 unflipped
                // and π − 0.3 flipped.
                if (isFlipped)
                {
                    dynamicEntity._rotation = MathHelper.Pi - (boneTransform.Rotation + dynamicEntity._diffAngle);
                    dynamicEntity._displayRot = dynamicEntity._rotation;
                }
                else
                {
                    dynamicEntity._rotation = boneTransform.Rotation + dynamicEntity._diffAngle;
                    dynamicEntity._displayRot = dynamicEntity._rotation;
                }
            }
        }

        public override void UpdateAttachedParticlePositions()
        {
            // Places each particle the same way as UpdateAttachedDynamicEntities, but sets only
            // the position, not the rotation.
            foreach (CollisionParticle particle in _attachedParticles)
            {
                Bone bone = _attachedParticleBoneDict[particle];
                BoneTransformation boneTransform = _animationPlayer.BoneTransformations[_animationPlayer.GetBoneTransformIndex(bone.Name)];

                Vector2 boneOrigin;
                // The flip test here matches UpdateAttachedDynamicEntities and the attach methods.
                if (isFlipped)
                {
                    boneOrigin = new Vector2(X + _animationOffsetX - boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);
                }
                else
                    boneOrigin = new Vector2(X + _animationOffsetX + boneTransform.Position.X, Y + _animationOffsetY + boneTransform.Position.Y);

                float boneRotation = boneTransform.Rotation;
                if (isFlipped)
                    boneRotation = -boneTransform.Rotation;

                if (boneRotation < 0)
                    boneRotation += MathHelper.TwoPi;
                else if (boneRotation > MathHelper.TwoPi)
                    boneRotation -= MathHelper.TwoPi;

                Vector2 desiredGlobalPosition;
                if (isFlipped)
                    desiredGlobalPosition = GeomUtils.rotatePoint(new Vector2(boneOrigin.X - particle.AttachedOffset.X, boneOrigin.Y + particle.AttachedOffset.Y), boneOrigin, boneRotation);
                else
                    desiredGlobalPosition = GeomUtils.rotatePoint(boneOrigin + particle.AttachedOffset, boneOrigin, boneRotation);

                particle.X = desiredGlobalPosition.X;
                particle.Y = desiredGlobalPosition.Y;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The position on screen is the display position minus the camera, plus the map loop
            // offset and the animation offset; dead entities are not drawn at all.
            float dx = _map.DetermineEntityLoopOffsetX(this);

            //If not dead.
            if (!IsDead)
            {
                // Colour.White scaled by _alpha fades the whole skeleton uniformly; the scale is
                // fixed at 1.
                _animationPlayer.Draw(spriteBatch, new Vector2(dx + DisplayPos.X - screenGameFieldPosition.X + _animationOffsetX, DisplayPos.Y - screenGameFieldPosition.Y + _animationOffsetY), isFlipped, false, _rotation, Color.White * _alpha, new Vector2(1, 1), Matrix.Identity);
            }
        }

        /// <summary>
        /// Returns the global coordinates of specified bone.
        /// </summary>
        /// <param name="boneId"></param>
        /// <returns></returns>
        public Vector2 GetGlobalBoneOrigin(int boneId)
        {
            // boneId is an index into BoneTransformations, as returned by GetBoneTransformIndex.
            BoneTransformation boneTransform = _animationPlayer.BoneTransformations[boneId];
            Vector2 boneOrigin;

            // Here the bone's X offset is subtracted when not flipped and added when flipped.
            if (!isFlipped)
                boneOrigin = new Vector2(X - boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);
            else
                boneOrigin = new Vector2(X + boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);

            return boneOrigin;
        }

        /// <summary>
        /// The offset is measured along the world axes at attach time and is not rotated back by
        /// the bone's current rotation; UpdateAttachedParticlePositions rotates it by the bone's
        /// rotation every frame.
        /// </summary>
        public void AttachParticleToBone(CollisionParticle collisionParticle, Bone bone)
        {
            int boneId = _animationPlayer.GetBoneTransformIndex(bone.Name);
            BoneTransformation boneTransform = _animationPlayer.BoneTransformations[boneId];


            Vector2 boneOrigin;
            if (isFlipped)
                boneOrigin = new Vector2(X - boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);
            else
                boneOrigin = new Vector2(X + boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);

            Vector2 diffPos;
            // When flipped, X is stored as bone minus particle, so the update's boneOrigin.X −
            // offset.X gives back the same position.
            if (isFlipped)
                diffPos = new Vector2(boneOrigin.X - collisionParticle.X, collisionParticle.Y - boneOrigin.Y);
            else
                diffPos = new Vector2(collisionParticle.X - boneOrigin.X, collisionParticle.Y - boneOrigin.Y);

            collisionParticle.AttachedOffset = diffPos;

            _attachedParticles.Add(collisionParticle);
            // Dictionary.Add throws when the same particle is attached twice, after it has already
            // been added to _attachedParticles.
            _attachedParticleBoneDict.Add(collisionParticle, bone);
        }

        public void AttachDynamicEntityToBone(DynamicEntity dynamicEntity, Bone bone)
        {
            // The back reference is set before anything else, so the entity knows its parent even
            // if a later lookup throws.
            dynamicEntity._attachedToDynamicEntity = this;
            int boneId = _animationPlayer.GetBoneTransformIndex(bone.Name);
            BoneTransformation boneTransform = _animationPlayer.BoneTransformations[boneId];

            Vector2 boneOrigin;
            if (isFlipped)
                boneOrigin = new Vector2(X - boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);
            else
                boneOrigin = new Vector2(X + boneTransform.Position.X + _animationOffsetX, Y + boneTransform.Position.Y + _animationOffsetY);

            Vector2 diffPos;
            if (isFlipped)
                diffPos = new Vector2(boneOrigin.X - dynamicEntity.X, dynamicEntity.Y - boneOrigin.Y);
            else
                diffPos = new Vector2(dynamicEntity.X - boneOrigin.X, dynamicEntity.Y - boneOrigin.Y);

            dynamicEntity._diffPos = diffPos;

            // The angle difference lets the update methods restore the entity's own rotation
            // relative to the bone; when flipped, it is measured against the mirrored bone
            // rotation.
            if (isFlipped)
                dynamicEntity._diffAngle = MathHelper.PiOver2 - GeomUtils.diffAngleDeg(dynamicEntity._rotation, MathHelper.PiOver2 - boneTransform.Rotation);
            else
                dynamicEntity._diffAngle = GeomUtils.diffAngleDeg(dynamicEntity._rotation, boneTransform.Rotation);

            _attachedDynamicEntities.Add(dynamicEntity);
            _attachedDynamicEntityBoneDict.Add(dynamicEntity, bone);
        }

        /// <summary>
        /// Returns the first bone at point (if any). Null if not.
        /// </summary>
        /// <param name="globalPoint"></param>
        /// <returns></returns>
        public virtual Bone GetBoneAtPoint(Vector2 globalPoint)
        {
            // Bones are listed from the first keyframe of the current animation, while positions
            // come from the current pose transformations.
            Animation curAnimation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
            if (curAnimation != null)
            {
                Keyframe keyframe = curAnimation.Keyframes[0];
                if (keyframe != null)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        int textureIndex = bone.TextureIndex;
                        TextureEntry textureEntry = curAnimation.Textures[textureIndex];

                        //Transformation.
                        int boneTransformationIndex = _animationPlayer.GetBoneTransformIndex(bone.Name);
                        BoneTransformation boneTransformation = _animationPlayer.BoneTransformations[boneTransformationIndex];

                        TextureBounds textureBounds = textureEntry.TextureBounds;

                        // Translates the world point into the skeleton's space by removing the
                        // entity position and animation offset.
                        Vector2 preRot = new Vector2(globalPoint.X - X - _animationOffsetX, globalPoint.Y - Y - _animationOffsetY);
                        if (isFlipped)
                            preRot.X = -preRot.X;
                        // When both isFlipped and ReversedDirection are set, the two mirrorings
                        // cancel.
                        if (ReversedDirection)
                            preRot.X = -preRot.X;

                        // Moves the point into the bone's texture, so that (0, 0) is the top-left
                        // of the bone's sprite before rotation.
                        Vector2 testPos = new Vector2(preRot.X - boneTransformation.Position.X + textureBounds.Origin.X, preRot.Y - boneTransformation.Position.Y + textureBounds.Origin.Y);

                        // Rotating by the negative bone rotation about the texture origin undoes
                        // the pose rotation and gives pixel coordinates within the sprite.
                        Vector2 globalPos = GeomUtils.rotatePoint(testPos, textureBounds.Origin, -boneTransformation.Rotation);

                        // The bounds are exclusive at 0, so points on the sprite's top or left
                        // edge are not tested.
                        if (globalPos.X > 0 && globalPos.X < textureBounds.Location.Width
                            && globalPos.Y > 0 && globalPos.Y < textureBounds.Location.Height)
                        {
                            uint[] originTexture = new uint[1];
                            // GetData copies one pixel from the texture for each bone whose bounds
                            // contain the point.
                            textureEntry.Texture.GetData<uint>(0, new Rectangle((int)(textureBounds.Location.X + globalPos.X), (int)(textureBounds.Location.Y + globalPos.Y), 1, 1), originTexture, 0, 1);
                            // Unpacks the packed pixel with red in the lowest byte and alpha in
                            // the highest; the float Color constructor clamps each value to 0..1,
                            // so A is above zero exactly when the alpha byte is non-zero.
                            Color checkColor = new Color((float)(originTexture[0] & 0x000000FF), (float)((originTexture[0] & 0x0000FF00) >> 8), (float)((originTexture[0] & 0x00FF0000) >> 16), (float)((originTexture[0] & 0xFF000000) >> 24));
                            {
                                if (checkColor.A > 0)
                                {
                                    // Returns the first bone in keyframe order that has a visible
                                    // pixel at the point, so earlier bones win where sprites
                                    // overlap.
                                    return bone;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        public override bool IsPointColliding(int checkX, int checkY)
        {
            // Both branches return false, so point tests through this method never hit a rigged
            // entity; bone-level hits use GetBoneAtPoint.
            if (IsDead)
                return false;
            else
                return false;
        }

        /// <summary>
        /// Each animation goes into both the player and _animations; anything registered straight
        /// on the player is invisible to Hide and unHide.
        /// </summary>
        public void AddAnimation(string animationName, Animation animation)
        {
            _animationPlayer.AddAnimation(animationName, animation);
            _animations.Add(animation);
        }

        public virtual void StartAnimation(string animationName)
        {
            _animationPlayer.StartAnimation(animationName);
        }

        /// <summary>
        /// Empty hook that subclasses can override; the base does nothing.
        /// </summary>
        public virtual void EquipGraphic(string boneName, string equipmentName)
        {

        }

        /// <summary>
        /// Called when globally damaged. Can include combat info, point, ... Used for animation purposes etc.
        /// </summary>
        /// <param name="bone"></param>
        public virtual void DamagedBoneByMelee(LivingEntity entityDamager, MeleeWeapon meleeWeapon, IntPoint point, Bone bone)
        {
            // The base ignores the bone and damage point detail beyond forwarding to
            // DamagedByMelee; overrides can react per bone.
            DamagedByMelee(entityDamager, meleeWeapon, point);
        }

        /// <summary>
        /// Hide a specific bone from the player. (for example backarm when holding something).
        /// </summary>
        /// <param name="boneName"></param>
        public void Hide(string boneName)
        {
            Hide(boneName, _animationPlayer, _animations);
        }

        public void Hide(string boneName, AnimationPlayer animationPlayer, List<Animation> animations)
        {
            // The transform index is compared with each bone's SelfIndex, so a bone is hidden in
            // every keyframe of every listed animation where its index matches.
            int boneId = animationPlayer.GetBoneTransformIndex(boneName);
            foreach (Animation animation in animations)
            {
                foreach (Keyframe keyframe in animation.Keyframes)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        if (bone.SelfIndex == boneId)
                        {
                            bone.Hidden = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses Hide, but only for this entity's own player and animation list.
        /// </summary>
        public void unHide(string boneName)
        {
            int boneId = _animationPlayer.GetBoneTransformIndex(boneName);
            foreach (Animation animation in _animations)
            {
                foreach (Keyframe keyframe in animation.Keyframes)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        if (bone.SelfIndex == boneId)
                        {
                            bone.Hidden = false;
                        }
                    }
                }
            }
        }

        public override void Jump()
        {
            // Subtracting moves the entity upward, since Y grows downward on screen.
            _vel.Y -= _jumpHeight;
        }
    }
}
