/*
 * Drives a tile-map enemy that, after landing on a solid tile below it, clings to solid tiles and
 * follows their outline. Each Update while attached probes a point just past its body ahead and
 * one to the side, then issues a MoveToPointStatic toward the next tile centre; _curving blocks
 * new choices until ReachedDestination clears it. The tile it touches is kept in
 * _lastAttachedTile, and once that tile turns walkable the mob lets go. Its sprite rotation eases
 * toward _destRot every tick, and its movement state travels over the network in a fixed field
 * order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;

namespace SpaceGame.Entities.Enemies
{
    class CrawlMob : SpriteAnimatedDynamicEntity
    {
    string _spriteSheetPath = "Animations/Mobs/Crawler/crawler_spritesheet";
        protected Texture2D _spriteSheet;
        Vector2 _destLoc;
        /// <summary>
        /// Target angle in degrees that Update turns _rotation toward; 0 is the orientation set on
        /// landing and on letting go.
        /// </summary>
        protected float _destRot = 0f;
        protected List<Vector2> _drawPoints = new List<Vector2>();

        /// <summary>
        /// While true, the attached branch of Update returns before choosing any new move.
        /// </summary>
        public bool _deployed;
        /// <summary>
        /// True while a move issued by MoveToPointStatic is under way; it starts true, so nothing
        /// is chosen before the first bottom collision clears it.
        /// </summary>
        protected bool _curving = true;
        protected float _rotationSpeed = 50.0f;

        /// <summary>
        /// -1 means none; Disrupt resets it to -1, and the value is sent in the network state.
        /// </summary>
        protected int _stuckDirection = -1;
        /// <summary>
        /// Milliseconds left during which the attached branch of Update is skipped; Disrupt sets it
        /// to 1000.
        /// </summary>
        int _disruptTime = 0;
        protected int _dyingTime = 0;
        protected byte _lightThreshhold = 128;

        protected Texture2D _visibleCollisionThing;
        protected int _animatingTime;

    public CrawlMob(int width, int height, int numFrames, float frameDelay)
      : base(0, 0, width, height, numFrames, frameDelay)
    {
      _spriteSheet = ContentHandler.GetTexture(_spriteSheetPath);
      this.isMoving = false;
      // NextDouble is in [0, 1), so the speed lies in [0.1, 1.1); it is also kept as
      // _initialSpeed, the value Crawler recovers toward after deploying.
      this.Speed = this._initialSpeed = (float)(MathUtils.random.NextDouble() * 1.0 + 0.1);
      _destLoc = new Vector2(this.X + this.Width / 2f, this.Y + this.Height / 2f);

      //light sensitivity, ranges from 64 to 159
      this._lightThreshhold = (byte)MathUtils.random.Next(64, 160);

      //determines the initial rotational direction
      if (MathUtils.random.NextDouble() < 0.5)
        _isClockwise = true;
      else
      {
        _isClockwise = false;
      }
    }

    /// <summary>
    /// Zeroes velocity and resets the movement state when death begins; from then on Update returns
    /// right after the base update.
    /// </summary>
    protected override void StartDeath()
    {
      base.StartDeath();
      Dying = true;

      VelX = 0;
      VelY = 0;
      MovementState = MOVEMENT_STATE_NORMAL;
    }

    public override void Disrupt()
    {
      if (_stuckDirection == 3)
      {
        _vel.X -= 1;
      }
      else if (_stuckDirection == 1)
      {
        _vel.X += 1;
      }

      _vel.X = 0;
      _vel.Y = 0;
      _stuckDirection = -1;
      // For the next 1000 ms Update skips the attached branch, although _isStuck is left
      // unchanged.
      _disruptTime = 1000;
      MovementState = MOVEMENT_STATE_NORMAL;
    }

    /// <summary>
    /// Set by Collided when the tile under the centre is solid, and cleared in Update once
    /// _lastAttachedTile turns walkable.
    /// </summary>
    protected bool _isStuck = false;
    /// <summary>
    /// The solid tile currently held on to, or null; Update polls it every tick, attached or not.
    /// </summary>
    IntPoint _lastAttachedTile = null;

        protected float _initialSpeed;

        

        public override void Update(GameTime gameTime, Map map)
        {
            // The animation advances before the death check, so a death animation keeps playing
            // after movement logic stops.
            _compiledSpriteAnimations[_curCompiledSpriteAnimationName].Update(gameTime);

            base.Update(gameTime, map);
            if (Dying || IsDead)
                return;

            if (_disruptTime > 0)
            {
                _disruptTime -= gameTime.ElapsedGameTime.Milliseconds;
            }

            if (_isStuck && _disruptTime <= 0)
            {
                this.isMoving = false;

                if (_deployed)
                    return;

                Vector2 curLoc = new Vector2(this.X + this.Width / 2f, this.Y + this.Height / 2f);
                // Tile holding the centre, by floor division: with 32-pixel tiles a centre at (70,
                // 40) lies in tile (2, 1).
                IntPoint curTile = new IntPoint((int)Math.Floor(curLoc.X / (double)Map.TILE_WIDTH), (int)Math.Floor(curLoc.Y / (double)Map.TILE_HEIGHT));

                // Two probes sit half the width plus one pixel from the centre, just outside the
                // body: one along _destRot - 180 degrees, and one perpendicular to it, on the side
                // chosen by _isClockwise.
                Vector2 forwardVec = GeomUtils.angleDegToVector(_destRot - 180);
                Vector2 curveVec = GeomUtils.angleDegToVector(_destRot + 90);

                Vector2 forwardLoc = curLoc + forwardVec * ((Width / 2) + 1);
                Vector2 curveLeft;
                if (_isClockwise)
                    curveLeft = curLoc - curveVec * ((Width / 2) + 1);
                else
                    curveLeft = curLoc + curveVec * ((Width / 2) + 1);


                IntPoint forwardTile = new IntPoint((int)Math.Floor(forwardLoc.X / (double)Map.TILE_WIDTH), (int)Math.Floor(forwardLoc.Y / (double)Map.TILE_HEIGHT));
                IntPoint curveLeftTile = new IntPoint((int)Math.Floor(curveLeft.X / (double)Map.TILE_WIDTH), (int)Math.Floor(curveLeft.Y / (double)Map.TILE_HEIGHT));

                // Three cases: the first probe solid and the side probe open continues straight
                // via getForwardTile; both solid takes the curve-up helpers; the first probe open
                // takes the curve-down helpers. Each issues a move only when _curving is false, so
                // a move in progress is never replaced.
                if (!map.IsTileWalkable(forwardTile.X, forwardTile.Y))
                {
                    //木

                    if (map.IsTileWalkable(curveLeftTile.X, curveLeftTile.Y))
                    {
                        if (!_curving)
                        {
                            IntPoint nextTile = getForwardTile(curTile);
                            MoveToPointStatic(new Vector2(nextTile.X * Map.TILE_WIDTH + (Map.TILE_WIDTH / 2), nextTile.Y * Map.TILE_HEIGHT + (Map.TILE_HEIGHT / 2)));
                        }
                    }
                    else
                    {
                        //コ
                        if (!_curving)
                        {
                            IntPoint nextTile = getCurveUpTile(curTile);

                            float destRot = getCurveUpRotation();

                            _curDirection = getCurveUpDirection();

                            // If the curve-up target is itself solid, it is shifted one tile
                            // sideways according to _curDirection and winding; for instance
                            // clockwise with DOWN adds 1 to X, and counter-clockwise negates every
                            // shift.
                            if (!map.IsTileWalkable(nextTile.X, nextTile.Y))
                            {
                                if (_isClockwise)
                                {
                                    if (_curDirection == DOWN)
                                    {
                                        nextTile.X++;
                                    }
                                    else if (_curDirection == LEFT)
                                    {
                                        nextTile.Y++;
                                    }
                                    else if (_curDirection == UP)
                                    {
                                        nextTile.X--;
                                    }
                                    else if (_curDirection == RIGHT)
                                    {
                                        nextTile.Y--;
                                    }
                                }
                                else
                                {
                                    if (_curDirection == DOWN)
                                    {
                                        nextTile.X--;
                                    }
                                    else if (_curDirection == LEFT)
                                    {
                                        nextTile.Y--;
                                    }
                                    else if (_curDirection == UP)
                                    {
                                        nextTile.X++;
                                    }
                                    else if (_curDirection == RIGHT)
                                    {
                                        nextTile.Y++;
                                    }

                                }
                            }

                            // Target is the pixel centre of nextTile, tile index times 32 plus 16.
                            MoveToPointStatic(new Vector2(nextTile.X * 32 + 16, nextTile.Y * 32 + 16));
                            _destRot = destRot;
                            // Setting _curving stops further choices until ReachedDestination
                            // clears it.
                            _curving = true;
                        }
                    }
                }
                else
                {
                    //つ

                    if (!_curving)
                    {
                        IntPoint nextTile = getCurveDownTile(curTile);

                        float destRot = getCurveDownRotation();

                        int destDirection = getCurveDownDirection();

                        MoveToPointStatic(new Vector2(nextTile.X * 32 + 16, nextTile.Y * 32 + 16));
                        _destRot = destRot;
                        _curDirection = destDirection;
                        _curving = true;
                    }

                }

                // The tile one step from the centre tile in _curDirection is recorded as
                // _lastAttachedTile whenever it is solid; a _curDirection other than the four
                // constants records nothing.
                IntPoint curStuckPoint = null;
                if (_curDirection == DOWN)
                {
                    curStuckPoint = new IntPoint(curTile.X, curTile.Y + 1);
                }
                else if (_curDirection == LEFT)
                {
                    curStuckPoint = new IntPoint(curTile.X - 1, curTile.Y);
                }
                else if (_curDirection == UP)
                {
                    curStuckPoint = new IntPoint(curTile.X, curTile.Y - 1);
                }
                else if (_curDirection == RIGHT)
                {
                    curStuckPoint = new IntPoint(curTile.X + 1, curTile.Y);
                }

                if (curStuckPoint != null)
                {
                    if (!map.IsTileWalkable(curStuckPoint.X, curStuckPoint.Y))
                        _lastAttachedTile = curStuckPoint;
                }
            }

            // This check runs attached or not: once the held tile is walkable, the mob is set back
            // to normal movement, with _curDirection DOWN, rotation target 0 and no vertical
            // velocity.
            if (_lastAttachedTile != null)
            {
                if (map.IsTileWalkable(_lastAttachedTile.X, _lastAttachedTile.Y))
                {
                    //can move once again
                    _isStuck = false;
                    this.MovementState = MOVEMENT_STATE_NORMAL;

                    _curDirection = DOWN;
                    _destRot = 0;
                    VelY = 0;
                    _lastAttachedTile = null;
                }
            }

            if (_rotation != _destRot)
            {
                float rotDiff = GeomUtils.diffAngleDeg(_rotation, _destRot);

                // Step in degrees per tick is Speed divided by the tick length in ms, times
                // _rotationSpeed, e.g. 0.5 / 16 * 50 ≈ 1.56; within one step of the target it
                // snaps so it cannot overshoot back and forth.
                float rotStep = this.Speed / gameTime.ElapsedGameTime.Milliseconds * _rotationSpeed;

                if (Math.Abs(rotDiff) <= rotStep)
                    _rotation = _destRot;
                else
                {
                    // A negative difference from diffAngleDeg turns the angle up, a positive one
                    // turns it down.
                    if (rotDiff < 0)
                        _rotation += rotStep;
                    else
                        _rotation -= rotStep;
                }
            }
        }

        /// <summary>
        /// Clearing _curving lets the next Update pick the next tile move.
        /// </summary>
        protected override void ReachedDestination()
        {
            _curving = false;
            base.ReachedDestination();
        }

        /// <summary>
        /// Only a bottom collision is handled: it resets to floor orientation and stops. If the
        /// tile under the centre is walkable the mob starts moving, with Direction -1 when
        /// clockwise and 1 otherwise; if it is solid the mob attaches to it.
        /// </summary>
        public override void Collided(string sideName, Map map)
        {
            if (Dying || IsDead) return;

            if (sideName == "bottom")
            {
                _curDirection = DOWN;
                _destRot = 0;

                _curving = false;

                this.VelX = 0;
                this.VelY = 0;

                IntPoint curTile = new IntPoint((int)Math.Floor((this.X + this.Width / 2f) / 32f), (int)Math.Floor((this.Y + this.Height / 2f)) / 32);

                if (map.IsTileWalkable(curTile.X, curTile.Y + 1))
                {
                    this.isMoving = true;

                    if (_isClockwise)
                        Direction = -1;
                    else
                        Direction = 1;
                }
                else
                {
                    _isStuck = true;
                    _lastAttachedTile = new IntPoint(curTile.X, curTile.Y + 1);
                }
            }
        }

        /// <summary>
        /// isFlipped is set from the winding before the base test, matching the flip Draw uses.
        /// </summary>
        public override bool IsPointColliding(int checkX, int checkY)
        {
            if (!_isClockwise)
                isFlipped = true;
            else
                isFlipped = false;

            return base.IsPointColliding(checkX, checkY);
        }

        /// <summary>
        /// Draws the current frame centred on the entity box, rotated about the frame centre by
        /// _rotation converted to radians, and mirrored horizontally for counter-clockwise mobs.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            CompiledSpriteAnimation ani = _compiledSpriteAnimations[_curCompiledSpriteAnimationName];
            var spriteframe = ani.GetCurrentFrameBounds();

            // Integer halves of the frame size, e.g. (16, 16) for a 32 by 32 frame, used as the
            // rotation origin.
            Vector2 speedFrameOriginOffset = new Vector2(spriteframe.Width / 2, spriteframe.Height / 2);



            if (!_isClockwise)
                isFlipped = true;
            else
                isFlipped = false;

            Color curSpriteColor = Color.White;

            float curSpriteRotation = (float)GeomUtils.DegreeToRadian(_rotation);
            if (isFlipped)
            {
                spriteBatch.Draw(ani.Texture,
                    new Vector2(DisplayPos.X - screenGameFieldPosition.X + this.Width / 2, DisplayPos.Y - screenGameFieldPosition.Y + this.Height / 2),
                    ani.GetCurrentFrameBounds(),
                    curSpriteColor,
                    curSpriteRotation,
                    speedFrameOriginOffset,
                    1,
                    SpriteEffects.FlipHorizontally,
                    0);
            }
            else
            {
                spriteBatch.Draw(ani.Texture,
                    new Vector2(DisplayPos.X - screenGameFieldPosition.X + this.Width / 2, DisplayPos.Y - screenGameFieldPosition.Y + this.Height / 2),
                    ani.GetCurrentFrameBounds(),
                    curSpriteColor,
                    curSpriteRotation,
                    speedFrameOriginOffset,
                    1,
                    SpriteEffects.None,
                    0);
            }
        }


        /// <summary>
        /// Writes eleven values in a fixed order that NetworkDeserializeState reads back one for
        /// one; a change to either side must be made to both.
        /// </summary>
        public override void NetworkSerializeState(NetOutgoingMessage outmsg)
        {
            outmsg.Write(this.X);
            outmsg.Write(this.Y);
            outmsg.Write(this._isClockwise);
            outmsg.Write(this._rotation);
            outmsg.Write(this._destRot);
            outmsg.Write(this._isStuck);
            outmsg.Write(this._stuckDirection);
            outmsg.Write(this._curDirection);
            outmsg.Write(this.MovementState);
            outmsg.Write(this._targetDest.X);
            outmsg.Write(this._targetDest.Y);
        }

        /// <summary>
        /// Speed, _lightThreshhold and the entity id are not part of this state; Crawler's full
        /// serializer carries them.
        /// </summary>
        public override void NetworkDeserializeState(NetIncomingMessage inmsg)
        {
            this.X = inmsg.ReadFloat();
            this.Y = inmsg.ReadFloat();
            this._isClockwise = inmsg.ReadBoolean();
            this._rotation = inmsg.ReadFloat();
            this._destRot = inmsg.ReadFloat();
            this._isStuck = inmsg.ReadBoolean();
            this._stuckDirection = inmsg.ReadInt32();
            this._curDirection = inmsg.ReadInt32();
            this.MovementState = inmsg.ReadInt32();
            this._targetDest.X = inmsg.ReadFloat();
            this._targetDest.Y = inmsg.ReadFloat();
        }
    }

}
