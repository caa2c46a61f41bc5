/*
 * A living entity drawn from compiled sprite-sheet animations; it steps a frame counter while
 * moving sideways and carries other dynamic entities along with its rotation. A set of tile
 * helpers turns the current facing (_curDirection, 0 to 3) and the _isClockwise flag into the next
 * tile ahead, the tile for bending up or down around a corner, and the rotation and facing after
 * that bend, for subclasses that move from tile to tile. AttachDynamicEntity stores each rider's
 * offset and angle relative to the unrotated centre, and UpdateAttachedDynamicEntities reapplies
 * them after this entity moves or turns. IsPointColliding tests a world point against the alpha of
 * the current frame's pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Demina;
using SpaceGame.Utils;
using System.Xml.Linq;

namespace SpaceGame.Entities
{
    class SpriteAnimatedDynamicEntity : LivingEntity
    {
        #region variables
        /// <summary>
        /// Frame count and delay in milliseconds for the frame cycle in Update.
        /// </summary>
        protected int _numFrames;
        protected double _frameDelay;
        protected double _curTime;
        protected int _curFrame;

        /// <summary>
        /// Rotation in degrees; it is converted to radians wherever the geometry uses it.
        /// </summary>
        protected float _rotation;

        protected String _curCompiledSpriteAnimationName;

        /// <summary>
        /// Reverses the forward step and the turn direction in the tile helpers.
        /// </summary>
        protected bool _isClockwise;
        protected int _curDirection;

        // Values of _curDirection.
        protected const int RIGHT = 0;
        protected const int DOWN = 1;
        protected const int LEFT = 2;
        protected const int UP = 3;

        /// <summary>
        /// Keyed by animation name. _curCompiledSpriteAnimationName must be a key here before
        /// IsPointColliding runs, because that method indexes the dictionary directly.
        /// </summary>
        protected Dictionary<String, CompiledSpriteAnimation> _compiledSpriteAnimations = new Dictionary<string, CompiledSpriteAnimation>();
        #endregion

        public SpriteAnimatedDynamicEntity(float x, float y, int width, int height, int numFrames, double frameDelay)
            : base(x, y, width, height)
        {
            _numFrames = numFrames;
            _frameDelay = frameDelay;
            _curTime = 0;
            _curFrame = 0;
        }


        public override void Update(GameTime gameTime, Map map)
        {
            base.Update(gameTime, map);
            // Frames advance only while horizontal speed exceeds 0.5 in either direction. Example:
            // with a 100 ms delay and 4 frames, the frame goes 0, 1, 2, 3, 0, one step per 100 ms.
            // Any time past the delay is dropped when _curTime resets to 0.
            if (_vel.X > .5 || _vel.X < -.5) //if spinning
            {
                _curTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_curTime >= _frameDelay)
                {
                    _curTime = 0;
                    _curFrame++;
                    if (_curFrame >= _numFrames)
                    {
                        _curFrame = 0;
                    }
                }
            }
        }

        //returns the tile that is right in front of this entity
        protected IntPoint getForwardTile(IntPoint tile)
        {
            // Moves one tile along the facing, and clockwise reverses the step. Example: facing
            // right (0) at (5,5) gives (6,5), or (4,5) when clockwise. Any other direction value
            // returns the tile unchanged.
            int newTileX = tile.X;
            int newTileY = tile.Y;

            if (_curDirection == 0) //right
            {
                if (_isClockwise) //clockwise
                {
                    newTileX = tile.X - 1;
                }
                else //normal
                {
                    newTileX = tile.X + 1;
                }
            }
            else if (_curDirection == 1) //down
            {
                if (_isClockwise) //clockwise
                {
                    newTileY = tile.Y - 1;
                }
                else //normal
                {
                    newTileY = tile.Y + 1;
                }
            }
            else if (_curDirection == 2) //left
            {
                if (_isClockwise) //clockwise
                {
                    newTileX = tile.X + 1;
                }
                else //normal
                {
                    newTileX = tile.X - 1;
                }
            }
            else if (_curDirection == 3) //up
            {
                if (_isClockwise) //clockwise
                {
                    newTileY = tile.Y + 1;
                }
                else //normal
                {
                    newTileY = tile.Y - 1;
                }
            }
            return new IntPoint(newTileX, newTileY);
        }

        //returns the tile that is right in front and slightly up from this entity
        protected IntPoint getCurveUpTile(IntPoint tile)
        {
            int newTileX = tile.X;
            int newTileY = tile.Y;

            // The offset is a quarter turn from the facing and is the same for both windings:
            // right gives y-1, down x+1, left y+1 and up x-1.
            if (_curDirection == 0) //right
            {
                newTileY = tile.Y - 1;
            }
            else if (_curDirection == 1) //down
            {
                newTileX = tile.X + 1;
            }
            else if (_curDirection == 2) //left
            {
                newTileY = tile.Y + 1;
            }
            else if (_curDirection == 3) //up
            {
                newTileX = tile.X - 1;
            }
            return new IntPoint(newTileX, newTileY);
        }

        //returns the rotation of the entity after curving up
        protected float getCurveUpRotation()
        {
            // Rotations are in degrees. In normal winding, right curving up gives 270, and
            // clockwise winding uses its own table. Unknown directions fall through to 0.
            if (_isClockwise) //clockwise
            {
                if (_curDirection == 0) //right
                {
                    return 90f;
                }
                else if (_curDirection == 1) //down
                {
                    return 180f;
                }
                else if (_curDirection == 2) //left
                {
                    return 270f;
                }
                else if (_curDirection == 3) //up
                {
                    return 0f;
                }
            }
            else //normal
            {
                if (_curDirection == 0) //right
                {
                    return 270f;
                }
                else if (_curDirection == 1) //down
                {
                    return 0f;
                }
                else if (_curDirection == 2) //left
                {
                    return 90f;
                }
                else if (_curDirection == 3) //up
                {
                    return 180f;
                }
            }
            return 0f;
        }

        //returns the direction of the entity after curving up
        protected int getCurveUpDirection()
        {
            // Clockwise winding gives (dir + 1) % 4, e.g. right to down, and normal winding gives
            // (dir + 3) % 4, e.g. right to up. An out-of-range direction returns 0.
            if (_isClockwise) //clockwise
            {
                if (_curDirection == 0) // right -> down
                {
                    return 1;
                }
                else if (_curDirection == 1) // down -> left
                {
                    return 2;
                }
                else if (_curDirection == 2) // left -> up
                {
                    return 3;
                }
                else if (_curDirection == 3) // up -> right
                {
                    return 0;
                }
            }
            else //normal
            {
                if (_curDirection == 0) // right -> up
                {
                    return 3;
                }
                else if (_curDirection == 1) // down -> right
                {
                    return 0;
                }
                else if (_curDirection == 2) // left -> down
                {
                    return 1;
                }
                else if (_curDirection == 3) // up -> left
                {
                    return 2;
                }
            }
            return 0;
        }

        //returns the tile that is right in front and slightly down from this entity
        protected IntPoint getCurveDownTile(IntPoint tile)
        {
            int newTileX = tile.X;
            int newTileY = tile.Y;

            // The opposite side from getCurveUpTile: right gives y+1, down x-1, left y-1 and up
            // x+1.
            if (_curDirection == 0) //right
            {
                newTileY = tile.Y + 1;
            }
            else if (_curDirection == 1) //down
            {
                newTileX = tile.X - 1;
            }
            else if (_curDirection == 2) //left
            {
                newTileY = tile.Y - 1;
            }
            else if (_curDirection == 3) //up
            {
                newTileX = tile.X + 1;
            }

            return new IntPoint(newTileX, newTileY);
        }

        //returns the rotation of the entity after curving down
        protected float getCurveDownRotation()
        {
            // Each value is 180 degrees from getCurveUpRotation for the same state; e.g. normal
            // right gives 90 here against 270 there.
            if (_isClockwise) //clockwise
            {
                if (_curDirection == 0) //right
                {
                    return 270f;
                }
                else if (_curDirection == 1) //down
                {
                    return 0f;
                }
                else if (_curDirection == 2) //left
                {
                    return 90f;
                }
                else if (_curDirection == 3) //up
                {
                    return 180f;
                }
            }
            else //normal
            {
                if (_curDirection == 0) //right
                {
                    return 90f;
                }
                else if (_curDirection == 1) //down
                {
                    return 180f;
                }
                else if (_curDirection == 2) //left
                {
                    return 270f;
                }
                else if (_curDirection == 3) //up
                {
                    return 0f;
                }
            }
            return 0f;
        }

        //returns the direction of the entity after curving down
        protected int getCurveDownDirection()
        {
            // The reverse of getCurveUpDirection: normal winding is (dir + 1) % 4 and clockwise is
            // (dir + 3) % 4.
            if (_isClockwise) //clockwise
            {
                if (_curDirection == 0) // right -> up
                {
                    return 3;
                }
                else if (_curDirection == 1) // down -> right
                {
                    return 0;
                }
                else if (_curDirection == 2) // left -> down
                {
                    return 1;
                }
                else if (_curDirection == 3) // up -> left
                {
                    return 2;
                }
            }
            else //normal
            {
                if (_curDirection == 0) // right -> down
                {
                    return 1;
                }
                else if (_curDirection == 1) // down -> left
                {
                    return 2;
                }
                else if (_curDirection == 2) // left -> up
                {
                    return 3;
                }
                else if (_curDirection == 3) // up -> right
                {
                    return 0;
                }
            }
            return 0;
        }

        //attaches a dynamic entity to this one
        //NOTE: only attaches the entity so that it moves with this one, but it 
        //does not tell the other entity to attach to this one, for that, use the 
        //DynamicEntity.AttachEntity function
        public void AttachDynamicEntity(DynamicEntity dynamicEntity)
        {
            // The rider's position is rotated back by this entity's rotation about its centre, so
            // the stored offset lies in the unrotated frame. When flipped, the X offset is
            // mirrored so UpdateAttachedDynamicEntities can undo it. Example: with centre (50,50)
            // and no rotation, a rider at (60,40) gets offset (10,-10), or (-10,-10) when flipped.
            Vector2 center = new Vector2(X + Width * 0.5f, Y + Height * 0.5f);
            Vector2 unrotatedPos = GeomUtils.rotatePoint(new Vector2(dynamicEntity.X, dynamicEntity.Y), center, -(float)GeomUtils.DegreeToRadian(_rotation));
            Vector2 diffPos;
            if (isFlipped) //clockwise
            {
                diffPos = new Vector2(center.X - unrotatedPos.X, unrotatedPos.Y - center.Y);
            }
            else
            {
                diffPos = new Vector2(unrotatedPos.X - center.X, unrotatedPos.Y - center.Y);
            }

            dynamicEntity._diffPos = diffPos;

            // Stores the rider's rotation relative to this one, to be added back on each update.
            // When flipped, it is taken against PiOver2 minus this rotation and then subtracted
            // from PiOver2.
            if (isFlipped) //clockwise
            {
                dynamicEntity._diffAngle = (float)(MathHelper.PiOver2 - GeomUtils.diffAngleDeg(dynamicEntity._rotation, MathHelper.PiOver2 - (float)GeomUtils.DegreeToRadian(_rotation)));
            }
            else //normal
            {
                dynamicEntity._diffAngle = (float)GeomUtils.diffAngleDeg(dynamicEntity._rotation, (float)GeomUtils.DegreeToRadian(_rotation));
            }

            // Only this side of the link is set up here, plus the rider's back-reference.
            _attachedDynamicEntities.Add(dynamicEntity);
            dynamicEntity._attachedToDynamicEntity = this;
        }

        //makes the attached dynamic entities continue to move with this
        public override void UpdateAttachedDynamicEntities()
        {
            // Rebuilds each rider's position from its stored offset, mirroring X when flipped,
            // then rotates it about the centre. Example: offset (10,-10), centre (50,50) and
            // rotation 0 give (60,40), matching the attach example.
            Vector2 center = new Vector2(X + Width * 0.5f, Y + Height * 0.5f);
            float rot = (float)GeomUtils.DegreeToRadian(_rotation);
            foreach (DynamicEntity dynamicEntity in _attachedDynamicEntities)
            {
                Vector2 posPreRot;
                if (isFlipped) //clockwise
                {
                    posPreRot = new Vector2(center.X - dynamicEntity._diffPos.X, center.Y + dynamicEntity._diffPos.Y);
                }
                else
                {
                    posPreRot = new Vector2(center.X + dynamicEntity._diffPos.X, center.Y + dynamicEntity._diffPos.Y);
                }

                Vector2 finalPos;
                if (isFlipped) //clockwise
                {
                    finalPos = GeomUtils.rotatePoint(posPreRot, center, rot);
                }
                else
                {
                    finalPos = GeomUtils.rotatePoint(posPreRot, center, rot);
                }

                dynamicEntity.X = finalPos.X;
                dynamicEntity.Y = finalPos.Y;

                // The rider's rotation and display rotation are set together; flipped riders use
                // Pi minus the combined angle so they stay mirrored.
                if (isFlipped) //clockwise
                {
                    dynamicEntity._rotation = (float)(MathHelper.Pi - (-rot + dynamicEntity._diffAngle));
                    dynamicEntity._displayRot = dynamicEntity._rotation;
                }
                else
                {
                    dynamicEntity._rotation = (float)(rot + dynamicEntity._diffAngle);
                    dynamicEntity._displayRot = dynamicEntity._rotation;
                }
            }
        }

        //checks if this object at a given point is pixel perfect
        public override bool IsPointColliding(int checkX, int checkY)
        {
            //if it is dying, no collision and return immediately
            if (Dying)
            {
                return false;
            }

            // The point is rotated back into the entity's unrotated frame and shifted so that
            // (0,0) is the sprite's top-left pixel.
            float rot = (float)GeomUtils.DegreeToRadian(_rotation);

            Vector2 rotationPoints = new Vector2(Width / 2, Height / 2);

            Vector2 center = new Vector2(rotationPoints.X + X, rotationPoints.Y + Y);

            //rotates according to the origin of this object
            Vector2 rotatedCheck = GeomUtils.rotatePoint(new Vector2(checkX, checkY), center, -rot);
            Vector2 diff = new Vector2(rotatedCheck.X - center.X, rotatedCheck.Y - center.Y);

            // Example: an entity at (100,100), 32x32, with rotation 0 maps the point (110,120) to
            // texture point (10,20).
            Vector2 texturePoint = new Vector2(diff.X + Width / 2, diff.Y + Height / 2);


            CompiledSpriteAnimation compiledSpriteAnimation = _compiledSpriteAnimations[_curCompiledSpriteAnimationName];
            Rectangle curFrameBounds = compiledSpriteAnimation.GetCurrentFrameBounds();

            //if outside of texture rectangle, return right away, nothing to do with pixel perfect collisions
            if (texturePoint.X < 0 || texturePoint.X >= Width || texturePoint.Y < 0 || texturePoint.Y >= Height)
            {
                return false;
            }
            else if (isFlipped) //clockwise
            {
                texturePoint.X = Width - 1 - (float)Math.Floor(texturePoint.X);
            }

            //otherwise, begin pixel perfect checking
            uint[] data = new uint[1];
            compiledSpriteAnimation.Texture.GetData<uint>(0, new Rectangle((int)(texturePoint.X + curFrameBounds.X), (int)(texturePoint.Y + curFrameBounds.Y), 1, 1), data, 0, 1);
            // The top byte of the packed value is taken as alpha. Color's float constructor clamps
            // to 0..1, so any nonzero alpha byte gives col.A above 0, and any partly visible pixel
            // collides.
            var col = new Color((float)(data[0] & 0xFF),
                                (float)((data[0] & 0xFF00) >> 8),
                                (float)((data[0] & 0xFF0000) >> 16),
                                (float)((data[0] & 0xFF000000) >> 24));
            if (col.A > 0)
            {
                return true;
            }

            return false;
        }
    }
}
