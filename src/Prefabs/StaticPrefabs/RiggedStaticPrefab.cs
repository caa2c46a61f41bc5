/*
 * Static prefab drawn and hit-tested through a skeletal animation player. Update advances the
 * animation before the base update. One Draw overload renders the prefab in the world inside its
 * own sprite batch, with optional scissor clipping. The other draws the whole rig at a given
 * screen point with a tint. Hit testing maps a world point into each bone's texture space, undoing
 * the bone's translation and rotation, and then reads that texel back from the texture. A point
 * counts as a hit only where the sprite is opaque.
 */
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demina;
using SpaceGame.Utils;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    class RiggedStaticPrefab : StaticPrefab
    {
        /// <summary>
        /// The constructor subscribes to keyframe events on the player it creates; a player
        /// assigned later through the property lacks that subscription.
        /// </summary>
        protected AnimationPlayer _animationPlayer;

        public RiggedStaticPrefab(string prefabName, int[,] tileData)
            : base(prefabName, tileData)
        {
            AnimationPlayer = new AnimationPlayer();
            // Routes keyframe trigger events raised by the player to KeyframeTriggerEvent.
            AnimationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(KeyframeTriggerEvent);
        }

        #region override functions
        /// <summary>
        /// Advances the animation first so the bone transforms are current before the base update
        /// runs.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            _animationPlayer.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
            // Opens its own batch in immediate mode with the scissor rasterizer state, so clipping
            // from HandleScissorRect applies to the draw that follows; the caller must not already
            // have this batch open.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, _scissorRasterizerState, null, transformMatrix);
            // Saved before clipping so it can be restored afterwards and later draws are not
            // clipped.
            Rectangle oldScissorRect = spriteBatch.GraphicsDevice.ScissorRectangle;

            if (_cutOutBounds)
            {
                HandleScissorRect(spriteBatch, screenGameFieldPosition);
            }
            // E.g. position (500,300), screen offset (400,200) and animation offset (0,-16) draw
            // the rig at (100,84).
            _animationPlayer.Draw(ref spriteBatch, Color.White, new Vector2(Position.X - screenGameFieldPosition.X + _animationOffset.X, Position.Y - screenGameFieldPosition.Y + _animationOffset.Y));

            if (_cutOutBounds)
            {
                spriteBatch.GraphicsDevice.ScissorRectangle = oldScissorRect;
            }
            spriteBatch.End();
        }

        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
            // Deferred mode with no scissor state: this overload draws the whole rig unclipped, at
            // a caller-given screen point and tint.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            _animationPlayer.Draw(ref spriteBatch, color, new Vector2(screenX + _animationOffset.X, screenY + _animationOffset.Y));
            spriteBatch.End();
        }

        /// <summary>
        /// Only the first keyframe's bone list is tested, but the positions and rotations come from
        /// the player's current bone transforms.
        /// </summary>
        public override bool IsAtPoint(Vector2 globalPoint)
        {
            if (_animationPlayer.CurrentAnimation != null)
            {
                Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
                Keyframe keyframe = animation.Keyframes[0];
                if (keyframe != null)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        int textureIndex = bone.TextureIndex;
                        TextureEntry textureEntry = animation.Textures[textureIndex];

                        int transformIndex = _animationPlayer.GetBoneTransformIndex(bone.Name);
                        BoneTransformation boneTransform = _animationPlayer.BoneTransformations[transformIndex];

                        TextureBounds texBounds = textureEntry.TextureBounds;
                        // World to rig-local: subtract prefab position and animation offset. The
                        // next line moves into texture space by subtracting the bone position and
                        // adding the texture origin.
                        Vector2 newVec = new Vector2(globalPoint.X - this.X - _animationOffset.X, globalPoint.Y - this.Y - _animationOffset.Y);
                        Vector2 localPoint = new Vector2(newVec.X - boneTransform.Position.X + texBounds.Origin.X, newVec.Y - boneTransform.Position.Y + texBounds.Origin.Y);
                        // Rotating by minus the bone rotation around the origin undoes the bone's
                        // turn; e.g. a point exactly at the bone position maps to the origin,
                        // which rotation leaves unchanged.
                        Vector2 rotLocalPoint = GeomUtils.rotatePoint(localPoint, texBounds.Origin, -boneTransform.Rotation);

                        // Strict bounds, so a point exactly on the rectangle's first row or column
                        // does not count.
                        if (rotLocalPoint.X > 0 && rotLocalPoint.X < texBounds.Location.Width && rotLocalPoint.Y > 0 && rotLocalPoint.Y < texBounds.Location.Height)
                        {
                            uint[] ptA = new uint[1];
                            // Reads back one texel from the texture at the sprite rectangle's
                            // corner plus the local offset; this happens once per bone whose
                            // rectangle contains the point.
                            textureEntry.Texture.GetData<uint>(0, new Rectangle((int)(texBounds.Location.X + rotLocalPoint.X), (int)(texBounds.Location.Y + rotLocalPoint.Y), 1, 1), ptA, 0, 1);
                            // Unpacks the uint with red in the lowest byte and alpha in the
                            // highest; only alpha is used below.
                            Color tempColor = new Color((int)(ptA[0] & 0x000000FF), (int)((ptA[0] & 0x0000FF00) >> 8), (int)((ptA[0] & 0x00FF0000) >> 16), (int)((ptA[0] & 0xFF000000) >> 24));

                            // Transparent texels are ignored, so hits follow the drawn shape
                            // rather than the sprite rectangle.
                            if (tempColor.A > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same mapping as IsAtPoint, but returns the first bone, in keyframe order, whose opaque
        /// texel covers the point, or null. Where sprites overlap, the earlier bone wins.
        /// </summary>
        public Bone GetBoneAtPoint(Vector2 globalPoint)
        {
            Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
            if (animation != null)
            {
                Keyframe keyframe = animation.Keyframes[0];
                if (keyframe != null)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        int textureIndex = bone.TextureIndex;
                        TextureEntry textureEntry = animation.Textures[textureIndex];

                        int transformIndex = _animationPlayer.GetBoneTransformIndex(bone.Name);
                        BoneTransformation boneTransform = _animationPlayer.BoneTransformations[transformIndex];

                        TextureBounds texBounds = textureEntry.TextureBounds;
                        Vector2 newVec = new Vector2(globalPoint.X - this.X - _animationOffset.X, globalPoint.Y - this.Y - _animationOffset.Y);
                        Vector2 localPoint = new Vector2(newVec.X - boneTransform.Position.X + texBounds.Origin.X, newVec.Y - boneTransform.Position.Y + texBounds.Origin.Y);
                        Vector2 rotLocalPoint = GeomUtils.rotatePoint(localPoint, texBounds.Origin, -boneTransform.Rotation);

                        if (rotLocalPoint.X > 0 && rotLocalPoint.X < texBounds.Location.Width && rotLocalPoint.Y > 0 && rotLocalPoint.Y < texBounds.Location.Height)
                        {
                            uint[] ptA = new uint[1];
                            textureEntry.Texture.GetData<uint>(0, new Rectangle((int)(texBounds.Location.X + rotLocalPoint.X), (int)(texBounds.Location.Y + rotLocalPoint.Y), 1, 1), ptA, 0, 1);
                            Color tempColor = new Color((int)(ptA[0] & 0x000000FF), (int)((ptA[0] & 0x0000FF00) >> 8), (int)((ptA[0] & 0x00FF0000) >> 16), (int)((ptA[0] & 0xFF000000) >> 24));

                            if (tempColor.A > 0)
                            {
                                return bone;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region properties
        public AnimationPlayer AnimationPlayer
        {
            get { return _animationPlayer; }
            set { _animationPlayer = value; }
        }
        #endregion
    }
}
