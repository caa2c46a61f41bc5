using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using Demina;
using SpaceGame.Entities;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.Utils;

namespace SpaceGame.Prefabs
{
    /// <summary>
    /// A structure fixed to the tile grid, like a door or a campfire. Its footprint comes from a
    /// tile data table of rows by columns: a cell of 999 puts the map's invisible blocking tile
    /// there, a cell of 0 leaves the tile empty. Prefabs are known by ID, and their State string
    /// is what the network and the save keep of them.
    /// </summary>
    class StaticPrefab : Entity
    {
        /// <summary>
        /// Every prefab added to a chunk, by ID; Chunk.AddStaticPrefab fills it and CleanUp empties
        /// it again.
        /// </summary>
        public static Dictionary<int, StaticPrefab> _staticPrefabByIDDict = new Dictionary<int, StaticPrefab>();

        protected static RasterizerState _scissorRasterizerState = new RasterizerState() { ScissorTestEnable = true };

        private string _name;
        private string _state = "default";
        private int _id;
        private int[,] _tileData;
        private IntPoint _startTile = new IntPoint(0, 0);

        /// <summary>
        /// Offset of the drawn sprite or animation from the prefab's top-left corner.
        /// </summary>
        protected Vector2 _animationOffset = Vector2.Zero;

        /// <summary>
        /// When set, drawing is clipped to the prefab's bounds by HandleScissorRect.
        /// </summary>
        protected bool _cutOutBounds;

        /// <summary>
        /// Height of the clip area for a sprite taller than the tile footprint; it reaches up from
        /// the footprint's bottom. 0 clips to the footprint itself.
        /// </summary>
        protected int _overrideHeight;

        public StaticPrefab(string prefabName, int[,] tileData)
            : base(0, 0, tileData.GetLength(1) * Map.TILE_WIDTH, tileData.GetLength(0) * Map.TILE_HEIGHT)
        {
            _name = prefabName;
            _tileData = tileData;
        }

        #region factory
        /// <summary>
        /// Types without a prefab class give null.
        /// </summary>
        public static StaticPrefab GetNewStaticPrefabByStaticPrefabType(StaticPrefabType staticPrefabType)
        {
            switch (staticPrefabType)
            {
                case StaticPrefabType.CAMPFIRE:
                    return new SP_Campfire();
                case StaticPrefabType.TECH_DOOR:
                    return new SP_TechDoor();
                case StaticPrefabType.SMELTING_FURNACE:
                    return new SP_SmeltingFurnace();
                case StaticPrefabType.ALIEN_WRECKAGE:
                    return new SP_AlienWreckage();
                case StaticPrefabType.DEACTIVATED_ELEVATOR:
                    return new SP_DeactivatedElevator();
                case StaticPrefabType.RESPAWNER:
                    return new SP_Respawner();
                case StaticPrefabType.ESCAPE_POD:
                    return new SP_EscapePod();
            }
            return null;
        }

        /// <summary>
        /// Saves and packets name a prefab by the name its class gives the base constructor.
        /// </summary>
        private static StaticPrefab GetNewStaticPrefabByName(string name)
        {
            switch (name)
            {
                case "Campfire":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.CAMPFIRE);
                case "Tech Door":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.TECH_DOOR);
                case "Smelting Furnace":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.SMELTING_FURNACE);
                case "Alien Wreckage":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.ALIEN_WRECKAGE);
                case "Deactivated Elevator":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.DEACTIVATED_ELEVATOR);
                case "Respawner":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.RESPAWNER);
                case "Escape Pod":
                    return GetNewStaticPrefabByStaticPrefabType(StaticPrefabType.ESCAPE_POD);
            }
            return null;
        }
        #endregion

        #region placement
        public void SetMap(Map map)
        {
            _map = map;
        }

        public void SetChunk(Chunk chunk)
        {
            CurChunk = chunk;
            if (chunk != null)
            {
                CurChunkLoc = new IntPoint(chunk.X, chunk.Y);
            }
        }

        /// <summary>
        /// Moves the prefab so its top-left corner is the top-left of the given tile.
        /// </summary>
        public void SetStartTile(IntPoint startTile)
        {
            _startTile = startTile;
            X = startTile.X * Map.TILE_WIDTH;
            Y = startTile.Y * Map.TILE_HEIGHT;
            GetGlobalCenter();
        }

        public IntPoint GetStartTile()
        {
            return _startTile;
        }

        /// <summary>
        /// Writes the current tile data into the map at the start tile.
        /// </summary>
        public void SetTileData()
        {
            SetTileData(_tileData);
        }

        /// <summary>
        /// Makes the given table the prefab's tile data and writes it into the map: 0 clears the
        /// tile, any other value places the tile with that ID.
        /// </summary>
        public void SetTileData(int[,] tileData)
        {
            _tileData = tileData;
            for (int row = 0; row < TileHeight; row++)
            {
                for (int col = 0; col < TileWidth; col++)
                {
                    int tileId = _tileData[row, col];
                    if (tileId == 0)
                    {
                        _map.SetTile(_startTile.X + col, _startTile.Y + row, null, false);
                    }
                    else
                    {
                        _map.SetTileByID(_startTile.X + col, _startTile.Y + row, tileId, false);
                    }
                }
            }
        }

        /// <summary>
        /// True when the tile lies inside the prefab's footprint.
        /// </summary>
        public bool IsTileOccupied(int tileX, int tileY)
        {
            return tileX >= _startTile.X && tileX <= _startTile.X + TileWidth - 1
                && tileY >= _startTile.Y && tileY <= _startTile.Y + TileHeight - 1;
        }

        /// <summary>
        /// Called when the prefab leaves the map: it is dropped from the ID table and the blocking
        /// tiles it put into the map are cleared.
        /// </summary>
        public virtual void CleanUp()
        {
            if (_staticPrefabByIDDict.ContainsKey(_id) && _staticPrefabByIDDict[_id] == this)
            {
                _staticPrefabByIDDict.Remove(_id);
            }

            if (_map != null)
            {
                for (int row = 0; row < TileHeight; row++)
                {
                    for (int col = 0; col < TileWidth; col++)
                    {
                        if (_tileData[row, col] != 0)
                        {
                            _map.SetTile(_startTile.X + col, _startTile.Y + row, null, false);
                        }
                    }
                }
            }
        }
        #endregion

        #region state
        /// <summary>
        /// Records the state. With networkUpdate the change goes to the server, which hands it on
        /// to the other players; a state that came from the network is applied with false.
        /// </summary>
        public virtual void SetState(string state, bool networkUpdate)
        {
            _state = state;
            if (networkUpdate && SpaceGame._client != null)
            {
                SpaceGame._client.SendStaticPrefabStateChange(this);
            }
        }

        /// <summary>
        /// Writes the console line that tells which prefab a player is about to place.
        /// </summary>
        public void Print(PlayerEntity playerEntity)
        {
            Console.WriteLine("Static Prefab " + _name + " (ID " + _id + ", state " + _state + ", " + TileWidth + "x" + TileHeight + " tiles) for " + playerEntity.Name);
        }
        #endregion

        #region serialization
        /// <summary>
        /// Field order must match NetworkDeSerialize: name, ID, start tile X and Y, state.
        /// </summary>
        public void NetworkSerialize(NetOutgoingMessage outmsg)
        {
            outmsg.Write(_name);
            outmsg.Write(_id);
            outmsg.Write(_startTile.X);
            outmsg.Write(_startTile.Y);
            outmsg.Write(_state);
        }

        /// <summary>
        /// Builds the prefab on the current map, in the chunk under its centre tile. An unknown
        /// name gives null, with the rest of the fields left unread.
        /// </summary>
        public static StaticPrefab NetworkDeSerialize(NetIncomingMessage inmsg)
        {
            StaticPrefab staticPrefab = GetNewStaticPrefabByName(inmsg.ReadString());
            if (staticPrefab != null)
            {
                int id = inmsg.ReadInt32();
                int startTileX = inmsg.ReadInt32();
                int startTileY = inmsg.ReadInt32();
                string state = inmsg.ReadString();
                staticPrefab.Restore(SpaceGame._map, id, new IntPoint(startTileX, startTileY), state);
                staticPrefab.SetChunk(SpaceGame._map.GetChunkAtTile(startTileX + staticPrefab.TileWidth / 2, startTileY + staticPrefab.TileHeight / 2));
            }
            return staticPrefab;
        }

        /// <summary>
        /// Inserts the prefab into staticPrefabs under its ID, in the chunk it belongs to.
        /// </summary>
        public void SerializeInsert(SQLiteConnection cn)
        {
            using (SQLiteCommand cmd = cn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO staticPrefabs (ID, ChunkId, Name, StartTileX, StartTileY, State) VALUES (@id, @chunkId, @name, @startTileX, @startTileY, @state);";
                cmd.Parameters.AddWithValue("@id", _id);
                cmd.Parameters.AddWithValue("@chunkId", CurChunk.ChunkId);
                cmd.Parameters.AddWithValue("@name", _name);
                cmd.Parameters.AddWithValue("@startTileX", _startTile.X);
                cmd.Parameters.AddWithValue("@startTileY", _startTile.Y);
                cmd.Parameters.AddWithValue("@state", _state);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads one row of staticPrefabs. The tiles are saved with the chunk, so they are not
        /// written again here. An unknown name gives null.
        /// </summary>
        public static StaticPrefab DeSerializeDB(SQLiteDataReader reader, Map map)
        {
            StaticPrefab staticPrefab = GetNewStaticPrefabByName(Convert.ToString(reader["Name"]));
            if (staticPrefab != null)
            {
                IntPoint startTile = new IntPoint(Convert.ToInt32(reader["StartTileX"]), Convert.ToInt32(reader["StartTileY"]));
                staticPrefab.Restore(map, Convert.ToInt32(reader["ID"]), startTile, Convert.ToString(reader["State"]));
            }
            return staticPrefab;
        }

        private void Restore(Map map, int id, IntPoint startTile, string state)
        {
            SetMap(map);
            _id = id;
            SetStartTile(startTile);
            SetState(state, false);
        }
        #endregion

        #region update and draw
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Runs after Update on the machine that hosts the server.
        /// </summary>
        public virtual void ServerUpdate(GameTime gameTime)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
        }

        /// <summary>
        /// Draws at a screen spot, as the build window's preview does.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
        }

        /// <summary>
        /// Drawn after the player, for parts that cover it.
        /// </summary>
        public virtual void DrawOver(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {
        }

        /// <summary>
        /// Clips the device to the prefab's bounds on screen, or to _overrideHeight above its
        /// bottom, kept inside the viewport. The caller saves and restores the old rectangle.
        /// </summary>
        protected void HandleScissorRect(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            int clipHeight = _overrideHeight > 0 ? _overrideHeight : Height;
            Rectangle bounds = new Rectangle((int)(X - screenGameFieldPosition.X), (int)(Y + Height - clipHeight - screenGameFieldPosition.Y), Width, clipHeight);
            spriteBatch.GraphicsDevice.ScissorRectangle = Rectangle.Intersect(bounds, spriteBatch.GraphicsDevice.Viewport.Bounds);
        }
        #endregion

        #region events
        public virtual bool IsAtPoint(Vector2 globalPoint)
        {
            return IsPointWithinRoughBoundingBox(globalPoint);
        }

        public virtual void RightClicked(float globalMouseX, float globalMouseY)
        {
        }

        public virtual void DamagedByExplosion()
        {
        }

        protected virtual void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
        }
        #endregion

        #region properties
        public string Name
        {
            get { return _name; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public Map Map
        {
            get { return _map; }
        }

        public Vector2 Position
        {
            get { return Pos; }
        }

        public Vector2 GlobalCenter
        {
            get { return GetGlobalCenter(); }
        }

        public int TileWidth
        {
            get { return _tileData.GetLength(1); }
        }

        public int TileHeight
        {
            get { return _tileData.GetLength(0); }
        }
        #endregion
    }
}
