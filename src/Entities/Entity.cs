/*
 * Holds the position, size, flip state and map location shared by entities, and hands out ids from
 * a static counter. The constructor computes the center and the starting tile and chunk, then
 * calls the virtual LoadContent; Dispose calls UnloadContent. Most behavior methods are empty
 * virtual hooks for subclasses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame.Entities
{
    class Entity
    {
        /// <summary>
        /// Shared by the constructor and GetNextEntityId; both take the current value and then
        /// increment it.
        /// </summary>
        private static int _nextEntityId = 0;
        public int _Id;

        protected int _width;
        protected int _height;
        protected bool _isFlipped; //is on the vertical axis, mirrored
        protected Vector2 _pos = new Vector2();
        protected Vector2 _globalCenter = new Vector2(0, 0);
        public int _animationOffsetX = 0;
        public int _animationOffsetY = 0;

        public Map _map;

        //The x,y location on the map in chunks
        protected IntPoint _curChunkLoc = null;

        //Current Tile DynamicEntity is standing on
        protected IntPoint _curTile = null;

        //Current Chunk Entity is standing in
        protected Chunk _curChunk = null;

        private bool _initialized;

        private bool _standOn; //should other entities be able to stand on this entity?

        private bool _standOnOptional; //should other entities stand on it if they want to, or just walk through it?

        public Vector2 _globalDisplayCenter;

        private Entity _entitySittingOnMe = null; //any entity standing on this entity

        /// <summary>
        /// Default radius used by IsWithinRoughBoundingRadius in DynamicEntity.
        /// </summary>
        private int _boundingRadiusRough = 200;

        private bool _hasCustomItemCollisions;

        private Vector2 _useAnimationOffset = new Vector2(0,0);

        private bool _reversedDirection = false;

        public Entity(float x, float y, int width, int height)
        {
            _pos.X = x;
            _pos.Y = y;
       
            _width = width;
            _height = height;
            _isFlipped = false;

            // The center uses integer half sizes, e.g. width 15 gives X + 7; tile and chunk use
            // Floor so negative coordinates land in cell -1 and below.
            _globalCenter = GetGlobalCenter();
            _globalDisplayCenter = _globalCenter;

            this.CurTile = new IntPoint((int)Math.Floor((double)(_globalCenter.X / Map.TILE_WIDTH)), (int)Math.Floor((double)(_globalCenter.Y / Map.TILE_HEIGHT)));
            this.CurChunkLoc = new IntPoint((int)Math.Floor((double)(_globalCenter.X / Map.CHUNK_WIDTH)), (int)Math.Floor((double)(_globalCenter.Y / Map.CHUNK_HEIGHT)));
            _Id = _nextEntityId;
            _nextEntityId++;

            // LoadContent runs inside the base constructor, so an override sees derived field
            // initializers but not values set in the derived constructor body.
            LoadContent();
        }

        protected virtual void LoadContent()
        {

        }

        protected virtual void UnloadContent()
        {

        }

        public virtual void Dispose()
        {
            UnloadContent();
        }

        public virtual void Reached(Entity entity)
        {
        }

        /// <summary>
        /// Returns the current value and then increments, so the next constructed entity gets the
        /// following id.
        /// </summary>
        public static int GetNextEntityId()
        {
            return _nextEntityId++;
        }

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public float X
        {
            get { return _pos.X; }
            set { _pos.X = value; }
        }

        public float Y
        {
            get { return _pos.Y; }
            set { _pos.Y = value; }
        }

        public IntPoint CurChunkLoc
        {
            get { return _curChunkLoc; }
            set { _curChunkLoc = value; }
        }

        public Chunk CurChunk
        {
            get { return _curChunk; }
            set { _curChunk = value; }
        }

        public IntPoint CurTile
        {
            get { return _curTile; }
            set { _curTile = value; }
        }

        public Vector2 Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }

        public bool isFlipped
        {
            get { return this._isFlipped; }
            set { this._isFlipped = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public Vector2 CurGlobalCenter
        {
            get { return _globalCenter; }
            set { _globalCenter = value; }
        }

        public Map GetMap()
        {
            return _map;
        }

        public int BoundingRadiusRough
        {
            get { return _boundingRadiusRough; }
            set { _boundingRadiusRough = value; }
        }

        public bool StandOn
        {
            get { return _standOn; }
            set { _standOn = value; }
        }

        public bool StandOnOptional
        {
            get { return _standOnOptional; }
            set { _standOnOptional = value; }
        }

        public bool HasCustomItemCollisions
        {
            get { return _hasCustomItemCollisions; }
            set { _hasCustomItemCollisions = value; }
        }

        public Vector2 UseAnimationOffset
        {
            get { return _useAnimationOffset; }
            set { _useAnimationOffset = value; }
        }

        public Entity EntitySittingOnMe
        {
            get { return _entitySittingOnMe; }
            set { _entitySittingOnMe = value; }
        }

        public bool ReversedDirection
        {
            get { return _reversedDirection; }
            set { _reversedDirection = value; }
        }

        /// <summary>
        /// Recomputes the center from X, Y and integer halves of Width and Height, stores it in the
        /// field behind CurGlobalCenter and returns a copy; e.g. X 10 and width 15 give 17.
        /// </summary>
        public Vector2 GetGlobalCenter()
        {
            _globalCenter.X = X + Width / 2;
            _globalCenter.Y = Y + Height / 2;
            return _globalCenter;
        }

        public virtual Vector2 GetGlobalDisplayCenter()
        {
            return GetGlobalCenter();
        }

        /// <summary>
        /// Looks the chunk up on _map by CurChunkLoc on each call, so _map must already be set, as
        /// AddedToMap does.
        /// </summary>
        public Chunk GetCurChunk()
        {
            return _map.GetChunk(CurChunkLoc.X, CurChunkLoc.Y);
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {

        }

        public virtual void Update(GameTime gameTime, Map map)
        {

        }

        public virtual void PlacedInWorld(Map map)
        {

        }

        public virtual void RemovedFromWorld(Map map)
        {

        }

        /// <summary>
        /// Comparisons are strict, so a point exactly on an edge counts as outside; with X 0 and
        /// width 10, point X 0 or 10 is rejected.
        /// </summary>
        public bool IsPointWithinRoughBoundingBox(Vector2 point)
        {
            if (point.X > X &&
                point.X < X + Width &&
                point.Y > Y &&
                point.Y < Y + Height)
            {
                return true;
            }
            return false;
        }
    }
}
