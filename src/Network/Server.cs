/*
 * Runs the host side of a Lidgren game session and keeps the peers in step with the host's map.
 * Start opens a NetServer on a port, and Update drains the incoming queue each frame, handing data
 * packets to ReceivedData, which picks a handler by the packet's first byte. Each connection has
 * to send CONNECTION_REQUEST before anything else is handled, and INITIALINFO before it gets a
 * player and is counted in _remotePlayers, the set SendToRemotes writes to. Handlers look up the
 * sender's player, apply the change to SpaceGame._map unless the host's own connection sent it,
 * and pass the change on. _inventoryItemByIdDictionary lets packets name items by their server id,
 * and the public Send methods push the host's own events out.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Background;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.Utils;

namespace SpaceGame.Network
{
    /// <summary>
    /// The host's server. It runs inside the host's game and keeps the host's map (SpaceGame._map):
    /// what another player does is applied to that map and sent on to the other players, and what
    /// happens on the host goes out to everyone who joined. The host's own client connects to it
    /// too, on the loopback address; that client shares the map with the server, so what it sends
    /// has already happened here and is only passed on.
    /// </summary>
    class Server
    {
        /// <summary>
        /// Null before Start and after Stop. Update, UpdateComplete and most public senders test
        /// _serverRunning before they use it.
        /// </summary>
        NetServer _netServer;
        /// <summary>
        /// The application identifier "game" given here has to match the one the clients configure,
        /// or Lidgren turns their connections away.
        /// </summary>
        NetPeerConfiguration _config;

        /// <summary>
        /// Start sets it to true and Stop sets it to false. The public methods that test it return
        /// at once when it is false, so host code can call them when no server is running.
        /// </summary>
        public bool _serverRunning;

        /// <summary>
        /// The host's own client, or null until its connection request arrives.
        /// </summary>
        NetConnection _ownConnection;
        /// <summary>
        /// Holds every connection that has sent CONNECTION_REQUEST, with the name it gave.
        /// ReceivedData drops other packets from connections that are not in here, and chat goes to
        /// all of its keys, the host's own client and players who have not joined yet included.
        /// </summary>
        Dictionary<NetConnection, string> _machineNames = new Dictionary<NetConnection, string>();
        /// <summary>
        /// The other players' entities on the host's map, by connection; a connection joins once
        /// its client asked for the initial info.
        /// </summary>
        Dictionary<NetConnection, PlayerEntity> _remotePlayers = new Dictionary<NetConnection, PlayerEntity>();

        /// <summary>
        /// Milliseconds between two rounds of creature position updates to the players who joined.
        /// </summary>
        protected long _timeBetweenLivingEntityUpdates = 1000;
        /// <summary>
        /// Update adds to it from the elapsed game time, and UpdateComplete compares it with
        /// _timeBetweenLivingEntityUpdates and resets it.
        /// </summary>
        protected long _curTimeBetweenLivingEntityUpdates;

        /// <summary>
        /// Maps server item ids to item instances, so that packets naming an item by id can find
        /// it. It is filled as items get server ids here and emptied as they leave the world or a
        /// container. It is public, so host code can fill and clear it too.
        /// </summary>
        public Dictionary<int, InventoryItem> _inventoryItemByIdDictionary = new Dictionary<int, InventoryItem>();

        /// <summary>
        /// Each call builds a fresh NetServer on the given port. Update starts reading its messages
        /// on the next frame.
        /// </summary>
        public void Start(int port)
        {
            _config = new NetPeerConfiguration("game");
            _config.Port = port;
            _netServer = new NetServer(_config);
            _netServer.Start();
            _serverRunning = true;
            Console.WriteLine("Server started on PORT: " + _config.Port);
        }

        public void Stop()
        {
            if (_netServer != null)
            {
                // The string is the disconnect reason sent to the connected clients.
                _netServer.Shutdown("Server stopped");
                // With the field null, a second Stop skips the shutdown.
                _netServer = null;
            }
            _serverRunning = false;
            // Forgets the connections, but _inventoryItemByIdDictionary is kept;
            // ClearInventoryItemDictionary empties it.
            CleanUp();
        }

        /// <summary>
        /// Resets the state kept per connection and the creature timer. It does not touch the map,
        /// so entities already on it stay there.
        /// </summary>
        public void CleanUp()
        {
            _ownConnection = null;
            _machineNames.Clear();
            _remotePlayers.Clear();
            _curTimeBetweenLivingEntityUpdates = 0;
        }

        /// <summary>
        /// Called once a frame. It handles every queued message before it returns, so packets that
        /// arrived during one frame are all applied in that frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!_serverRunning)
            {
                return;
            }
            // Time builds up even in frames with no messages. The cast drops fractions, so a 16.67
            // ms frame counts as 16.
            _curTimeBetweenLivingEntityUpdates += (long)gameTime.ElapsedGameTime.TotalMilliseconds;

            NetIncomingMessage inmsg;
            // ReadMessage returns null once the queue is empty, which ends the loop.
            while ((inmsg = _netServer.ReadMessage()) != null)
            {
                switch (inmsg.MessageType)
                {
                    case NetIncomingMessageType.StatusChanged:
                        // Connecting and connected statuses are ignored. A connection only counts
                        // once it sends CONNECTION_REQUEST, and only a disconnect is undone here.
                        if (inmsg.SenderConnection.Status == NetConnectionStatus.Disconnected)
                        {
                            Disconnected(inmsg.SenderConnection);
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        ReceivedData(inmsg);
                        break;
                    default:
                        break;
                }
                // The message goes back to Lidgren's pool after its handler returns, so no handler
                // may keep inmsg or its buffer.
                _netServer.Recycle(inmsg);
            }
        }

        /// <summary>
        /// Once a frame, after the world has moved: the creatures near each player who joined.
        /// </summary>
        public void UpdateComplete()
        {
            // Sends nothing until at least 1000 ms have added up. At 60 frames a second, each
            // frame adds 16, so 62 frames give 992 and the 63rd reaches 1008 and sends.
            if (!_serverRunning || _curTimeBetweenLivingEntityUpdates < _timeBetweenLivingEntityUpdates)
            {
                return;
            }
            // The count goes back to zero instead of being reduced by 1000, so the 8 ms over in
            // the example is dropped and the next round needs another full 1000 ms.
            _curTimeBetweenLivingEntityUpdates = 0;
            // Only players who joined get these. The host's own client shares the map and already
            // sees the creatures move.
            foreach (KeyValuePair<NetConnection, PlayerEntity> remotePlayer in _remotePlayers)
            {
                // A creature in chunks near two players is sent to each of them separately, one
                // message per creature per recipient.
                foreach (Chunk chunk in remotePlayer.Value.NearbyChunks)
                {
                    foreach (LivingEntity livingEntity in chunk.Mobs)
                    {
                        NetOutgoingMessage om = _netServer.CreateMessage();
                        om.Write((byte)PacketTypes.new_LIVING_ENTITY_SPATIAL_STATE);
                        om.Write(livingEntity.LivingEntityID);
                        livingEntity.NetworkSerializeSpatialState(om);
                        // UnreliableSequenced drops lost copies and any that arrive after a newer
                        // one. A missed position is simply replaced by the next round.
                        _netServer.SendMessage(om, remotePlayer.Key, NetDeliveryMethod.UnreliableSequenced);
                    }
                }
            }
        }

        private void ReceivedData(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            // The first byte of every packet is its type. Each handler reads the rest in the order
            // the sender wrote it.
            PacketTypes packetType = (PacketTypes)inmsg.ReadByte();

            // This check has to come before the registration check below, because this packet is
            // the one that registers a connection.
            if (packetType == PacketTypes.CONNECTION_REQUEST)
            {
                ReceivedConnectionRequest(inmsg);
                return;
            }
            if (!_machineNames.ContainsKey(sender))
            {
                return; // EVERY CLIENT INTRODUCES ITSELF FIRST.
            }

            // Types with no case here are read and ignored.
            switch (packetType)
            {
                case PacketTypes.INITIALINFO:
                    ReceivedInitialInfoRequest(inmsg);
                    break;
                case PacketTypes.CHAT:
                    ReceivedChat(inmsg);
                    break;
                case PacketTypes.CHUNK:
                    ReceivedChunkRequest(inmsg);
                    break;
                case PacketTypes.REQUEST_SURROUNDING_CHUNKS:
                    ReceivedSurroundingChunksRequest(inmsg);
                    break;
                case PacketTypes.PLAYER_INFO_REQUEST:
                    ReceivedPlayerInfoRequest(inmsg);
                    break;
                case PacketTypes.REQUEST_LIVING_ENTITY:
                    ReceivedLivingEntityRequest(inmsg);
                    break;
                case PacketTypes.BLOCKCHANGE:
                    ReceivedBlockChange(inmsg);
                    break;
                case PacketTypes.BACKGROUND_BLOCKCHANGE:
                    ReceivedBackgroundBlockChange(inmsg);
                    break;
                case PacketTypes.PLAYER_MELEE_HIT_BLOCK:
                    ReceivedMeleeHitBlock(inmsg);
                    break;
                case PacketTypes.TREE_SEGMENT_HEALTH:
                    ReceivedDamageTreeSegment(inmsg);
                    break;
                case PacketTypes.new_PLAYER_SPATIAL_STATE_AND_INPUT_STATE:
                    ReceivedPlayerSpatialStateAndInputState(inmsg);
                    break;
                case PacketTypes.new_PLAYER_MOUSE_TILE:
                    ReceivedPlayerMouseTile(inmsg);
                    break;
                case PacketTypes.EQUIPMENT:
                    ReceivedEquipment(inmsg);
                    break;
                case PacketTypes.PLAYER_HELD_ITEM:
                    ReceivedPlayerHeldItem(inmsg);
                    break;
                case PacketTypes.PLAYER_GUN_FIRE:
                    ReceivedPlayerGunFire(inmsg);
                    break;
                case PacketTypes.WEAPON_ANIMATION_TRANSITION:
                    ReceivedPlayerWeaponAnimationTransition(inmsg);
                    break;
                case PacketTypes.WEAPON_ANIMATION:
                    ReceivedPlayerWeaponAnimation(inmsg);
                    break;
                case PacketTypes.WEAPON_ACTION:
                    ReceivedWeaponAction(inmsg);
                    break;
                // Both kinds carry an item under the sender's local id, and the same handler gives
                // it a server id.
                case PacketTypes.CREATE_ITEM:
                case PacketTypes.CREATE_ITEM_LOCAL:
                    ReceivedLocalItem(inmsg);
                    break;
                case PacketTypes.PLAYER_DROP_ITEM:
                    ReceivedPlayerDropItem(inmsg);
                    break;
                case PacketTypes.PLAYER_PICK_UP_ITEM:
                    ReceivedPlayerPickedUpItem(inmsg);
                    break;
                case PacketTypes.PLAYER_DROP_ITEM_IN_CONTAINER:
                    ReceivedPlayerDropItemInContainer(inmsg);
                    break;
                case PacketTypes.PLAYER_PICK_UP_ITEM_FROM_CONTAINER:
                    ReceivedPlayerPickedUpItemFromContainer(inmsg);
                    break;
                case PacketTypes.PLAYER_TRASH_ITEM_IN_CONTAINER:
                    ReceivedPlayerTrashItemInContainer(inmsg);
                    break;
                case PacketTypes.SPLIT_STACK:
                    ReceivedSplitStack(inmsg);
                    break;
                case PacketTypes.PLAYER_FLIP_ITEM:
                    ReceivedFlipItem(inmsg);
                    break;
                case PacketTypes.PLAYER_ROTATE_ITEM:
                    ReceivedRotateItem(inmsg);
                    break;
                case PacketTypes.PLAYER_SUCK_ITEMS:
                    ReceivedPlayerSuckItems(inmsg);
                    break;
                case PacketTypes.PLAYER_SUCK_ITEMS_UPDATE:
                    ReceivedPlayerSuckItemsUpdate(inmsg);
                    break;
                case PacketTypes.STATIC_PREFAB_STATE_CHANGE:
                    ReceivedStaticPrefabStateChange(inmsg);
                    break;
                case PacketTypes.LIVING_ENTITY_DAMAGE:
                    ReceivedLivingEntityDamage(inmsg);
                    break;
                default:
                    break;
            }
        }

        #region Connections and players

        /// <summary>
        /// Carries a flag saying whether the sender runs on the host's own game, then its machine
        /// name.
        /// </summary>
        private void ReceivedConnectionRequest(NetIncomingMessage inmsg)
        {
            bool ownServer = inmsg.ReadBoolean();
            string machineName = inmsg.ReadString();
            NetConnection sender = inmsg.SenderConnection;
            // The indexer overwrites, so a second request from the same connection only replaces
            // its name.
            _machineNames[sender] = machineName;
            // Only the first connection that sets the flag becomes the host's own. A later one is
            // registered as an ordinary connection and has to join through INITIALINFO to get a
            // player.
            if (ownServer && _ownConnection == null)
            {
                _ownConnection = sender;
            }
            Console.WriteLine("Server: " + machineName + " connected.");
        }

        /// <summary>
        /// Undoes what the connection set up: the host's own link, a joined player's entity on the
        /// map, and then its name.
        /// </summary>
        private void Disconnected(NetConnection connection)
        {
            if (connection == _ownConnection)
            {
                _ownConnection = null;
            }
            // A registered connection that never joined has no entity, so only its name is
            // removed.
            if (_remotePlayers.ContainsKey(connection))
            {
                PlayerEntity playerEntity = _remotePlayers[connection];
                _remotePlayers.Remove(connection);
                Map map = SpaceGame._map;
                // With no map loaded, the entity only leaves _remotePlayers.
                if (map != null)
                {
                    map.Players.Remove(playerEntity);
                    map._playerEntityDictionary.Remove(playerEntity.PlayerId);
                }
            }
            // Only connections that introduced themselves are logged and removed from the names.
            if (_machineNames.ContainsKey(connection))
            {
                Console.WriteLine("Server: " + _machineNames[connection] + " disconnected.");
                _machineNames.Remove(connection);
            }
        }

        /// <summary>
        /// The player whose client sent the message: the host's own player, a player who joined,
        /// or null.
        /// </summary>
        private PlayerEntity GetPlayer(NetConnection connection)
        {
            // The host's own player is not in _remotePlayers, so its connection is matched
            // separately.
            if (connection == _ownConnection)
            {
                return SpaceGame._playerEntity;
            }
            PlayerEntity playerEntity;
            // TryGetValue leaves null for a connection without a player, which includes registered
            // connections that have not joined yet. Callers treat null as "ignore the message".
            _remotePlayers.TryGetValue(connection, out playerEntity);
            return playerEntity;
        }

        /// <summary>
        /// A client speaks only for its own player: the id that it sends must be its player's.
        /// </summary>
        private PlayerEntity GetPlayer(NetConnection connection, int playerId)
        {
            PlayerEntity playerEntity = GetPlayer(connection);
            // For example, a client whose player has id 2 but sends id 3 gets null, and the
            // handler drops the message.
            if (playerEntity == null || playerEntity.PlayerId != playerId)
            {
                return null;
            }
            return playerEntity;
        }

        /// <summary>
        /// A joining player gets the map's description and then its player, at the map's spawn
        /// point; its entity joins the host's map.
        /// </summary>
        private void ReceivedInitialInfoRequest(NetIncomingMessage inmsg)
        {
            // Joining needs a map, and it happens once per connection.
            NetConnection sender = inmsg.SenderConnection;
            Map map = SpaceGame._map;
            // The host's own client already has its player, and a second request from a joined
            // connection must not create a second entity.
            if (sender == _ownConnection || _remotePlayers.ContainsKey(sender) || map == null)
            {
                return;
            }
            // The name is only used in the log line below.
            string machineName = inmsg.ReadString();

            // Made at the origin with its size first, because GetSpawnLocation needs its width and
            // height.
            PlayerEntity playerEntity = new PlayerEntity(0, 0, 37, 112);
            Vector2 spawn = GetSpawnLocation(map, playerEntity);
            playerEntity.X = spawn.X;
            playerEntity.Y = spawn.Y;
            // NO MACHINE NAME: THE HOST'S SAVE WRITES ITS PLAYERS BY MACHINE NAME, AND A PLAYER
            // JOINING FROM THE HOST'S OWN MACHINE WOULD OVERWRITE THE HOST'S PLAYER.
            playerEntity.PlayerId = GetNextPlayerId(map);
            playerEntity.PooBrain = true;

            // The fields are written in the order the client reads them, so reordering or adding
            // fields changes the protocol on both sides.
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.INITIALINFO);
            om.Write(map.MapId);
            om.Write((byte)map.MapGenType);
            om.Write(map.Seed);
            // The spawn point goes out truncated to ints here, but as floats in INITIALIZE_PLAYER
            // below. A spawn X of 100.5 is sent as 100 here.
            om.Write((int)spawn.X);
            om.Write((int)spawn.Y);
            om.Write(map.NumChunksWidth);
            om.Write(map.NumChunksHeight);
            om.Write(map.TimeMS);
            om.Write(map.CloudDensity);
            om.Write(map.WorldRotationDeg);
            // Both messages go ReliableOrdered on channel 0, so INITIALIZE_PLAYER always arrives
            // after INITIALINFO.
            _netServer.SendMessage(om, sender, NetDeliveryMethod.ReliableOrdered);

            om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.INITIALIZE_PLAYER);
            om.Write(playerEntity.PlayerId);
            om.Write(spawn.X);
            om.Write(spawn.Y);
            _netServer.SendMessage(om, sender, NetDeliveryMethod.ReliableOrdered);

            // From here on the connection receives what SendToRemotes sends and creature updates
            // from UpdateComplete, and GetPlayer finds its entity.
            _remotePlayers[sender] = playerEntity;
            map.AddPlayer(playerEntity);
            Console.WriteLine("Server: " + machineName + " joined as player " + playerEntity.PlayerId + ".");
        }

        /// <summary>
        /// As a respawn: the map's spawn point is the player's bottom centre; without one, the top
        /// of the middle column.
        /// </summary>
        private static Vector2 GetSpawnLocation(Map map, PlayerEntity playerEntity)
        {
            // A spawn point at (0, 0) counts as "none set".
            if (map._spawnPoint.X == 0 && map._spawnPoint.Y == 0)
            {
                // With 400 columns the player stands on column 200. Its top is placed one player
                // height above the top of the column's highest block, so its feet rest on that
                // block.
                int spawnTileX = map.GetNumCols() / 2;
                int spawnTileY = map.GetHighestBlock(spawnTileX);
                return new Vector2(spawnTileX * Map.TILE_WIDTH, spawnTileY * Map.TILE_HEIGHT - playerEntity.Height);
            }
            // The point becomes the player's bottom centre. For a spawn point at Y 2000 and a
            // height of 112, the top is at 1888.
            return new Vector2(map._spawnPoint.X - (playerEntity.Width / 2), map._spawnPoint.Y - playerEntity.Height);
        }

        /// <summary>
        /// Returns one more than the highest id on the map, or 1 for an empty map. With ids {1, 2,
        /// 5} it returns 6; once 5 has left, it returns 3, so ids can be reused.
        /// </summary>
        private static int GetNextPlayerId(Map map)
        {
            int highestId = 0;
            foreach (int id in map._playerEntityDictionary.Keys)
            {
                highestId = Math.Max(highestId, id);
            }
            return highestId + 1;
        }

        /// <summary>
        /// Any registered connection may ask, with or without a player. The answer reuses the
        /// request's packet type and goes to the asker alone.
        /// </summary>
        private void ReceivedPlayerInfoRequest(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();
            // An unknown id or a missing map gets no answer.
            if (map != null && map._playerEntityDictionary.ContainsKey(id))
            {
                NetOutgoingMessage om = _netServer.CreateMessage();
                om.Write((byte)PacketTypes.PLAYER_INFO_REQUEST);
                map._playerEntityDictionary[id].NetworkSerializePlayer(om);
                _netServer.SendMessage(om, inmsg.SenderConnection, NetDeliveryMethod.ReliableUnordered);
            }
        }

        /// <summary>
        /// Every connected player, the host and the writer too, reads each line with the name of
        /// the machine that wrote it.
        /// </summary>
        private void ReceivedChat(NetIncomingMessage inmsg)
        {
            // ReceivedData lets this run only for connections found in _machineNames, so the
            // lookup below always finds the sender's name.
            string message = inmsg.ReadString();
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.CHAT);
            om.Write(_machineNames[inmsg.SenderConnection] + ": " + message);
            // Goes to every registered connection, including those that have not joined yet. The
            // keys are copied into a list because SendMessage takes a list of recipients.
            _netServer.SendMessage(om, new List<NetConnection>(_machineNames.Keys), NetDeliveryMethod.ReliableUnordered);
        }

        #endregion

        #region Chunks and blocks

        private void ReceivedChunkRequest(NetIncomingMessage inmsg)
        {
            // The value is read only to move past it.
            inmsg.ReadInt32(); // MAP ID, ONE MAP ONLY
            int chunkX = inmsg.ReadInt32();
            int chunkY = inmsg.ReadInt32();
            // Any connection with a player may ask, the host's own included.
            if (GetPlayer(inmsg.SenderConnection) == null)
            {
                return;
            }
            Chunk chunk = SpaceGame._map.GetChunk(chunkX, chunkY);
            // Coordinates with no chunk get no answer.
            if (chunk != null)
            {
                SendChunk(inmsg.SenderConnection, chunk);
            }
        }

        /// <summary>
        /// Part of joining: the chunks around the player, then a marker saying they are complete.
        /// </summary>
        private void ReceivedSurroundingChunksRequest(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            // The player id must be the sender's own. The host's own client shares the map and
            // needs no chunks.
            if (playerEntity == null || sender == _ownConnection)
            {
                return;
            }
            // Every chunk goes out through SendChunk on channel 0 before the INITIALINFOCOMPLETE
            // below, so the marker arrives only after all of them.
            foreach (Chunk chunk in SpaceGame._map.GetChunkAndSurroundingChunks(playerEntity.CurGlobalCenter))
            {
                SendChunk(sender, chunk);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.INITIALINFOCOMPLETE);
            _netServer.SendMessage(om, sender, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The chunk's tiles, then what stands in it: its background objects, trees, static
        /// prefabs and items.
        /// </summary>
        private void SendChunk(NetConnection recipient, Chunk chunk)
        {
            // Every message goes ReliableOrdered on channel 0, so the tiles arrive before the
            // objects that stand on them.
            Map map = SpaceGame._map;
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.CHUNK);
            om.Write(map.MapId);
            om.Write(chunk.X);
            om.Write(chunk.Y);
            chunk.NetworkEncode(om);
            _netServer.SendMessage(om, recipient, NetDeliveryMethod.ReliableOrdered);

            // Each static entity is sent as a background object.
            foreach (Entity staticEntity in chunk.StaticEntities)
            {
                om = _netServer.CreateMessage();
                om.Write((byte)PacketTypes.BACKGROUNDOBJECT);
                ((BackgroundObject)staticEntity).NetworkEncode(om);
                _netServer.SendMessage(om, recipient, NetDeliveryMethod.ReliableOrdered);
            }
            foreach (GrowingPlant growingPlant in chunk.GrowingPlants)
            {
                // Growing plants that are not trees are not sent.
                if (growingPlant is Tree tree)
                {
                    om = _netServer.CreateMessage();
                    om.Write((byte)PacketTypes.GROWINGPLANT);
                    tree.NetworkEncode(om);
                    _netServer.SendMessage(om, recipient, NetDeliveryMethod.ReliableOrdered);
                }
            }
            foreach (StaticPrefab staticPrefab in chunk.StaticPrefabs)
            {
                om = _netServer.CreateMessage();
                om.Write((byte)PacketTypes.STATIC_PREFAB);
                staticPrefab.NetworkSerialize(om);
                _netServer.SendMessage(om, recipient, NetDeliveryMethod.ReliableOrdered);
            }
            // ITEMS ADDED THIS FRAME WAIT IN _newItems UNTIL THE CHUNK'S NEXT UPDATE.
            List<InventoryItem> items = new List<InventoryItem>(chunk.InventoryItems);
            // Adds the items waiting in _newItems to the chunk's current items.
            items.AddRange(chunk._newItems);
            foreach (InventoryItem item in items)
            {
                // Each item goes out in the same CREATE_ITEM form used for new items, with its
                // server id.
                _netServer.SendMessage(CreateNewItemMessage(item), recipient, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// A joined player's change to the host's map; the others get it as the host's own.
        /// </summary>
        private void ReceivedBlockChange(NetIncomingMessage inmsg)
        {
            // All fields are read before the checks, in the order the client writes them. This
            // packet has no overlay byte.
            int tileX = inmsg.ReadInt32();
            int tileY = inmsg.ReadInt32();
            int tileId = inmsg.ReadInt32();
            byte coveringType = inmsg.ReadByte();
            bool flipped = inmsg.ReadBoolean();
            byte rotByte = inmsg.ReadByte();
            // Changes from the host's own client are already on the shared map, so only joined
            // players' changes are applied and passed on.
            if (GetPlayer(inmsg.SenderConnection) == null || inmsg.SenderConnection == _ownConnection)
            {
                return;
            }
            // The tile is set on the host's map before the change is passed on.
            SpaceGame._map.SetTileByID(tileX, tileY, tileId, flipped, rotByte, false);
            // Overlay is passed on as 0. Covering, flip and rotation go through unchanged, and the
            // sender is left out because it made the change itself.
            SendToRemotes(CreateBlockChangeMessage(tileX, tileY, tileId, coveringType, 0, flipped, rotByte), inmsg.SenderConnection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Same path as ReceivedBlockChange, but for the modifiable background layer and without a
        /// covering byte.
        /// </summary>
        private void ReceivedBackgroundBlockChange(NetIncomingMessage inmsg)
        {
            int tileX = inmsg.ReadInt32();
            int tileY = inmsg.ReadInt32();
            int tileId = inmsg.ReadInt32();
            bool flipped = inmsg.ReadBoolean();
            byte rotByte = inmsg.ReadByte();
            // The host's own background changes are already on the shared map.
            if (GetPlayer(inmsg.SenderConnection) == null || inmsg.SenderConnection == _ownConnection)
            {
                return;
            }
            SpaceGame._map.SetModifiableBackgroundTileByID(tileX, tileY, tileId, flipped, rotByte, false);
            SendToRemotes(CreateBackgroundBlockChangeMessage(tileX, tileY, tileId, flipped, rotByte), inmsg.SenderConnection, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A pick breaks the block that it hits; the map sends the change and drops what the block
        /// gives.
        /// </summary>
        private void ReceivedMeleeHitBlock(NetIncomingMessage inmsg)
        {
            // Unlike a block change, this packet is handled for the host's own client too, so the
            // host's hits are broken here.
            int tileX = inmsg.ReadInt32();
            int tileY = inmsg.ReadInt32();
            Map map = SpaceGame._map;
            // A row outside the map is dropped. The column is not range-checked here.
            if (GetPlayer(inmsg.SenderConnection) == null || tileY < 0 || tileY >= map.GetNumRows())
            {
                return;
            }
            // The column goes through MathUtils.LoopInt with the map's column count before the
            // tile is broken.
            map.BreakAndDropTileAt(MathUtils.LoopInt(map.GetNumCols(), tileX), tileY);
        }

        /// <summary>
        /// Called for the host's own block changes. It goes to every joined player, and unlike the
        /// relay path it carries the real overlay.
        /// </summary>
        public void SendRemoteBlockChange(int tileX, int tileY, int tileId, byte coveringType, byte overlayType, bool flipped, byte rotByte)
        {
            if (!_serverRunning)
            {
                return;
            }
            // A null exception means nobody is left out.
            SendToRemotes(CreateBlockChangeMessage(tileX, tileY, tileId, coveringType, overlayType, flipped, rotByte), null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The tile's rotation is read back from the map, where the change has just been made.
        /// </summary>
        public void SendRemoteBackgroundBlockChange(int tileX, int tileY, int tileId, bool flipped)
        {
            if (!_serverRunning)
            {
                return;
            }
            // A missing tile sends rotation 0.
            Tile tile = SpaceGame._map.GetModifiableBackgroundTileUnsafe(tileX, tileY);
            byte rotByte = tile != null ? tile._rotByte : (byte)0;
            SendToRemotes(CreateBackgroundBlockChangeMessage(tileX, tileY, tileId, flipped, rotByte), null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The field order here is the BLOCKCHANGE layout clients read. It has the overlay byte
        /// between covering and flip, which the incoming packet lacks.
        /// </summary>
        private NetOutgoingMessage CreateBlockChangeMessage(int tileX, int tileY, int tileId, byte coveringType, byte overlayType, bool flipped, byte rotByte)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.BLOCKCHANGE);
            om.Write(tileX);
            om.Write(tileY);
            om.Write(tileId);
            om.Write(coveringType);
            om.Write(overlayType);
            om.Write(flipped);
            om.Write(rotByte);
            return om;
        }

        /// <summary>
        /// Same layout as the incoming background change, so a client's change is passed on
        /// unchanged.
        /// </summary>
        private NetOutgoingMessage CreateBackgroundBlockChangeMessage(int tileX, int tileY, int tileId, bool flipped, byte rotByte)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.BACKGROUND_BLOCKCHANGE);
            om.Write(tileX);
            om.Write(tileY);
            om.Write(tileId);
            om.Write(flipped);
            om.Write(rotByte);
            return om;
        }

        /// <summary>
        /// Changed chunks are the ones that the host's save writes again.
        /// </summary>
        public void AddChunkToUpdate(Chunk chunk)
        {
            // Null chunks are ignored.
            if (_serverRunning && chunk != null)
            {
                NewSaveHandler.AddChunkToUpdate(chunk);
            }
        }

        #endregion

        #region Trees

        /// <summary>
        /// Applies a player's hit to one tree segment on the host's map and sends the resulting
        /// health.
        /// </summary>
        private void ReceivedDamageTreeSegment(NetIncomingMessage inmsg)
        {
            int chunkX = inmsg.ReadInt32();
            int chunkY = inmsg.ReadInt32();
            int growingPlantId = inmsg.ReadInt32();
            int treeSegmentId = inmsg.ReadInt32();
            int treeDamage = inmsg.ReadInt32();
            Chunk chunk = SpaceGame._map.GetChunk(chunkX, chunkY);
            // The chunk is looked up before the sender is checked. A missing chunk or a sender
            // without a player ends it.
            if (chunk == null || GetPlayer(inmsg.SenderConnection) == null)
            {
                return;
            }
            // Searches the chunk's plants for the tree by id and stops at the first one that has
            // the segment. An unknown tree or segment is ignored.
            foreach (GrowingPlant growingPlant in chunk.GrowingPlants)
            {
                if (growingPlant._Id == growingPlantId && growingPlant is Tree tree && tree._treeSegmentDict.ContainsKey(treeSegmentId))
                {
                    TreeSegment treeSegment = tree._treeSegmentDict[treeSegmentId];
                    // Damage is subtracted as sent, without a floor. Health 30 with damage 50
                    // leaves -20.
                    treeSegment._health -= treeDamage;
                    // Health goes to every joined player, the hitter included, so every copy of
                    // the tree takes the host's value.
                    SendTreeSegmentHealth(chunk, tree, treeSegment);
                    return;
                }
            }
        }

        /// <summary>
        /// The segment loses its health; each side's tree breaks there on its next update.
        /// </summary>
        public void SendBreakTreeAtSegment(TreeSegment treeSegment)
        {
            // The tree's chunk is found from the tree's base centre, not from where the segment
            // is.
            GrowingPlant growingPlant = treeSegment._tree;
            // Health is zeroed on the host's own segment before the value is sent.
            treeSegment._health = 0;
            SendTreeSegmentHealth(SpaceGame._map.GetChunkAtPoint(growingPlant._baseCenter), growingPlant, treeSegment);
        }

        /// <summary>
        /// Sends the segment's absolute health rather than the damage, so receiving the same
        /// message twice leaves the same result.
        /// </summary>
        private void SendTreeSegmentHealth(Chunk chunk, GrowingPlant growingPlant, TreeSegment treeSegment)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.TREE_SEGMENT_HEALTH);
            om.Write(chunk.X);
            om.Write(chunk.Y);
            om.Write(growingPlant._Id);
            om.Write(treeSegment._Id);
            // The last field is the health the receivers set on the segment.
            om.Write(treeSegment._health);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        #endregion

        #region Players

        /// <summary>
        /// Each player's moves reach the others; those of a player who joined move its entity on
        /// the host's map first.
        /// </summary>
        private void ReceivedPlayerSpatialStateAndInputState(NetIncomingMessage inmsg)
        {
            // The packet starts with the player id, which must be the sender's own.
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            // The host's own entity was moved by its own client, so the rest of this message is
            // left unread.
            if (sender != _ownConnection)
            {
                playerEntity.NetworkDeserializeSpatialState(inmsg);
                playerEntity.NetworkDeserializeInputState(inmsg);
            }
            // The state is written again from the host's entity, so others get the host's view of
            // the player.
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.new_PLAYER_SPATIAL_STATE_AND_INPUT_STATE);
            om.Write(playerEntity.PlayerId);
            playerEntity.NetworkSerializeSpatialState(om);
            playerEntity.NetworkSerializeInputState(om);
            // Unreliable and sequenced: lost or stale positions are dropped. The sender is left
            // out.
            SendToRemotes(om, sender, NetDeliveryMethod.UnreliableSequenced);
        }

        /// <summary>
        /// The player's aim and facing, shown to the other players.
        /// </summary>
        private void ReceivedPlayerMouseTile(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            int globalMouseX = inmsg.ReadInt32();
            int globalMouseY = inmsg.ReadInt32();
            float holdRotation = inmsg.ReadFloat();
            float headRotation = inmsg.ReadFloat();
            bool facingLeft = inmsg.ReadBoolean();
            // The values are read before this check because they are passed on whoever sent them.
            // Only a joined player's values change the host's entity, as rotation targets.
            if (sender != _ownConnection)
            {
                playerEntity.GlobalMouseX = globalMouseX;
                playerEntity.GlobalMouseY = globalMouseY;
                playerEntity.DestHoldRotation = holdRotation;
                playerEntity.DestHeadRotation = headRotation;
                playerEntity.FacingLeft = facingLeft;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.new_PLAYER_MOUSE_TILE);
            om.Write(playerEntity.PlayerId);
            om.Write(globalMouseX);
            om.Write(globalMouseY);
            om.Write(holdRotation);
            om.Write(headRotation);
            om.Write(facingLeft);
            SendToRemotes(om, sender, NetDeliveryMethod.UnreliableSequenced);
        }

        /// <summary>
        /// Equipment is applied to a joined player's entity and then written again from the entity
        /// for the others.
        /// </summary>
        private void ReceivedEquipment(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            if (sender != _ownConnection)
            {
                // The host's own equipment is already on its entity.
                playerEntity.NetworkDeserializeEquipment(inmsg);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.EQUIPMENT);
            om.Write(playerEntity.PlayerId);
            playerEntity.NetworkSerializeEquipment(om);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// A joined player's new held item replaces the one its entity holds, and the others get
        /// what the entity holds afterwards.
        /// </summary>
        private void ReceivedPlayerHeldItem(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            if (sender != _ownConnection)
            {
                // The item is rebuilt from the message as a new instance.
                InventoryItem inventoryItem = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
                // Anything that is not a HeldItem, null included, leaves the current item in the
                // player's hands.
                if (inventoryItem is HeldItem heldItem)
                {
                    if (playerEntity.HeldItem != null)
                    {
                        // The old item is disposed before the new one is equipped.
                        playerEntity.HeldItem.Dispose();
                    }
                    playerEntity.EquipHeldItem(heldItem, false);
                }
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_HELD_ITEM);
            om.Write(playerEntity.PlayerId);
            // What goes out is the entity's held item after the change, so a message that did not
            // hold a HeldItem passes on the previous one.
            InventoryItemHandler.NetworkSerializeInventoryItem(om, playerEntity.HeldItem);
            // Its own sequence channel keeps held-item changes in order without waiting for
            // channel 0 traffic.
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableOrdered, (int)SequenceChannels.SEQUENCE_CHANNEL_HELD_ITEM);
        }

        /// <summary>
        /// A joined player's shot is fired on the host's map and passed on to the others.
        /// </summary>
        private void ReceivedPlayerGunFire(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            float positionX = inmsg.ReadFloat();
            float positionY = inmsg.ReadFloat();
            float holdRotation = inmsg.ReadFloat();
            // The shot happens only if the entity holds a Gun. The message is passed on either
            // way.
            if (sender != _ownConnection && playerEntity.HeldItem is Gun gun)
            {
                gun.PlayFireAnimation(playerEntity);
                // Fires from the position and rotation the client sent, so projectiles start where
                // that player saw them start.
                gun.Fire(playerEntity, SpaceGame._map, new Vector2(positionX, positionY), holdRotation);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_GUN_FIRE);
            om.Write(playerEntity.PlayerId);
            om.Write(positionX);
            om.Write(positionY);
            om.Write(holdRotation);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Weapon animations only change how things look, so they are played on the host's entity
        /// and passed on with no further checks.
        /// </summary>
        private void ReceivedPlayerWeaponAnimationTransition(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            string animationName = inmsg.ReadString();
            float transitionTime = inmsg.ReadFloat();
            float animationSpeed = inmsg.ReadFloat();
            // Played only for joined players who hold an item.
            if (sender != _ownConnection && playerEntity.HeldItem != null)
            {
                playerEntity.HeldItem.PlayAnimationTransition(animationName, transitionTime, animationSpeed);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ANIMATION_TRANSITION);
            om.Write(playerEntity.PlayerId);
            om.Write(animationName);
            om.Write(transitionTime);
            om.Write(animationSpeed);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Like the transition, but it starts an animation without blending into it.
        /// </summary>
        private void ReceivedPlayerWeaponAnimation(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            string animationName = inmsg.ReadString();
            float animationSpeed = inmsg.ReadFloat();
            if (sender != _ownConnection && playerEntity.HeldItem != null)
            {
                playerEntity.HeldItem.PlayAnimation(animationName, animationSpeed);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ANIMATION);
            om.Write(playerEntity.PlayerId);
            om.Write(animationName);
            om.Write(animationSpeed);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// A joined player's melee action is applied by its weapon, and the action byte is passed
        /// on.
        /// </summary>
        private void ReceivedWeaponAction(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            if (playerEntity == null)
            {
                return;
            }
            // PeekByte reads the action byte without moving past it, so NetworkReceivedAction
            // still reads it from the current position.
            byte weaponAction = inmsg.PeekByte();
            if (sender != _ownConnection && playerEntity.HeldItem is MeleeWeapon meleeWeapon)
            {
                // Only a held MeleeWeapon reads the action. Any other item leaves it unread.
                meleeWeapon.NetworkReceivedAction(playerEntity, inmsg);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ACTION);
            om.Write(playerEntity.PlayerId);
            // Only the action byte is passed on, not anything after it in the message.
            om.Write(weaponAction);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// A player's death, sent to every joined player.
        /// </summary>
        public void SendRemotePlayerDeath(PlayerEntity playerEntity)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_DEATH);
            om.Write(playerEntity.PlayerId);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A respawn with its position, sent to every joined player.
        /// </summary>
        public void SendRemotePlayerRespawn(PlayerEntity playerEntity, Vector2 position)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_RESPAWN);
            om.Write(playerEntity.PlayerId);
            om.Write(position.X);
            om.Write(position.Y);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Switches a joined player's grab laser on or off. Nothing is passed on.
        /// </summary>
        private void ReceivedPlayerSuckItems(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            // The connection alone names the player here, since the packet carries no player id.
            PlayerEntity playerEntity = GetPlayer(sender);
            bool suckingUpItems = inmsg.ReadBoolean();
            if (playerEntity != null && sender != _ownConnection)
            {
                playerEntity.SuckingUpItems = suckingUpItems;
            }
        }

        /// <summary>
        /// A client sends the items that its grab laser pulls without its player's id; the others
        /// get them with it.
        /// </summary>
        private void ReceivedPlayerSuckItemsUpdate(NetIncomingMessage inmsg)
        {
            // The host's own grab laser reaches the others through
            // SendRemotePlayerSuckItemsUpdate.
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender);
            if (playerEntity == null || sender == _ownConnection)
            {
                return;
            }
            // Takes the rest of the message unchanged. In a 40-byte message with the type byte
            // already read, that is 39 bytes.
            byte[] compressedByteArray = inmsg.ReadBytes(inmsg.LengthBytes - inmsg.PositionInBytes);
            // Reliable but sequenced on its own channel: an update that arrives after a newer one
            // is dropped.
            SendToRemotes(CreatePlayerSuckItemsUpdateMessage(playerEntity, compressedByteArray), sender, NetDeliveryMethod.ReliableSequenced, (int)SequenceChannels.SEQUENCE_CHANNEL_SUCK_ITEMS);
        }

        /// <summary>
        /// The host's own grab laser, with its player id.
        /// </summary>
        public void SendRemotePlayerSuckItemsUpdate(PlayerEntity playerEntity, byte[] compressedByteArray)
        {
            if (!_serverRunning)
            {
                return;
            }
            SendToRemotes(CreatePlayerSuckItemsUpdateMessage(playerEntity, compressedByteArray), null, NetDeliveryMethod.ReliableSequenced, (int)SequenceChannels.SEQUENCE_CHANNEL_SUCK_ITEMS);
        }

        /// <summary>
        /// The host's own updates and relayed ones use the same layout.
        /// </summary>
        private NetOutgoingMessage CreatePlayerSuckItemsUpdateMessage(PlayerEntity playerEntity, byte[] compressedByteArray)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_SUCK_ITEMS_UPDATE);
            om.Write(playerEntity.PlayerId);
            // The bytes are written with no length before them, so they have to stay last in the
            // message.
            om.Write(compressedByteArray);
            return om;
        }

        #endregion

        #region Items

        /// <summary>
        /// An item that the host's world makes: it gets its id and its chunk, and the others get it.
        /// </summary>
        public void SendNewInventoryItem(InventoryItem inventoryItem)
        {
            // An item the host's world makes has no server id yet.
            if (!_serverRunning)
            {
                return;
            }
            Map map = SpaceGame._map;
            // The id comes first, so the dictionary key and the message both carry it.
            NewSaveHandler.ApplyItemIDRecursively(map, inventoryItem);
            // The caller must set the item's chunk before calling.
            inventoryItem.CurChunk.AddItem(inventoryItem);
            AddInventoryItemToDictionaryRecursively(inventoryItem);
            SendToRemotes(CreateNewItemMessage(inventoryItem), null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The item, then its velocity, then its id, in the order the receivers read them.
        /// </summary>
        private NetOutgoingMessage CreateNewItemMessage(InventoryItem inventoryItem)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.CREATE_ITEM);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, inventoryItem);
            om.Write(inventoryItem.VelX);
            om.Write(inventoryItem.VelY);
            om.Write(inventoryItem.ItemID);
            return om;
        }

        /// <summary>
        /// An item that a player threw or shot exists only on its side, under a local id, until
        /// the server gives it its id. The host's client puts its own item into the shared map
        /// when the id comes; a joined player's item is put there by the server.
        /// </summary>
        private void ReceivedLocalItem(NetIncomingMessage inmsg)
        {
            // Handles CREATE_ITEM and CREATE_ITEM_LOCAL the same way.
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender);
            // The item is rebuilt before the checks. Null means it could not be read, and the
            // message is dropped.
            InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
            if (playerEntity == null || item == null)
            {
                return;
            }
            Map map = SpaceGame._map;
            item.VelX = inmsg.ReadFloat();
            item.VelY = inmsg.ReadFloat();
            item.Owner = playerEntity;
            // The sender's local id is kept to tell it which server id replaced it.
            int localId = item.ItemID;
            // The rebuilt item now carries the server id.
            NewSaveHandler.ApplyItemIDRecursively(map, item);

            if (sender == _ownConnection)
            {
                // The host's client keeps its own instance under the local id. That instance is
                // the one on the shared map, so it, not the rebuilt copy, is stored under the
                // server id.
                if (InventoryItem._localInventoryItemByIdDictionary.ContainsKey(localId))
                {
                    // This overload stores an instance under a key that can differ from its
                    // current id.
                    AddInventoryItemToDictionary(item.ItemID, InventoryItem._localInventoryItemByIdDictionary[localId]);
                }
            }
            else
            {
                // A joined player's item goes into the host's world, in the chunk at its position.
                map.GetChunkAtPoint(item.Pos).AddItem(item);
                AddInventoryItemToDictionaryRecursively(item);
            }

            // The correction goes to the sender alone, as (local id, server id). Local 7 becoming
            // 153 sends 7 then 153.
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.ITEM_ID_CORRECTION);
            om.Write(localId);
            om.Write(item.ItemID);
            _netServer.SendMessage(om, sender, NetDeliveryMethod.ReliableOrdered);

            // The others get the item as a new one with its server id.
            SendToRemotes(CreateNewItemMessage(item), sender, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A dropped item leaves the player's hands on its side and lands in the host's world with
        /// an id of its own there; every joined player, the one who dropped it too, sees it land.
        /// </summary>
        private void ReceivedPlayerDropItem(NetIncomingMessage inmsg)
        {
            // There is no check for the host's own connection, so a drop from the host's client
            // also puts the rebuilt copy on the shared map.
            PlayerEntity playerEntity = GetPlayer(inmsg.SenderConnection);
            InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
            if (playerEntity == null || item == null)
            {
                return;
            }
            // Gets a server id before it is placed and stored.
            NewSaveHandler.ApplyItemIDRecursively(SpaceGame._map, item);
            SpaceGame._map.GetChunkAtPoint(item.Pos).AddItem(item);
            AddInventoryItemToDictionaryRecursively(item);

            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_DROP_ITEM);
            om.Write(playerEntity.PlayerId);
            // The slot is always sent as 0.
            om.Write(0); // INVENTORY SLOT
            om.Write(item.X);
            om.Write(item.Y);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, item);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A player picked up an item from the world, named by its server id.
        /// </summary>
        private void ReceivedPlayerPickedUpItem(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender);
            int itemId = inmsg.ReadInt32();
            if (playerEntity == null)
            {
                return;
            }
            // The host's own pickups already happened on the shared map. An unknown id removes
            // nothing but is still announced.
            if (sender != _ownConnection && _inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                SpaceGame._map.RemoveItemFromWorld(_inventoryItemByIdDictionary[itemId]);
            }
            // The announcement goes to every joined player, the picker included.
            SendPlayerPickUpItemRemote(playerEntity, itemId);
        }

        /// <summary>
        /// Public, so the host's own pickups use it too.
        /// </summary>
        public void SendPlayerPickUpItemRemote(PlayerEntity playerEntity, int itemId)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_PICK_UP_ITEM);
            om.Write(playerEntity.PlayerId);
            om.Write(itemId);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// The container is named by its item's id, which is the same on every side. A joined
        /// player's item gets an id of its own in the host's world and goes back to every player,
        /// that one included; the host's own has one already.
        /// </summary>
        private void ReceivedPlayerDropItemInContainer(NetIncomingMessage inmsg)
        {
            // The container and the item are both taken from the message.
            NetConnection sender = inmsg.SenderConnection;
            inmsg.ReadInt32(); // CONTAINER ID, ONLY KNOWN ON THE SENDER'S SIDE
            int containerItemId = inmsg.ReadInt32();
            int localX = inmsg.ReadInt32();
            int localY = inmsg.ReadInt32();
            InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
            // A missing player, an unreadable item, or a container id that is unknown or not a
            // container ends it.
            if (GetPlayer(sender) == null || item == null || !(GetInventoryItem(containerItemId) is ContainerItem containerItem))
            {
                return;
            }
            if (sender != _ownConnection)
            {
                NewSaveHandler.ApplyItemIDRecursively(SpaceGame._map, item);
                // AddItemRandom places the item, and the lines below then put it at the sender's
                // coordinates.
                containerItem.GetContainerUI().AddItemRandom(item);
                item.LocalX = localX;
                item.LocalY = localY;
                AddInventoryItemToDictionaryRecursively(item);
            }
            // For the host's own client the item goes out with the id it already had.
            SendToRemotes(CreateDropItemInContainerMessage(containerItemId, localX, localY, item), null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Also used by ReceivedSplitStack to put out the new stack.
        /// </summary>
        private NetOutgoingMessage CreateDropItemInContainerMessage(int containerItemId, int localX, int localY, InventoryItem item)
        {
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_DROP_ITEM_IN_CONTAINER);
            om.Write(containerItemId);
            om.Write(localX);
            om.Write(localY);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, item);
            return om;
        }

        /// <summary>
        /// The player id, the container id, the item id and the container's item id, in that order.
        /// </summary>
        private void ReceivedPlayerPickedUpItemFromContainer(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender, inmsg.ReadInt32());
            int containerId = inmsg.ReadInt32();
            int itemId = inmsg.ReadInt32();
            int containerItemId = inmsg.ReadInt32();
            // The item is looked up before the checks. An unknown id ends it.
            InventoryItem item = GetInventoryItem(itemId);
            if (playerEntity == null || item == null || !(GetInventoryItem(containerItemId) is ContainerItem containerItem))
            {
                return;
            }
            // The host's own pickups already happened in the shared container.
            if (sender != _ownConnection)
            {
                containerItem.GetContainerUI().RemoveItem(item);
            }
            // The item and anything it contains leave the dictionary whoever sent it.
            RemoveInventoryItemFromDictionaryRecursively(item);

            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_PICK_UP_ITEM_FROM_CONTAINER);
            om.Write(playerEntity.PlayerId);
            om.Write(containerId);
            om.Write(itemId);
            om.Write(containerItemId);
            // The sender is left out because it made the change itself.
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Throws an item in a container away, named by its server id.
        /// </summary>
        private void ReceivedPlayerTrashItemInContainer(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            int itemId = inmsg.ReadInt32();
            int containerId = inmsg.ReadInt32();
            InventoryItem item = GetInventoryItem(itemId);
            if (GetPlayer(sender) == null || item == null)
            {
                return;
            }
            // A joined player's item leaves its container on the host's map. An item with no
            // container is only dropped from the dictionary.
            if (sender != _ownConnection && item.getContainer() != null)
            {
                item.getContainer().RemoveItem(item);
            }
            // The item and its contents can no longer be named by id.
            RemoveInventoryItemFromDictionaryRecursively(item);

            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_TRASH_ITEM_IN_CONTAINER);
            om.Write(itemId);
            om.Write(containerId);
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A stack in a container of the world is split here, as the player's side splits one
        /// in its own inventory: the new stack lies a little right of and below the old one.
        /// </summary>
        private void ReceivedSplitStack(NetIncomingMessage inmsg)
        {
            // The stack's server id and how many to move into the new stack.
            int itemId = inmsg.ReadInt32();
            int splitAmount = inmsg.ReadInt32();
            InventoryItem item = GetInventoryItem(itemId);
            // The split must leave both stacks with at least one. Splitting 3 from 10 gives 7 and
            // 3, while splitting 10 from 10 is refused.
            if (GetPlayer(inmsg.SenderConnection) == null || item == null || item.getContainer() == null || splitAmount <= 0 || item.Amount <= splitAmount)
            {
                return;
            }
            Container container = item.getContainer();
            // The old stack shrinks before the new one is made.
            item.Amount -= splitAmount;
            // A new item of the same type. Block items also copy their tile data.
            InventoryItem newItem = InventoryItemHandler.GetNewItemByItemType(item.NewInventoryItemType);
            newItem.Amount = splitAmount;
            if (newItem is BlockItem newBlockItem && item is BlockItem blockItem)
            {
                newBlockItem.SetTileData(blockItem.TileData);
            }
            // Five units right of and below the old stack, in the container's coordinates.
            newItem.LocalX = item.LocalX + 5;
            newItem.LocalY = item.LocalY + 5;
            NewSaveHandler.ApplyItemIDRecursively(SpaceGame._map, newItem);
            container.AddItem(newItem);
            // The new item is fresh and holds nothing, so a single entry is enough.
            AddInventoryItemToDictionary(newItem.ItemID, newItem);

            NetOutgoingMessage om = _netServer.CreateMessage();
            // Tells every joined player the old stack's remaining amount.
            om.Write((byte)PacketTypes.ADJUST_ITEM_AMOUNT);
            om.Write(itemId);
            om.Write(item.Amount);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
            // Then the new stack, as a drop into the container named by its physical item's id.
            // Both messages go to everyone joined, the splitter included, since the split is made
            // here.
            SendToRemotes(CreateDropItemInContainerMessage(container.GetPhysicalItem().ItemID, newItem.LocalX, newItem.LocalY, newItem), null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Toggles the flip of a block item in the host's world.
        /// </summary>
        private void ReceivedFlipItem(NetIncomingMessage inmsg)
        {
            // The item id is read only when the sender has a player. A non-block item, or one that
            // cannot flip, is ignored.
            if (GetPlayer(inmsg.SenderConnection) == null || !(GetInventoryItem(inmsg.ReadInt32()) is BlockItem blockItem) || !blockItem.CanFlip)
            {
                return;
            }
            // The state is toggled here rather than taken from the client, so two flips bring the
            // item back to where it started.
            blockItem._tileFlipped = !blockItem._tileFlipped;
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_FLIP_ITEM);
            om.Write(blockItem.ItemID);
            om.Write(blockItem._tileFlipped);
            // The result goes to every joined player, the sender included.
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A quarter turn further, from 3 back to 0.
        /// </summary>
        private void ReceivedRotateItem(NetIncomingMessage inmsg)
        {
            // The same checks as flipping, with rotation instead.
            if (GetPlayer(inmsg.SenderConnection) == null || !(GetInventoryItem(inmsg.ReadInt32()) is BlockItem blockItem) || !blockItem.CanRotate)
            {
                return;
            }
            // The rotation goes from 3 back to 0, so four turns bring the item back to where it
            // started.
            byte rotByte = (byte)((blockItem.GetRotByte() + 1) % 4);
            blockItem.SetRotByte(rotByte);
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_ROTATE_ITEM);
            om.Write(blockItem.ItemID);
            om.Write(rotByte);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// An item of the host's world is gone; the others take it away too.
        /// </summary>
        public void ItemDied(InventoryItem item)
        {
            // Returns at once when no server is running, so the dictionary is left as it was.
            if (!_serverRunning)
            {
                return;
            }
            // The item and everything it contains leave the dictionary before REMOVE_ITEM goes
            // out.
            RemoveInventoryItemFromDictionaryRecursively(item);
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.REMOVE_ITEM);
            om.Write(item.ItemID);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Null for an id that is not in the dictionary.
        /// </summary>
        private InventoryItem GetInventoryItem(int itemId)
        {
            InventoryItem item;
            _inventoryItemByIdDictionary.TryGetValue(itemId, out item);
            return item;
        }

        /// <summary>
        /// The key is the item's current ItemID. Nested containers are walked to any depth.
        /// </summary>
        public void RemoveInventoryItemFromDictionaryRecursively(InventoryItem item)
        {
            if (_inventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                _inventoryItemByIdDictionary.Remove(item.ItemID);
            }
            if (item is ContainerItem containerItem)
            {
                foreach (InventoryItem invItem in containerItem.GetContainerUI().Contents)
                {
                    RemoveInventoryItemFromDictionaryRecursively(invItem);
                }
            }
        }

        /// <summary>
        /// The only way the item dictionary is emptied whole.
        /// </summary>
        public void ClearInventoryItemDictionary()
        {
            _inventoryItemByIdDictionary.Clear();
        }

        /// <summary>
        /// Stored under the item's own id.
        /// </summary>
        public void AddInventoryItemToDictionary(InventoryItem item)
        {
            AddInventoryItemToDictionary(item.ItemID, item);
        }

        private void AddInventoryItemToDictionary(int itemId, InventoryItem item)
        {
            // The indexer overwrites, so storing a second instance under the same id replaces the
            // first.
            _inventoryItemByIdDictionary[itemId] = item;
        }

        /// <summary>
        /// Stores the item and, for a container, everything in it, nested containers included.
        /// </summary>
        public void AddInventoryItemToDictionaryRecursively(InventoryItem item)
        {
            AddInventoryItemToDictionary(item.ItemID, item);
            if (item is ContainerItem containerItem)
            {
                foreach (InventoryItem invItem in containerItem.GetContainerUI().Contents)
                {
                    AddInventoryItemToDictionaryRecursively(invItem);
                }
            }
        }

        #endregion

        #region Static prefabs

        /// <summary>
        /// A static prefab's new state, named by its id.
        /// </summary>
        private void ReceivedStaticPrefabStateChange(NetIncomingMessage inmsg)
        {
            NetConnection sender = inmsg.SenderConnection;
            int id = inmsg.ReadInt32();
            string state = inmsg.ReadString();
            // An unknown prefab id or a sender without a player ends it.
            if (GetPlayer(sender) == null || !StaticPrefab._staticPrefabByIDDict.ContainsKey(id))
            {
                return;
            }
            // The host's own prefab changes are already on the shared map.
            if (sender != _ownConnection)
            {
                StaticPrefab._staticPrefabByIDDict[id].SetState(state, false);
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.STATIC_PREFAB_STATE_CHANGE);
            om.Write(id);
            om.Write(state);
            // Its own sequence channel keeps state changes in order apart from other traffic.
            SendToRemotes(om, sender, NetDeliveryMethod.ReliableOrdered, (int)SequenceChannels.SEQUENCE_CHANNEL_STATE_CHANGE);
        }

        #endregion

        #region Living entities

        /// <summary>
        /// Any registered connection may ask. The reply reuses the request's type and goes to the
        /// asker alone.
        /// </summary>
        private void ReceivedLivingEntityRequest(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();
            // An unknown id or a missing map gets no answer.
            if (map != null && map._livingEntityDictionary.ContainsKey(id))
            {
                NetOutgoingMessage om = _netServer.CreateMessage();
                om.Write((byte)PacketTypes.REQUEST_LIVING_ENTITY);
                map._livingEntityDictionary[id].NetworkSerialize(om);
                _netServer.SendMessage(om, inmsg.SenderConnection, NetDeliveryMethod.ReliableOrdered);
            }
        }

        /// <summary>
        /// A melee hit by a joined player carries its damage; the host's own hits have already
        /// been dealt here.
        /// </summary>
        private void ReceivedLivingEntityDamage(NetIncomingMessage inmsg)
        {
            // The packet starts with the player id, then the creature's id and the damage.
            NetConnection sender = inmsg.SenderConnection;
            PlayerEntity playerEntity = GetPlayer(sender);
            inmsg.ReadInt32(); // THE DAMAGER IS THE SENDER'S PLAYER
            int livingEntityId = inmsg.ReadInt32();
            Map map = SpaceGame._map;
            // Exactly four bytes, one int of damage, must remain. A 13-byte message has 4 left
            // after the 9 bytes read so far.
            if (playerEntity == null || sender == _ownConnection || inmsg.LengthBytes - inmsg.PositionInBytes != 4 || !map._livingEntityDictionary.ContainsKey(livingEntityId))
            {
                return;
            }
            // The damage is dealt on the host's map, with the sender's player as its source.
            map._livingEntityDictionary[livingEntityId].DealDamage(inmsg.ReadInt32(), playerEntity);
        }

        /// <summary>
        /// Sends a creature's current action together with its position, to every joined player.
        /// </summary>
        public void NEWSendLivingEntityAction(LivingEntity livingEntity)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.new_LIVING_ENTITY_ACTION);
            om.Write(livingEntity.LivingEntityID);
            // The action comes before the position, in the order the receivers read them.
            livingEntity.NetworkSerializeCurrentAction(om);
            livingEntity.NetworkSerializeSpatialState(om);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Sends the action alone, as one byte, under a separate packet type.
        /// </summary>
        public void SendLivingEntityAction(LivingEntity livingEntity, LivingEntityAction action)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.LIVING_ENTITY_ACTION);
            om.Write(livingEntity.LivingEntityID);
            om.Write((byte)action);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// A creature's death, sent to every joined player.
        /// </summary>
        public void SendRemoteLivingEntityDeath(LivingEntity livingEntity)
        {
            if (!_serverRunning)
            {
                return;
            }
            NetOutgoingMessage om = _netServer.CreateMessage();
            om.Write((byte)PacketTypes.LIVING_ENTITY_DEATH);
            om.Write(livingEntity.LivingEntityID);
            SendToRemotes(om, null, NetDeliveryMethod.ReliableOrdered);
        }

        #endregion

        /// <summary>
        /// To every player who joined, but for one (or none). The host's own client shares the
        /// host's map, so it never needs what happens on it.
        /// </summary>
        private void SendToRemotes(NetOutgoingMessage om, NetConnection except, NetDeliveryMethod method, int sequenceChannel = 0)
        {
            // A null exception leaves every joined player in the list.
            List<NetConnection> recipients = new List<NetConnection>();
            foreach (NetConnection connection in _remotePlayers.Keys)
            {
                if (connection != except)
                {
                    recipients.Add(connection);
                }
            }
            // When nobody is to receive the message, for example before anyone has joined, the
            // send is skipped.
            if (recipients.Count > 0)
            {
                _netServer.SendMessage(om, recipients, method, sequenceChannel);
            }
        }
    }
}
