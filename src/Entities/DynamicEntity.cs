/*
 * Simulates an entity that moves each frame and tracks which tile and chunk of the map it
 * occupies. Update first runs a hook for the time since the previous call, then takes one branch
 * chosen by MovementState: pinning a sitting player to its seat, riding a vehicle or walking with
 * tile collisions, walking toward another entity, gliding straight to a point, or flying. Whenever
 * the center moves, Moved wraps X around the map width, kills entities outside the chunk rows, and
 * fires EnteredTile and EnteredChunk on changes. The type, id and position can be written to a
 * network message or a SQLite table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using Lidgren.Network;
using System.Data.SQLite;
using SpaceGame.Particles;
using SpaceGame.Entities.Vehicles;

namespace SpaceGame.Entities
{
    class DynamicEntity : Entity
    {
        /// <summary>
        /// Values for MovementState, each selecting one branch in Update; the RELEASE_AT_END
        /// variant returns to NORMAL on arrival, while plain MOVE_TO_POINT keeps its state.
        /// </summary>
        public const int MOVEMENT_STATE_NORMAL = 10001;

        public const int MOVEMENT_STATE_MOVE_TO_POINT = 10002;

        public const int MOVEMENT_STATE_MOVE_TO_POINT_RELEASE_AT_END = 10003;

        public const int MOVEMENT_STATE_MOVE_TO_ENTITY_DYNAMIC = 10004;

        public const int MOVEMENT_STATE_SITTING = 10005;

        public const int MOVEMENT_STATE_FLYING = 10006;

        

        private DynamicEntityType _dynamicEntityType;
        private int _dynamicEntityId;


        protected Vector2 _vel;
        public Vector2 _diffPos = new Vector2(0f, 0f);
        protected bool _isOnGround;
        public bool _isOnSlope;
        private bool _isMoving;
        private bool _isRunning;
        private bool _isCrouched;
        public string _pressedSide;
        private bool _isDead;
        public string _lastCollidedSide;
        public IntPoint _lastTileCollided;
        public float _diffAngle;
        public float _frictionScale = 1f;
        private Vehicle _curVehicle;


        /// <summary>
        /// Sample points relative to the entity's top-left corner, one per tile step along each
        /// edge plus a final corner point, filled by findCorners and handed out by the get...Points
        /// methods.
        /// </summary>
        protected IntPoint[] _leftPoints;
        protected IntPoint[] _rightPoints;
        protected IntPoint[] _topPoints;
        protected IntPoint[] _bottomPoints;

        public bool _bouncedEntity;
        public bool _beingDragged;
        public bool _ignoreFriction;

        private Vector2 _staticVelocity = new Vector2(0f, 0f); //velocity deriving from passing through a northsouth or eastwestblock

        /// <summary>
        /// Starts as the shared LivingEntity.World instance rather than null.
        /// </summary>
        private DynamicEntity _owner = LivingEntity.World;

        private int _disruptTime; //time where movement is interrupted

        /// <summary>
        /// Every entity starts in NORMAL, so Update applies HandleMovement and tile collisions
        /// until a MoveTo method or a subclass changes the state.
        /// </summary>
        private int _movementState = MOVEMENT_STATE_NORMAL;
        protected Vector2 _targetDest;
        protected Entity _targetEntity = null;


        /// <summary>
        /// _lastTile starts null and _lastChunkLoc at (-1,-1), so the first Moved call always fires
        /// EnteredTile and EnteredChunk; Moved rejects chunk row -1 before comparing, so (-1,-1)
        /// can never equal a real location.
        /// </summary>
        private IntPoint _lastTile = null;
        protected IntPoint _lastChunkLoc = new IntPoint(-1, -1);

        //with 0 - 1 being transparent to solid
        protected float _alpha = 1f;

        /// <summary>
        /// Entities and particles stuck to this one; the Detach methods remove single entries, and
        /// CleanUp resets the attached entities.
        /// </summary>
        protected List<DynamicEntity> _attachedDynamicEntities = new List<DynamicEntity>();

        protected List<CollisionParticle> _attachedParticles = new List<CollisionParticle>();

        //NETWORK
        private float _nextX;
        private float _nextY;
        protected long _lastUpdateTime;
        private bool _sendStateUpdate;
        private bool _movingLeft;
        private bool _movingRight;
        private bool _holdingSpace;
        private bool _running;

        private Vector2 _displayPos;
        public float _rotation;
        public float _displayRot;

        public float RUN_SPEED = 1.2f;
        public float WALK_SPEED = 0.4f;

        /// <summary>
        /// Extra rectangles registered through AddCollisionRect and exposed through CollisionRects.
        /// </summary>
        private List<Rectangle> _collisionRects = new List<Rectangle>();

        public DynamicEntity _attachedToDynamicEntity;

        protected Vector2 _mod = Vector2.Zero;

        /// <summary>
        /// Per-frame step: HandleMovement and the move-to-entity branch add this to VelX, and the
        /// move-to-point branch moves the center this far each frame.
        /// </summary>
        protected float _speed = 1.37f;

        /// <summary>
        /// Jump subtracts this from the vertical velocity in a single step.
        /// </summary>
        protected float _jumpHeight = 10f;

        /// <summary>
        /// Multiplies _speed in HandleMovement, so its sign picks the walking direction; the
        /// default -1 pushes toward negative X.
        /// </summary>
        protected int _direction = -1;

        protected string _name = "DEFAULT";

        protected static readonly DynamicEntity Implement = new DynamicEntity(0f, 0f, 0, 0) { _name = "Implement" };

        /// <summary>
        /// The base constructor has already set _width and _height when findCorners runs here, and
        /// the display position starts equal to the real position.
        /// </summary>
        public DynamicEntity(float x, float y, int width, int height)
            : base(x, y, width, height)
        {
            findCorners();
            _displayPos = new Vector2(x, y);
        }

        public bool isOnGround()
        {
            return this._isOnGround;
        }

        public void SetOnGround(bool isOnGround)
        {
            _isOnGround = isOnGround;
        }

        public override void Update(GameTime gameTime, Map map)
        {
            long gameTimeNow = SpaceGame._curTime;

            // On the very first Update _lastUpdateTime is still 0, so the hook is skipped;
            // afterwards the clock difference is divided by 10000 and truncated to int before
            // being passed to HandlePassedTime.
            if (_lastUpdateTime != 0)
            {
                int timePassed = (int)((gameTimeNow - _lastUpdateTime) / 10000L);
                HandlePassedTime(timePassed);
            }
            
            // The center before any movement is kept to decide at the end whether Moved must run,
            // and as the start point of the move-to-point branch.
            Vector2 oldGlobalCenter = new Vector2(X + Width / 2f, Y + Height / 2f);

            bool overrideControls = false;

            //have to do this for now
            if (this is PlayerEntity)
            {
                // While a player plays an override animation its velocity is zeroed and every
                // movement-state branch is skipped, though timers still run and _lastUpdateTime
                // still advances.
                PlayerEntity player = this as PlayerEntity;
                if (player._playingOverrideAnimation)
                {
                    _vel.X = 0f;
                    _vel.Y = 0f;
                    overrideControls = true;
                }
            }


            if (!overrideControls)
            {
                if (this.MovementState == DynamicEntity.MOVEMENT_STATE_SITTING)
                {
                    //this can be abstracted I know, just not looking for perfection
                    if (this is PlayerEntity)
                    {
                        // Only players are handled in the sitting state; other entity types in it
                        // neither move nor collide. A player whose seat is gone stands up;
                        // otherwise it is pinned with bottoms aligned, e.g. a seat at Y 100 with
                        // height 20 and a player of height 50 gives Y 70, so both bottoms sit at
                        // 120.
                        PlayerEntity player = this as PlayerEntity;
                        Entity standOn = player.EntitySittingOn;
                        if (player.EntitySittingOn == null)
                        {
                            player.Stand();
                        }
                        else
                        {
                            // The X formula matches the one the move-to-entity branch snaps to.
                            float newDestX;
                            if (this._targetEntity.isFlipped)
                            {
                                newDestX = standOn.X + standOn.Width - standOn.UseAnimationOffset.X - this.Width;
                            }
                            else
                            {
                                newDestX = standOn.X + standOn.UseAnimationOffset.X;
                            }

                            // Display position is set equal to the real one and velocity is
                            // cleared so nothing carries over from before sitting.
                            player.X = newDestX;
                            player.DisplayX = newDestX;
                            player.Y = standOn.Y - (this.Height - standOn.Height);
                            player.DisplayY = player.Y;
                            player.VelX = 0f;
                            player.VelY = 0f;
                        }
                    }
                }

                else if (MovementState == MOVEMENT_STATE_NORMAL)
                {
                    // A passenger is placed at the vehicle position plus its seat offset every
                    // frame with velocity cleared, so walking and collision handling are skipped
                    // while riding.
                    if (_curVehicle != null && _curVehicle.IsPassenger(this))
                    {
                        Vector2 passengerPositionOffset = _curVehicle.GetPassengerPositionOffset(this);
                        this.X = _curVehicle.X + passengerPositionOffset.X;
                        this.Y = _curVehicle.Y + passengerPositionOffset.Y;

                        this.DisplayX = this.X;
                        this.DisplayY = this.Y;
                        this.VelX = 0f;
                        this.VelY = 0f;
                    }
                    else 
                    {

                        //temporary fix with vehicle movement
                            HandleMovement();
                            // HandleMovement runs first so the walking increment is already in
                            // _vel when HandleCollisions copies it into _mod for the physics step.
                            HandleCollisions(map);
                        
                    }

                }

                else if (MovementState == MOVEMENT_STATE_MOVE_TO_ENTITY_DYNAMIC)
                {
                    // The goal aligns this entity with the target's use offset, measured from the
                    // target's left edge normally or mirrored from its right edge when flipped.
                    // For a target at X 200, width 40, offset X 5 and this width 20, the goal is
                    // 205, or 215 when flipped, which puts this entity's right edge at 235, 5
                    // short of the target's right edge.
                    isMoving = true;
                    float newDestX;
                    if (this._targetEntity.isFlipped)
                    {
                        newDestX = this._targetEntity.X + this._targetEntity.Width - this._targetEntity.UseAnimationOffset.X - this.Width;
                    }
                    else
                    {
                        newDestX = this._targetEntity.X + this._targetEntity.UseAnimationOffset.X;
                    }
                    
                        // Speed is added to VelX on every frame in this state, so the horizontal
                        // velocity keeps growing unless collision handling damps it; if X already
                        // equals the goal, neither branch runs.
                        if (newDestX < X)
                        {
                            Direction = (int)MovementDirection.Left;
                            VelX -= Speed;
                        }
                        else if (newDestX > X)
                        {
                            Direction = (int)MovementDirection.Right;
                            VelX += Speed;
                        }
                        // The entity snaps onto the goal once the gap is no larger than the
                        // current horizontal speed, so the next step cannot overshoot; e.g. a gap
                        // of 1.2 with VelX 1.37 snaps, a gap of 2 does not. Collisions still run
                        // after the snap, with VelX at zero.
                        float diff = Math.Abs(newDestX - X);
                        if (diff <= Math.Abs(VelX))
                        {
                            X = newDestX;
                            DisplayX = X;
                            VelX = 0f;
                            ReachedDestination();
                        }
                   

                    HandleCollisions(map);

                }

                else if (MovementState == MOVEMENT_STATE_MOVE_TO_POINT || MovementState == MOVEMENT_STATE_MOVE_TO_POINT_RELEASE_AT_END)
                {
                    // This branch moves the position directly and clears velocity, so
                    // HandleCollisions never runs and tiles do not block the path.
                    VelX = 0f;
                    VelY = 0f;
                    // Arrival is tested on the center from before this frame's step, with a radius
                    // of Speed, and the snap puts the center exactly on the target. Because plain
                    // MOVE_TO_POINT keeps its state in ReachedDestination, later frames pass this
                    // test again and call ReachedDestination every frame.
                    if (GeomUtils.isWithin(oldGlobalCenter.X, oldGlobalCenter.Y, this._targetDest.X, this._targetDest.Y, Speed))
                    {
                        X = this._targetDest.X - this.Width / 2f;
                        Y = this._targetDest.Y - this.Height / 2f;
                        ReachedDestination();
                    }
                    else
                    {
                        // Otherwise the center steps toward the target along the aim angle, scaled
                        // by Speed.
                        float angle = GeomUtils.getAimAngleDeg(oldGlobalCenter.X, oldGlobalCenter.Y, this._targetDest.X, this._targetDest.Y);
                        Vector2 moveVector = GeomUtils.angleDegToVector(angle);
                        X += (moveVector.X) * Speed;
                        Y += (moveVector.Y) * Speed;
                    }
                }

                else if (MovementState == MOVEMENT_STATE_FLYING)
                {
                    // Flying adds the whole velocity to the position here, before the collision
                    // step runs.
                    Pos += Velocity;

                    HandleCollisions(map);
                }
            }

            Vector2 newGlobalCenter = new Vector2(X + Width / 2f, Y + Height / 2f);

            // Moved runs only when the center actually changed, so a stationary entity never
            // re-checks bounds, tile or chunk; chunks entered from here are activated.
            if (oldGlobalCenter.X != newGlobalCenter.X || oldGlobalCenter.Y != newGlobalCenter.Y)
            {
                Moved(map, true);
            }
            // Timers and the update clock advance on every Update, including frames with override
            // controls.
            HandleTimers(gameTime);
            _lastUpdateTime = gameTimeNow;
        }

        /// <summary>
        /// Hook for subclasses; receives the truncated, scaled clock difference since the previous
        /// Update and is never called on the first one.
        /// </summary>
        protected virtual void HandlePassedTime(int timePassed)
        {
        }

        public void AddCollisionRect(Rectangle rectangle)
        {
            this._collisionRects.Add(rectangle);
        }

        /// <summary>
        /// Tests against CurGlobalCenter, which holds the center cached by the last GetGlobalCenter
        /// call rather than one recomputed from X and Y.
        /// </summary>
        public bool IsWithinRoughBoundingRadius(Vector2 globalPoint)
        {
            if (GeomUtils.isWithin(globalPoint.X, globalPoint.Y,
                CurGlobalCenter.X, CurGlobalCenter.Y, (float)this.BoundingRadiusRough)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// _map must be set before Moved, because EnteredChunk adds chunks to it through
        /// AddActiveChunk.
        /// </summary>
        public virtual void AddedToMap(Map map, bool activateChunk)
        {
            this._map = map;
            Moved(map, activateChunk);
        }

        /// <summary>
        /// A null chunk marks the entity dead without touching its chunk fields; otherwise the
        /// location and chunk are stored and, when activateChunk is true, the chunk is registered
        /// as active on _map.
        /// </summary>
        public virtual void EnteredChunk(Chunk newChunk, bool activateChunk)
        {
            if (newChunk == null)
            {
                this.IsDead = true;
                return;
            }

            this.CurChunkLoc = new IntPoint(newChunk.X, newChunk.Y);
            this.CurChunk = newChunk;

            if (activateChunk)
            {
                _map.AddActiveChunk(newChunk);
            }
        }

        public virtual void EnteredTile(Map map, IntPoint tile)
        {
            this.CurTile = tile;
        }

        public void Moved(Map map, bool activateChunk)
        {
            Rectangle mapSize = map.GetWorldBounds();
            //first check bounds right
            Vector2 globalCenter = GetGlobalCenter();
            // A center at or past the right edge wraps to the left: with map width 1000 and entity
            // width 20, a center at 1005 gives X = 1005 - 1000 + 1 - 10 = -4, so the new center is
            // 6.
            if (globalCenter.X >= mapSize.Width)
            {
                float newX = globalCenter.X - mapSize.Width + 1 - Width / 2f;
                this.X = newX;
                globalCenter = GetGlobalCenter();
            }
            //then check bounds left
            if (globalCenter.X < 0)
            {
                // A center left of zero wraps right by the map width: a center at -5 with width 20
                // gives X = -5 + 1000 - 10 = 985 and a new center of 995.
                this.X = globalCenter.X + mapSize.Width - Width/2;
                globalCenter = GetGlobalCenter();
            }

            // Floor rather than a cast keeps negative coordinates in negative cells: a center Y of
            // -3 with a tile height of 16 falls in row -1, not 0.
            IntPoint newTile = new IntPoint((int)Math.Floor((double)(globalCenter.X / Map.TILE_WIDTH)), (int)Math.Floor((double)(globalCenter.Y / Map.TILE_HEIGHT)));
            IntPoint newChunkLoc = new IntPoint((int)Math.Floor((double)(globalCenter.X / Map.CHUNK_WIDTH)), (int)Math.Floor((double)(globalCenter.Y / Map.CHUNK_HEIGHT)));

            //DynamicEntity can never be outside of the range Y_MORE_THAN and Y_LESS_THAN
            if (newChunkLoc.Y >= map.GetChunkRows() || newChunkLoc.Y < 0)
            {
                //the entity shouldn't be deleted if it's in the player inventory
                //player inventroy entities are only in the game for utilitarian reasons anyways
                if (!(this is PlayerEntity))
                {
                    // Outside the chunk rows a non-player is marked dead and a player is left as
                    // is; either way the method returns before tile and chunk tracking, so a
                    // player there keeps its old CurTile and CurChunk.
                    this.IsDead = true;
                }
                return;
            }

            // Hooks fire only on change, and the stored values are updated after each hook, so an
            // override of EnteredChunk still sees the old _lastChunkLoc.
            if (this._lastTile == null || newTile.X != _lastTile.X || newTile.Y != _lastTile.Y)
            {
                EnteredTile(map, newTile);
                _lastTile = newTile;
            }
            if (this._lastChunkLoc == null || newChunkLoc.X != _lastChunkLoc.X || newChunkLoc.Y != _lastChunkLoc.Y)
            {
                // If GetChunk returns null, EnteredChunk marks the entity dead.
                Chunk newChunk = map.GetChunk(newChunkLoc.X, newChunkLoc.Y);
                EnteredChunk(newChunk, activateChunk); 
                _lastChunkLoc = newChunkLoc;
            }
        }

        /// <summary>
        /// Dead or dying entities get no walking push. While moving and not disrupted, each call
        /// adds _speed times _direction to the horizontal velocity, e.g. -1.37 per frame with the
        /// defaults.
        /// </summary>
        protected virtual void HandleMovement()
        {
            if (this.IsDead)
            {
                return;
            }
            if (this is LivingEntity)
            {
                LivingEntity LE = this as LivingEntity;
                if (LE.Dying)
                {
                    return;
                }
            }

            if (isMoving && _disruptTime <= 0)
            {
                _vel.X += (_speed * _direction);
            }
        }

        /// <summary>
        /// The velocity is placed in _mod for Physics.HandleTileCollisions and zeroed afterward, so
        /// each call starts from this frame's velocity alone.
        /// </summary>
        protected virtual void HandleCollisions(Map map)
        {
            _mod += _vel;

            Physics.HandleTileCollisions(this);

            _mod = Vector2.Zero;
        }

        /// <summary>
        /// _disruptTime counts down by elapsed milliseconds and may end below zero; HandleMovement
        /// pushes again only once it is at or below zero. Since Update runs HandleMovement before
        /// this, 250 with 16 ms frames blocks walking for 16 frames.
        /// </summary>
        protected virtual void HandleTimers(GameTime gameTime)
        {
            if (this._disruptTime > 0)
            {
                _disruptTime -= gameTime.ElapsedGameTime.Milliseconds;
            }
        }

        /// <summary>
        /// Uses the non-releasing state, so the entity stays locked on the target after arrival
        /// until something else changes MovementState.
        /// </summary>
        public void MoveToPointStatic(Vector2 globalTargetLocation)
        {
            this._targetDest = globalTargetLocation;
            this.MovementState = MOVEMENT_STATE_MOVE_TO_POINT;
        }

        /// <summary>
        /// Ignored when the caller is a sitting player or the target already has someone sitting on
        /// it; otherwise Update walks toward the target each frame until ReachedDestination calls
        /// its Reached.
        /// </summary>
        public void MoveToEntityDynamic(Entity targetEntity)
        {
            if (this is PlayerEntity)
            {
                PlayerEntity p = this as PlayerEntity;
                if (p.IsSitting)
                {
                    return;
                }
            }
            if (targetEntity.EntitySittingOnMe != null)
            {
                return;
            }
            this._targetEntity = targetEntity;
            this.MovementState = MOVEMENT_STATE_MOVE_TO_ENTITY_DYNAMIC;
        }

        /// <summary>
        /// Only the releasing states return to NORMAL; plain MOVE_TO_POINT stays as it is. The
        /// state is reset before Reached is called, so Reached sees this entity in NORMAL and may
        /// set a new state.
        /// </summary>
        protected virtual void ReachedDestination()
        {
            if (this.MovementState == MOVEMENT_STATE_MOVE_TO_POINT_RELEASE_AT_END)
            {
                this.MovementState = MOVEMENT_STATE_NORMAL;
            }

            if (this.MovementState == MOVEMENT_STATE_MOVE_TO_ENTITY_DYNAMIC)
            {
                this.MovementState = MOVEMENT_STATE_NORMAL;
                this._targetEntity.Reached(this);
            }
        }

        public virtual void Collided(String sideName, Map map)
        {
        }

        public virtual void Jump()
        {
            _vel.Y -= _jumpHeight;
        }

        public virtual void Attack()
        {

        }

        /// <summary>
        /// With a height of 40 and a tile height of 16, numVert is 3, so left and right edges get Y
        /// offsets 0, 16, 32 and a final 39. Left and top points use X 0 and Y 0, right points use
        /// X equal to _width and bottom points Y equal to _height, while the final top and bottom
        /// points use X _width - 1. A zero height gives one point at Y -1. The Width and Height
        /// setters do not call this, so the arrays keep the size they were built for.
        /// </summary>
        public virtual void findCorners()
        {
            
            int x;
            int y;
            int numVert;
            int numHoriz;

            //left corners
            numVert = (int)Math.Ceiling((double)_height / (double)Map.TILE_HEIGHT);
            _leftPoints = new IntPoint[numVert + 1];
            //left top to bottom
            for (int i = 0; i < numVert; i++)
            {
                x = 0;
                y = i * Map.TILE_HEIGHT;
                _leftPoints[i] = new IntPoint(x, y);
            }
            //left bottom
            x = 0;
            y = _height - 1;
            _leftPoints[numVert] = new IntPoint(x, y);



            //right corners
            numVert = (int)Math.Ceiling((double)_height / (double)Map.TILE_HEIGHT);
            _rightPoints = new IntPoint[numVert + 1];
            //right top to bottom
            for (int i = 0; i < numVert; i++)
            {
                x = _width;
                y = i * Map.TILE_HEIGHT;
                _rightPoints[i] = new IntPoint(x, y);
            }
            //right bottom
            x = _width;
            y = _height - 1;
            _rightPoints[numVert] = new IntPoint(x, y);



            //top corners
            numHoriz = (int)Math.Ceiling((double)_width / (double)Map.TILE_WIDTH);
            _topPoints = new IntPoint[numHoriz + 1];
            //top left to right
            for (int i = 0; i < numHoriz; i++)
            {
                x = i * Map.TILE_WIDTH;
                y = 0;
                _topPoints[i] = new IntPoint(x, y);
            }
            //top right
            x  = _width - 1;
            y  = 0;
            _topPoints[numHoriz] = new IntPoint(x, y);


            //bottom corners
            numHoriz = (int)Math.Ceiling((double)_width / (double)Map.TILE_WIDTH);
            _bottomPoints = new IntPoint[numHoriz + 1];
            //bottom left to right
            for (int i = 0; i < numHoriz; i++)
            {
                x = i * Map.TILE_WIDTH;
                y = _height;
                _bottomPoints[i] = new IntPoint(x, y);
            }
            //bottom right
            x = _width - 1;
            y = _height;
            _bottomPoints[numHoriz] = new IntPoint(x, y);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing for an entity not in
        /// the list.
        /// </summary>
        public virtual void DetachDynamicEntity(DynamicEntity dynamicEntity)
        {
            this._attachedDynamicEntities.Remove(dynamicEntity);
        }

        public virtual void DetachParticle(CollisionParticle collisionParticle)
        {
            this._attachedParticles.Remove(collisionParticle);
        }

        /// <summary>
        /// The list itself is left intact; each attached entity stops moving, and Ammo also has its
        /// attached and colliding flags cleared and its back-reference removed.
        /// </summary>
        public virtual void CleanUp()
        {
            foreach(DynamicEntity de in this._attachedDynamicEntities)
            {
                de.VelX = 0;
                de.VelY = 0;
                if (de is Ammo)
                {
                    Ammo ao = (Ammo)de;
                    ao._isColliding = false;
                    ao._isAttached = false;
                    ao._attachedToDynamicEntity = null;
                }
            }
        }

        /// <summary>
        /// Field order must match NetworkDeSerialize: type as int, id, X, Y.
        /// </summary>
        public virtual void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write((int)DynamicEntityType);
            outmsg.Write(DynamicEntityID);
            outmsg.Write(X);
            outmsg.Write(Y);
        }

        /// <summary>
        /// The type is read first to build the instance; for a type with no mapping the result is
        /// null and the id and coordinates stay unread in the message.
        /// </summary>
        public static DynamicEntity NetworkDeSerialize(NetIncomingMessage inmsg)
        {
            DynamicEntity dynamicEntity;

            DynamicEntityType deType = (DynamicEntityType)inmsg.ReadInt32();

            dynamicEntity = DynamicEntity.GetDynamicEntityByDynamicEntityType(deType);

            if (dynamicEntity != null)
            {
                int deId = inmsg.ReadInt32();
                float deX = inmsg.ReadFloat();
                float deY = inmsg.ReadFloat();

                dynamicEntity.DynamicEntityID = deId;
                dynamicEntity.X = deX;
                dynamicEntity.Y = deY;
            }

            return dynamicEntity;
        }

        /// <summary>
        /// SpikeTrap is the only mapped type; any other value returns null.
        /// </summary>
        public static DynamicEntity GetDynamicEntityByDynamicEntityType(DynamicEntityType dynamicEntityType)
        {
            DynamicEntity result = null;
            switch (dynamicEntityType)
            {
                case DynamicEntityType.SpikeTrap:
                    result = new global::SpaceGame.Entities.Items.Consumables.Potions.SpikeTrap();
                    break;
            }

            return result;
        }

        public virtual void RightClicked(Vector2 globalMousePoint)
        {

        }

        public virtual void SetVehicle(Vehicle vehicle)
        {
            this._curVehicle = vehicle;
        }

        /// <summary>
        /// Needs CurChunk set, since its MapId and ChunkId are written; the table name is placed
        /// into the SQL text while the values are bound as parameters.
        /// </summary>
        public virtual void SerializeInsert(SQLiteConnection cn, string tableName)
        {
            using (var cmd = cn.CreateCommand())
            {
                Chunk curChunk = this.CurChunk;
                cmd.CommandText = "INSERT INTO " + tableName +
                    " (DynamicEntityTypeID, DynamicEntityID, WorldId, ChunkId, LastX, LastY, LastVelX, LastVelY) VALUES (" +
                    "@typeId, @entityId, @worldId, @chunkId, @lastX, @lastY, @lastVelX, @lastVelY);";
                cmd.Parameters.AddWithValue("@typeId", (int)this.DynamicEntityType);
                cmd.Parameters.AddWithValue("@entityId", this.DynamicEntityID);
                cmd.Parameters.AddWithValue("@worldId", curChunk.MapId);
                cmd.Parameters.AddWithValue("@chunkId", curChunk.ChunkId);
                cmd.Parameters.AddWithValue("@lastX", X);
                cmd.Parameters.AddWithValue("@lastY", Y);
                cmd.Parameters.AddWithValue("@lastVelX", VelX);
                cmd.Parameters.AddWithValue("@lastVelY", VelY);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites position, world and chunk for the row with this DynamicEntityID in the
        /// dynamicEntities table; velocity and type are not updated, and CurChunk must be set.
        /// </summary>
        public virtual void SerializeUpdate(SQLiteConnection cn)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = "UPDATE dynamicEntities SET " +
                    "LastX=@lastX" +
                    ", LastY=@lastY" +
                    ", WorldID=@worldId" +
                    ", ChunkID=@chunkId" +
                    " WHERE DynamicEntityID=@entityId;";
                cmd.Parameters.AddWithValue("@lastX", X);
                cmd.Parameters.AddWithValue("@lastY", Y);
                cmd.Parameters.AddWithValue("@worldId", this.CurChunk.MapId);
                cmd.Parameters.AddWithValue("@chunkId", this.CurChunk.ChunkId);
                cmd.Parameters.AddWithValue("@entityId", this.DynamicEntityID);
                cmd.ExecuteNonQuery();
            }
        }

        public virtual void DrawOver(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
        }

        public IntPoint[] getLeftPoints()
        {
            return this._leftPoints;
        }

        public IntPoint[] getRightPoints()
        {
            return this._rightPoints;
        }

        public IntPoint[] getTopPoints()
        {
            return this._topPoints;
        }

        public IntPoint[] getBottomPoints()
        {
            return this._bottomPoints;
        }

        /// <summary>
        /// Moving and isMoving read and write the same flag.
        /// </summary>
        public bool Moving
        {
            get { return this._isMoving; }
            set { this._isMoving = value; }
        }

        public bool SendStateUpdate
        {
            get { return this._sendStateUpdate; }
            set { this._sendStateUpdate = value; }
        }

        public bool MovingLeft
        {
            get { return this._movingLeft; }
            set { this._movingLeft = value; }
        }

        public bool MovingRight
        {
            get { return this._movingRight; }
            set { this._movingRight = value; }
        }

        public bool HoldingSpace
        {
            get { return this._holdingSpace; }
            set { this._holdingSpace = value; }
        }

        public bool Running
        {
            get { return this._running; }
            set { this._running = value; }
        }

        public DynamicEntity Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public String Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public Vector2 Mod
        {
            get { return this._mod; }
            set { this._mod = value; }
        }

        public float NextX
        {
            get { return this._nextX; }
            set { this.X = (float)value; }
        }

        public float NextY
        {
            get { return this._nextY; }
            set { this.Y = (float)value; }
        }

        public float VelX
        {
            get { return this._vel.X; }
            set { this._vel.X = value; }
        }

        public float VelY
        {
            get { return this._vel.Y; }
            set { this._vel.Y = value; }
        }

        public Vector2 Velocity
        {
            get { return this._vel; }
            set { this._vel = value; }
        }

        public float StaticVelX
        {
            get { return this._staticVelocity.X; }
            set { this._staticVelocity.X = value; }
        }

        public float StaticVelY
        {
            get { return this._staticVelocity.Y; }
            set { this._staticVelocity.Y = value; }
        }

        public Vector2 StaticVelocity
        {
            get { return this._staticVelocity; }
            set { this._staticVelocity = value; }
        }

        public bool isRunning
        {
            get { return this._isRunning; }
            set { this._isRunning = value; }
        }

        public bool isCrouched
        {
            get { return this._isCrouched; }
            set { this._isCrouched = value; }
        }

        public int Direction
        {
            get { return this._direction; }
            set { this._direction = value; }
        }

        public bool IsDead
        {
            get { return this._isDead; }
            set { this._isDead = value; }
        }

        public float Speed
        {
            get { return _speed; }
            set { this._speed = value; }
        }

        public bool isMoving
        {
            get { return this._isMoving; }
            set { this._isMoving = value; }
        }

        public int DisruptTime
        {
            get { return this._disruptTime; }
            set { this._disruptTime = value; }
        }

        public int MovementState
        {
            get { return this._movementState; }
            set { this._movementState = value; }
        }

        public float DisplayX
        {
            get { return _displayPos.X; }
            set { _displayPos.X = value; }
        }

        public float DisplayY
        {
            get { return _displayPos.Y; }
            set { _displayPos.Y = value; }
        }

        public Vector2 DisplayPos
        {
            get { return this._displayPos; }
            set { this._displayPos = value; }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { this._rotation = value; }
        }

        public float DisplayRotation
        {
            get { return this._displayRot; }
            set { this._displayRot = value; }
        }

        public DynamicEntityType DynamicEntityType
        {
            get { return this._dynamicEntityType; }
            set { this._dynamicEntityType = value; }
        }

        public int DynamicEntityID
        {
            get { return this._dynamicEntityId; }
            set { this._dynamicEntityId = value; }
        }

        public List<Rectangle> CollisionRects
        {
            get { return _collisionRects; }
            set { _collisionRects = value; }
        }



        public Vehicle CurVehicle
        {
            get { return this._curVehicle; }
            set { this._curVehicle = value; }
        }
    }
}
