/*
 * Runs the client side of a Lidgren connection. Every outgoing packet starts with a PacketTypes
 * byte, and each frame Update drains the incoming queue and routes messages by that byte to
 * handlers that change the shared SpaceGame state: map, HUD and players. Joining runs through a
 * chain of handlers: a Connected status sends RequestInitialInfo, ReceivedInitialInfo builds a new
 * paused map, InitializePlayer registers the local player and asks for equipment sync and nearby
 * chunks, and INITIALINFOCOMPLETE unpauses. Unknown player or living-entity ids lead to a request
 * to the server rather than an error. Item handlers find their targets through a static id
 * dictionary that pickups, drops and containers keep current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Utils;
using SpaceGame.Background;
using SpaceGame.Effects;
using SpaceGame.Items;
using SpaceGame.Prefabs;

namespace SpaceGame.Network
{
    /// <summary>
    /// Every Send method builds a fresh message and hands it to Lidgren with a delivery method
    /// chosen per packet type; none waits for a reply, and replies come back later through Update's
    /// dispatch.
    /// </summary>
    class Client
    {
        /// <summary>
        /// Both fields are static, so constructing another Client replaces the connection and
        /// configuration used by every instance.
        /// </summary>
        static NetClient _netClient;
        static NetPeerConfiguration _config;

        /// <summary>
        /// The connection target saved by ConnectDelayed is held here until Update passes it to
        /// ConnectAfterDelay.
        /// </summary>
        int _delayedPort;
        string _delayedPath;

        /// <summary>
        /// Milliseconds between a server-switch shutdown and the reconnect; with 1000, a delay
        /// begun at 12.0 s connects on the first Update at or after 13.0 s.
        /// </summary>
        private int _delayTime = 1000;
        DateTime _delayStartTime;
        /// <summary>
        /// While true, Update only waits: no messages are read and the local player's HandleNetwork
        /// is not called.
        /// </summary>
        bool _isConnectDelay;
        /// <summary>
        /// Captured once at construction and written into every connection hail.
        /// </summary>
        string _machineName;

        protected long _timeBetweenPlayerEntityUpdates = 200;
        protected long _curTimeBetweenPlayerEntityUpdates;

        public Client()
        {
            _machineName = Environment.MachineName;
            // The application identifier must equal the server's, because Lidgren refuses peers
            // whose identifiers differ.
            _config = new NetPeerConfiguration("game");
            // The client is created here but not started; Start, or ConnectAfterDelay, must run
            // before it can connect.
            _netClient = new NetClient(_config);
        }
        /// <summary>
        /// Called once per frame. It either waits out a pending reconnect or empties the incoming
        /// queue, and then lets the local player send its own periodic updates.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_isConnectDelay)
            {
                // The delay is measured with wall-clock time, independent of the gameTime passed
                // in.
                TimeSpan dif = DateTime.Now - _delayStartTime;
                if (dif.TotalMilliseconds >= _delayTime)
                {
                    // The flag is cleared before connecting, so the next Update reads messages
                    // from the new connection instead of re-entering this branch.
                    _isConnectDelay = false;
                    ConnectAfterDelay(_delayedPath, _delayedPort);
                }
                // Returning here also skips HandleNetwork for the whole waiting period.
                return;
            }

            NetIncomingMessage inmsg;
            // The loop reads until Lidgren's queue is empty, so a burst of packets is fully
            // applied before the player update below.
            while ((inmsg = _netClient.ReadMessage()) != null)
            {

                switch (inmsg.MessageType)
                {
                    case NetIncomingMessageType.StatusChanged:
                        // Only the Connected status is acted on; disconnects and other status
                        // changes pass through with no effect.
                        NetConnectionStatus status = inmsg.SenderConnection.Status;
                        if (status == NetConnectionStatus.Connected)
                        {
                            SpaceGame._hud.ChatLog += "\nConnected To Server.";
                            // The map-data request is made only when the local server is not
                            // running; its reply arrives as an INITIALINFO packet handled by
                            // ReceivedInitialInfo.
                            if (!SpaceGame._server._serverRunning)
                            {
                                SpaceGame._hud.ChatLog += "\nRequesting Map Data...";
                                SpaceGame._client.RequestInitialInfo();
                            }
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        {
                            // The first byte of every data message is its PacketTypes value. Each
                            // handler then reads the rest in exactly the order the sender wrote
                            // it, because Lidgren messages carry no field names or lengths.
                            PacketTypes packetType = (PacketTypes)inmsg.ReadByte();
                            switch (packetType)
                            {
                                case PacketTypes.new_PLAYER_SPATIAL_STATE_AND_INPUT_STATE:
                                    NEWReceivedPlayerSpatialStateAndInputState(inmsg);
                                    break;
                                case PacketTypes.new_PLAYER_MOUSE_TILE:
                                    NEWReceivedPlayerMouseTile(inmsg);
                                    break;
                                case PacketTypes.PLAYER_HELD_ITEM:
                                    ReceivedPlayerHeldItem(inmsg);
                                    break;
                                case PacketTypes.PLAYER_GUN_FIRE:
                                    ReceivedPlayerGunFire(inmsg);
                                    break;
                                case PacketTypes.LIVING_ENTITY_UPDATE:
                                    ReceivedLivingEntityUpdate(inmsg);
                                    break;
                                case PacketTypes.LIVING_ENTITY_ACTION:
                                    ReceivedLivingEntityAction(inmsg);
                                    break;
                                case PacketTypes.CHAT:
                                    {
                                        string message = inmsg.ReadString();
                                        ReceivedChat(message);
                                    }
                                    break;
                                case PacketTypes.CHUNK:
                                    ReceivedChunk(inmsg);
                                    break;
                                case PacketTypes.INITIALINFO:
                                    ReceivedInitialInfo(inmsg);
                                    break;
                                case PacketTypes.INITIALINFOCOMPLETE:
                                    SpaceGame._hud.ChatLog += "\nMap Data Received.";
                                    // The player's surrounding chunks have come: it can no longer fall through.
                                    SpaceGame._paused = false;
                                    break;
                                case PacketTypes.INITIALIZE_PLAYER:
                                    InitializePlayer(inmsg);
                                    break;
                                case PacketTypes.BLOCKCHANGE:
                                    ReceivedBlockChange(inmsg);
                                    break;
                                case PacketTypes.BACKGROUND_BLOCKCHANGE:
                                    ReceivedBackgroundBlockChange(inmsg);
                                    break;
                                case PacketTypes.GROWINGPLANT:
                                    ReceivedGrowingPlant(inmsg);
                                    break;
                                case PacketTypes.BACKGROUNDOBJECT:
                                    ReceivedBackgroundObject(inmsg);
                                    break;
                                case PacketTypes.EQUIPMENT:
                                    UpdatePlayerEquipment(inmsg);
                                    break;
                                case PacketTypes.REQUEST_LIVING_ENTITY:
                                    AddLivingEntity(inmsg);
                                    break;
                                case PacketTypes.CREATE_ITEM:
                                    CreateNewItem(inmsg);
                                    break;
                                case PacketTypes.ITEM_ID_CORRECTION:
                                    ReceivedItemIdCorrection(inmsg);
                                    break;
                                case PacketTypes.WEAPON_ANIMATION_TRANSITION:
                                    ReceivedPlayerWeaponTransitionAnimation(inmsg);
                                    break;
                                case PacketTypes.WEAPON_ANIMATION:
                                    ReceivedPlayerWeaponAnimation(inmsg);
                                    break;

                                case PacketTypes.WEAPON_ACTION:
                                    ReceivedWeaponAction(inmsg);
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
                                case PacketTypes.TREE_SEGMENT_HEALTH:
                                    ReceivedTreeSegmentHealth(inmsg);
                                    break;
                                case PacketTypes.PLAYER_INFO_REQUEST:
                                    ReceivedPlayerInfoReponse(inmsg);
                                    break;
                                case PacketTypes.LIVING_ENTITY_STATE:
                                    ReceivedLivingEntityState(inmsg);
                                    break;
                                case PacketTypes.LIVING_ENTITY_DAMAGE:
                                    ReceivedLivingEntityDamage(inmsg);
                                    break;
                                case PacketTypes.LIVING_ENTITY_DEATH:
                                    ReceivedLivingEntityDeath(inmsg);
                                    break;
                                case PacketTypes.new_LIVING_ENTITY_ACTION:
                                    NEWReceivedLivingEntityAction(inmsg);
                                    break;
                                case PacketTypes.new_LIVING_ENTITY_SPATIAL_STATE:
                                    NEWReceivedLivingEntitySpatialState(inmsg);
                                    break;
                                case PacketTypes.STATIC_PREFAB:
                                    ReceivedStaticPrefab(inmsg);
                                    break;
                                case PacketTypes.STATIC_PREFAB_STATE_CHANGE:
                                    ReceivedStaticPrefabStateChange(inmsg);
                                    break;
                                case PacketTypes.PLAYER_DEATH:
                                    ReceivedPlayerDeath(inmsg);
                                    break;
                                case PacketTypes.PLAYER_RESPAWN:
                                    ReceivedPlayerRespawn(inmsg);
                                    break;
                                case PacketTypes.PLACE_DYNAMIC_ENTITY:
                                    ReceivedPlaceDynamicEntity(inmsg);
                                    break;
                                case PacketTypes.CREATE_EFFECT:
                                    ReceivedCreateEffect(inmsg);
                                    break;
                                case PacketTypes.ADJUST_ITEM_AMOUNT:
                                    ReceivedAdjustItemAmount(inmsg);
                                    break;
                                case PacketTypes.PLAYER_TRASH_ITEM_IN_CONTAINER:
                                    ReceivedPlayerTrashItemInContainer(inmsg);
                                    break;
                                case PacketTypes.PLAYER_FLIP_ITEM:
                                    ReceivedPlayerFlipItem(inmsg);
                                    break;
                                case PacketTypes.PLAYER_ROTATE_ITEM:
                                    ReceivedPlayerRotateItem(inmsg);
                                    break;
                                case PacketTypes.PLAYER_SUCK_ITEMS_UPDATE:
                                    ReceivedPlayerSuckItemsUpdate(inmsg);
                                    break;
                                case PacketTypes.REMOVE_ITEM:
                                    RemoveItem(inmsg);
                                    break;
                                // Unrecognised packet types are skipped without reading any
                                // further bytes.
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // This runs after the queue is drained, so anything the player sends this frame
            // already reflects every update just applied.
            SpaceGame._playerEntity.HandleNetwork(gameTime);
        }
        /// <summary>
        /// Layout: type byte, player id, then the spatial state followed by the input state.
        /// NEWReceivedPlayerSpatialStateAndInputState reads them back in the same order.
        /// </summary>
        public void NEWSendPlayerSpatialStateAndInputState(PlayerEntity playerEntity)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.new_PLAYER_SPATIAL_STATE_AND_INPUT_STATE);
            om.Write(playerEntity.PlayerId);
            playerEntity.NetworkSerializeSpatialState(om);
            playerEntity.NetworkSerializeInputState(om);
            // UnreliableSequenced lets Lidgren drop lost packets and any packet that arrives older
            // than one already delivered, which is acceptable for state the next packet replaces.
            _netClient.SendMessage(om, NetDeliveryMethod.UnreliableSequenced);
        }

        /// <summary>
        /// An update for an unknown player id is not applied. It sends a PLAYER_INFO_REQUEST
        /// instead, and ReceivedPlayerInfoReponse adds the player from the reply. Every update that
        /// arrives before that reply sends another request.
        /// </summary>
        public void NEWReceivedPlayerSpatialStateAndInputState(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();
            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                playerEntity.NetworkDeserializeSpatialState(inmsg);
                playerEntity.NetworkDeserializeInputState(inmsg);
            }
            else
            {
                SendPlayerInfoRequest(id);
            }
        }
        /// <summary>
        /// After the type byte and id come mouse X and Y, hold rotation, head rotation and the
        /// facing flag, which NEWReceivedPlayerMouseTile reads field for field.
        /// </summary>
        public void NEWSendPlayerMousePosition(PlayerEntity playerEntity)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.new_PLAYER_MOUSE_TILE);
            om.Write(playerEntity.PlayerId);
            om.Write(playerEntity.GlobalMouseX);
            om.Write(playerEntity.GlobalMouseY);
            om.Write(playerEntity.HoldRotation);
            om.Write(playerEntity.HeadRotation);
            om.Write(playerEntity.FacingLeft);
            _netClient.SendMessage(om, NetDeliveryMethod.UnreliableSequenced);
        }
        /// <summary>
        /// Unlike the spatial-state handler, an unknown id here is ignored without asking the
        /// server about the player.
        /// </summary>
        public void NEWReceivedPlayerMouseTile(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();
            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                playerEntity.GlobalMouseX = inmsg.ReadInt32();
                playerEntity.GlobalMouseY = inmsg.ReadInt32();
                // The rotations the sender took from its current HoldRotation and HeadRotation are
                // stored here as the Dest targets, not as current values.
                playerEntity.DestHoldRotation = inmsg.ReadFloat();
                playerEntity.DestHeadRotation = inmsg.ReadFloat();
                playerEntity.FacingLeft = inmsg.ReadBoolean();
            }
        }
        /// <summary>
        /// Only entities with PooBrain set accept a remote action; for any other entity the method
        /// returns before reading the payload. The action is decoded before the spatial state
        /// because that is their order in the message.
        /// </summary>
        public void NEWReceivedLivingEntityAction(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int lEId = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(lEId))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[lEId];
                if (!livingEntity.PooBrain)
                {
                    return;
                }
                livingEntity.NetworkDeserializeCurrentAction(inmsg);
                livingEntity.NetworkDeserializeSpatialState(inmsg);
            }
            else
            {
                // An unknown id is logged and requested. The reply arrives as
                // REQUEST_LIVING_ENTITY, which AddLivingEntity turns into a new mob.
                Console.WriteLine("Couldn't find: " + lEId);
                SendLivingEntityRequest(lEId);
            }
        }
        /// <summary>
        /// This handler carries only spatial state, with the same PooBrain gate and unknown-id
        /// request as NEWReceivedLivingEntityAction.
        /// </summary>
        public void NEWReceivedLivingEntitySpatialState(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int lEId = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(lEId))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[lEId];
                if (!livingEntity.PooBrain)
                {
                    return;
                }
                livingEntity.NetworkDeserializeSpatialState(inmsg);
            }
            else
            {
                SendLivingEntityRequest(lEId);
            }
        }
        public void UpdateComplete()
        {
        }
        /// <summary>
        /// ConnectToOwnServer depends on this having been called, whereas ConnectAfterDelay starts
        /// the client itself.
        /// </summary>
        public void Start()
        {
            _netClient.Start();
        }

        /// <summary>
        /// Sent ReliableOrdered on channel 0, so a player's held-item changes reach others in the
        /// order they happened.
        /// </summary>
        public void SendHeldItem(PlayerEntity playerEntity, HeldItem heldItem)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_HELD_ITEM);
            om.Write(playerEntity.PlayerId);
            if (heldItem == null) // CROSSHAIR OR NULL
            {
                // A null item is encoded as a single Int32 zero where the serialized item would
                // otherwise go.
                om.Write(0);
            }
            else
            {
                InventoryItemHandler.NetworkSerializeInventoryItem(om, heldItem);
            }
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Deaths for unknown player ids are dropped, and no info request is sent.
        /// </summary>
        public void ReceivedPlayerDeath(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                playerEntity.Die();
            }
        }
        /// <summary>
        /// The coordinates are read only once the id is known. Respawned runs first, then Teleport
        /// moves the player to the sent position.
        /// </summary>
        public void ReceivedPlayerRespawn(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];

                float x = inmsg.ReadFloat();
                float y = inmsg.ReadFloat();

                playerEntity.Respawned();
                map.Teleport(playerEntity, new Vector2(x, y));
            }
        }
        /// <summary>
        /// The echo of the local player's own change is ignored, and the item bytes are left
        /// unread.
        /// </summary>
        public void ReceivedPlayerHeldItem(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                if (playerEntity == SpaceGame._playerEntity)
                {
                    return;
                }
                InventoryItem inventoryItem = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);

                if (inventoryItem is HeldItem heldItem)
                {
                    // The previous item is disposed before the new one is equipped. If the decoded
                    // item is not a HeldItem, including a null result, the old item stays equipped
                    // and is not disposed.
                    HeldItem curHeldItem = playerEntity.HeldItem;
                    if (curHeldItem != null)
                    {
                        curHeldItem.Dispose();
                    }
                    playerEntity.EquipHeldItem(heldItem, false);
                }
            }
        }
        /// <summary>
        /// ReliableUnordered: every shot arrives, but shots may be applied in a different order
        /// from the one they were fired in.
        /// </summary>
        public void SendPlayerGunFire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnPosition, float holdRotation)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_GUN_FIRE);
            om.Write(playerEntity.PlayerId);
            om.Write(bulletSpawnPosition.X);
            om.Write(bulletSpawnPosition.Y);
            om.Write(holdRotation);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        public void ReceivedPlayerGunFire(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                if (playerEntity == SpaceGame._playerEntity)
                {
                    return;
                }
                float positionX = inmsg.ReadFloat();
                float positionY = inmsg.ReadFloat();
                float holdRotation = inmsg.ReadFloat();
                HeldItem heldItem = playerEntity.HeldItem;
                // Remote shots replay the animation and fire from the sender's spawn point and
                // rotation instead of recomputing them from this client's view of the player. If
                // that player does not hold a Gun here, the shot is dropped.
                if (heldItem is Gun gun)
                {
                    gun.PlayFireAnimation(playerEntity);
                    gun.Fire(playerEntity, map, new Vector2(positionX, positionY), holdRotation);
                }
            }
        }
        /// <summary>
        /// Arrows travel as a CREATE_ITEM packet: the serialized arrow followed by its VelX and
        /// VelY, the order CreateNewItem reads. The arrow's velocity therefore has to be set on
        /// localArrow before this call.
        /// </summary>
        public void SendPlayerBowFire(PlayerEntity playerEntity, Map map, Vector2 bulletSpawnPosition, float bulletSpeed, float holdRotation, InventoryItem localArrow)
        {
            localArrow.Owner = playerEntity; // ARROW BELONGS TO THE PLAYER THAT FIRED IT.
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.CREATE_ITEM);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, localArrow);
            om.Write(localArrow.VelX);
            om.Write(localArrow.VelY);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Same layout as the arrow packet but typed CREATE_ITEM_LOCAL. The item keeps its
        /// client-side id until ReceivedItemIdCorrection renumbers it.
        /// </summary>
        public void SendLocalItem(InventoryItem localItem)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.CREATE_ITEM_LOCAL);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, localItem);
            om.Write(localItem.VelX);
            om.Write(localItem.VelY);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// The entity decodes the whole state itself. An unknown id sends a request and leaves the
        /// state bytes unread.
        /// </summary>
        public void ReceivedLivingEntityState(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int LEId = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(LEId))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[LEId];
                livingEntity.NetworkDeserializeState(inmsg);
            }
            else
            {
                SendLivingEntityRequest(LEId);
            }
        }
        public void ReceivedLivingEntityDamage(NetIncomingMessage inmsg)
        {
        }
        /// <summary>
        /// Unknown ids are ignored here, with no request for the entity.
        /// </summary>
        public void ReceivedLivingEntityDeath(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int LEId = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(LEId))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[LEId];
                livingEntity.Die();
            }
        }
        /// <summary>
        /// Both damage packets share LIVING_ENTITY_DAMAGE and start with the attacker's id, then
        /// the victim's. The melee form appends the weapon's MinDamage, while the projectile form
        /// appends a one-byte projectile type.
        /// </summary>
        public void SendDamagedLivingEntityByMelee(LivingEntity entityDamager, LivingEntity livingEntity, MeleeWeapon meleeWeapon)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.LIVING_ENTITY_DAMAGE);
            om.Write(entityDamager.LivingEntityID);
            om.Write(livingEntity.LivingEntityID);
            om.Write(meleeWeapon.MinDamage);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        public void SendDamagedLivingEntityByProjectile(LivingEntity entityDamager, LivingEntity livingEntity, Projectile projectile)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.LIVING_ENTITY_DAMAGE);
            om.Write(entityDamager.LivingEntityID);
            om.Write(livingEntity.LivingEntityID);
            om.Write((byte)projectile.ProjectileType);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Unlike NEWReceivedLivingEntityAction, unknown ids are ignored rather than requested.
        /// NetworkReceiveAction reads whatever remains of the payload.
        /// </summary>
        public void ReceivedLivingEntityAction(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int LEId = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(LEId))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[LEId];
                if (livingEntity.PooBrain)
                {
                    livingEntity.NetworkReceiveAction(inmsg);
                }
            }
        }
        /// <summary>
        /// The player is found by scanning Players rather than the id dictionary. With no match the
        /// equipment bytes are left unread.
        /// </summary>
        public void UpdatePlayerEquipment(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            foreach (PlayerEntity playerEntity in SpaceGame._map.Players)
            {
                if (playerEntity.PlayerId == id)
                {
                    playerEntity.NetworkDeserializeEquipment(inmsg);
                    break;
                }
            }
        }


        /// <summary>
        /// Completes the local player's join using the server-assigned id and spawn point. The id
        /// must be set before the dictionary entry, SendEquipment and RequestSurroundingChunks,
        /// because each of them uses PlayerId.
        /// </summary>
        public void InitializePlayer(NetIncomingMessage inmsg)
        {
            PlayerEntity localPlayerEntity = SpaceGame._playerEntity;
            Map map = SpaceGame._map;

            int playerId = inmsg.ReadInt32();
            float spawnX = inmsg.ReadFloat();
            float spawnY = inmsg.ReadFloat();

            localPlayerEntity.PlayerId = playerId;
            localPlayerEntity.X = spawnX;
            localPlayerEntity.Y = spawnY;

            // Dictionary.Add throws if the id is already present, so a second INITIALIZE_PLAYER
            // with the same id throws here.
            map._playerEntityDictionary.Add(localPlayerEntity.PlayerId, localPlayerEntity);

            SendEquipment();
            RequestSurroundingChunks(localPlayerEntity.PlayerId);
            // map was read from SpaceGame._map on entry, so this is whichever map
            // ReceivedInitialInfo installed most recently.
            map.AddPlayer(localPlayerEntity);
        }
        public void SendPlayerInfoRequest(int iD)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_INFO_REQUEST);
            om.Write(iD);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// The response carries a full player description, which is added to the map without
        /// checking whether that id already exists.
        /// </summary>
        public void ReceivedPlayerInfoReponse(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            PlayerEntity playerEntity = PlayerEntity.NetworkDeserializePlayer(inmsg);
            map.AddPlayer(playerEntity);
        }
        /// <summary>
        /// The server's reply to SendLivingEntityRequest; the decoded mob is added with
        /// AddMobToWorld, passing false.
        /// </summary>
        public void AddLivingEntity(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            LivingEntity livingEntity = LivingEntity.NetworkDeserialize(inmsg);
            map.AddMobToWorld(livingEntity, false);
        }
        public void ReceivedLivingEntityUpdate(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();
            if (map._livingEntityDictionary.ContainsKey(id))
            {
                LivingEntity livingEntity = map._livingEntityDictionary[id];
                float x = inmsg.ReadFloat();
                float y = inmsg.ReadFloat();
                float dist = GeomUtils.distance(livingEntity.X, livingEntity.Y, x, y);
                // The position is corrected only when the difference is over 128 units. An entity
                // at (0, 0) ignores an update to (100, 0), a distance of 100, but snaps to (200,
                // 0), a distance of 200. Smaller differences leave the position unchanged.
                if (dist > 128f) // prevent rubber banding and make smoother transitions for now
                {
                    livingEntity.X = x;
                    livingEntity.Y = y;
                }
            }
            else
            {
                SendLivingEntityRequest(id);
            }
        }

        /// <summary>
        /// Sent Unreliable, so a lost request is not resent; the next packet for the same unknown
        /// id sends another one.
        /// </summary>
        public void SendLivingEntityRequest(int Id)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.REQUEST_LIVING_ENTITY);
            om.Write(Id);
            _netClient.SendMessage(om, NetDeliveryMethod.Unreliable);
        }
        /// <summary>
        /// Switching servers disconnects and shuts down the client and stops the local server. The
        /// reconnect is deferred through ConnectDelayed, and Update later calls ConnectAfterDelay,
        /// which restarts the shut-down client.
        /// </summary>
        public void ConnectToServer(string path, int port)
        {
            Console.WriteLine("Attempting Connection to " + path + " on PORT: " + port);
            _netClient.Disconnect("SwitchingServers");
            _netClient.Shutdown("Bye");
            SpaceGame._server.Stop();
            ConnectDelayed(path, port);
        }
        /// <summary>
        /// Records only the target and the start time; nothing connects until Update sees the delay
        /// pass. Calling it again first replaces the target and restarts the timer.
        /// </summary>
        public void ConnectDelayed(string path, int port)
        {
            this._delayedPath = path;
            this._delayedPort = port;
            this._delayStartTime = DateTime.Now;
            this._isConnectDelay = true;
        }
        /// <summary>
        /// The hail sent with the connect attempt holds the CONNECTION_REQUEST byte, a false
        /// own-server flag and the machine name.
        /// </summary>
        public void ConnectAfterDelay(string path, int port)
        {
            _netClient.Start();
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.CONNECTION_REQUEST);
            om.Write(false); // DIFFERENT SERVER
            om.Write(_machineName);
            _netClient.Connect(path, port, om);
        }
        /// <summary>
        /// Unlike ConnectToServer, this neither shuts down nor waits. It expects the client to have
        /// been started through Start, and it sends the own-server flag as true.
        /// </summary>
        public void ConnectToOwnServer(string path, int port)
        {
            Console.WriteLine("Attempting Connection to " + path + " on PORT: " + port);
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.CONNECTION_REQUEST);
            om.Write(true); // OWN SERVER
            om.Write(_machineName);
            _netClient.Connect(path, port, om);
        }
        
        /// <summary>
        /// The name sent is the player entity's MachineName, not the _machineName this class
        /// captured.
        /// </summary>
        public void RequestInitialInfo() // REQUEST INFO BEFORE JOINING GAME.
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.INITIALINFO);
            om.Write(SpaceGame._playerEntity.MachineName);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableOrdered, 0);
        }
        /// <summary>
        /// Returns without sending when there is no local player. Otherwise it sends the player's
        /// id and serialized equipment, which UpdatePlayerEquipment reads back on receiving
        /// clients.
        /// </summary>
        public void SendEquipment()
        {
            if (SpaceGame._playerEntity == null)
            {
                return;
            }
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.EQUIPMENT);
            PlayerEntity player = SpaceGame._playerEntity;
            om.Write(player.PlayerId);
            player.NetworkSerializeEquipment(om);

            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered, 0);
        }

        /// <summary>
        /// ReliableUnordered on channel 0: every message arrives, though two sent close together
        /// may be shown in either order.
        /// </summary>
        public void SendChat(string message)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.CHAT);
            om.Write(message);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered, 0);
        }
        /// <summary>
        /// Each received message is appended on a new line of the HUD chat log.
        /// </summary>
        public void ReceivedChat(string message)
        {
            Hud hud = SpaceGame._hud;
            hud.ChatLog += "\n" + message;
        }
        public void RequestChunk(PlayerEntity playerEntity, int chunkX, int chunkY)
        {
            Map map = playerEntity.GetMap();
            int numChunksWidth = map.NumChunksWidth;
            int numChunksHeight = map.NumChunksHeight;
            // Out-of-range coordinates are skipped, not wrapped: with 8 chunks across, chunkX of
            // -1 or 8 sends nothing.
            if (chunkX >= 0 && chunkX < numChunksWidth && chunkY >= 0 && chunkY < numChunksHeight)  // ohterwise, we're out of bounds, so skip it.
            {
                NetOutgoingMessage om = _netClient.CreateMessage();
                om.Write((byte)PacketTypes.CHUNK);
                om.Write(playerEntity.GetMap().MapId);
                om.Write(chunkX);
                om.Write(chunkY);
                _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered, 0);
            }
        }
        /// <summary>
        /// Fills an existing map chunk from the server's data. The map id is read only so the
        /// coordinates that follow line up.
        /// </summary>
        public void ReceivedChunk(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int mapid = inmsg.ReadInt32(); // NOT BEING USED RIGHT NOW
            int chunkX = inmsg.ReadInt32();
            int chunkY = inmsg.ReadInt32();

            int numChunksWidth = map.NumChunksWidth;
            int numChunksHeight = map.NumChunksHeight;

            // The same bounds check as RequestChunk protects GetChunk; an out-of-range payload is
            // left unread.
            if (chunkX >= 0 && chunkX < numChunksWidth && chunkY >= 0 && chunkY < numChunksHeight)  // ohterwise, we're out of bounds, so skip it.
            {
                Chunk chunk = map.GetChunk(chunkX, chunkY);
                // The chunk object already in the map is filled in place, not replaced.
                chunk.NetworkDecode(inmsg);

                // When the local player's CurChunk has this chunk's coordinates but is a different
                // object, EnteredChunk moves the player onto the instance that now holds the data.
                if (SpaceGame._playerEntity.CurChunk.X == chunk.X && SpaceGame._playerEntity.CurChunk.Y == chunk.Y)
                {
                    if (SpaceGame._playerEntity.CurChunk != chunk)
                    {
                        SpaceGame._playerEntity.EnteredChunk(chunk, true);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a brand-new Map from the header and installs it as SpaceGame._map; chunk contents
        /// arrive later in CHUNK packets. The fields are read in a fixed order: map id,
        /// generation-type byte, seed, spawn X and Y, chunk counts across and down, time in
        /// milliseconds, cloud density and world rotation in degrees.
        /// </summary>
        public void ReceivedInitialInfo(NetIncomingMessage inmsg)
        {
            SpaceGame._paused = true; // PAUSE THE GAME UNTIL WE GET ALL MAP DATA.

            Map map = new Map();
            PlayerEntity player = SpaceGame._playerEntity;

            int mapID = inmsg.ReadInt32();
            byte genType = inmsg.ReadByte();

            int seed = inmsg.ReadInt32();
            // The spawn coordinates are consumed here but not applied; the local player's position
            // is set later from INITIALIZE_PLAYER.
            int spawnX = inmsg.ReadInt32();
            int spawnY = inmsg.ReadInt32();

            int numChunksWidth = inmsg.ReadInt32();
            int numChunksHeight = inmsg.ReadInt32();
            int timems = inmsg.ReadInt32();

            float cloudDensity = inmsg.ReadSingle();
            float mapWorldRotationDeg = inmsg.ReadSingle();

            map._timeMS = timems;
            map.MapGenType = (MapGenType)genType;
            map.MapId = mapID;
            map.Seed = seed;
            // Prepare receives the chunk counts before any chunk array exists.
            map.Prepare(numChunksWidth, numChunksHeight);
            map.TimeMS = timems;
            map.CloudDensity = cloudDensity;
            map.WorldRotationDeg = mapWorldRotationDeg;

            // The array is indexed [y, x]: with 3 chunks across and 2 down it holds 6 chunks, and
            // the chunk at x 2, y 1 sits at chunks[1, 2].
            Chunk[,] chunks = new Chunk[numChunksHeight, numChunksWidth];
            for (int x = 0; x < numChunksWidth; x++)
            {
                for (int y = 0; y < numChunksHeight; y++)
                {
                    Chunk chunk = new Chunk(map, x, y);
                    chunks[y, x] = chunk;
                }
            }
            map._chunks = chunks;
            map.Initialize(); // PASS CHUNKS INTO MAP FIRST
            map.InitializeChunks();
            map.ParallaxMap.Generate();
            // Assigned only after initialization and parallax generation, so the map becomes
            // current in a finished state.
            SpaceGame._map = map;
        }
        /// <summary>
        /// Asks the server for the chunks around the local player, identified by the PlayerId that
        /// InitializePlayer has just assigned.
        /// </summary>
        public void RequestSurroundingChunks(int playerId)
        {
            PlayerEntity playerEntity = SpaceGame._playerEntity;
            Map map = playerEntity.GetMap();
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.REQUEST_SURROUNDING_CHUNKS);
            om.Write(playerEntity.PlayerId);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Layout: tile X, tile Y, tile id, covering byte, flipped flag, rotation byte. A null tile
        /// means air and is sent as id 0, covering 0, not flipped, rotation 0.
        /// </summary>
        public void SendTileChange(int tX, int tY, Tile newTile)
        {
            Map map = SpaceGame._map;
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.BLOCKCHANGE);
            om.Write(tX);
            om.Write(tY);
            if (newTile != null)
            {
                om.Write(newTile.TileID);
                om.Write(newTile.CoveringType.GetValue());
                om.Write(newTile._flipped);
                om.Write(newTile._rotByte);
            }
            else // AIR
            {
                om.Write(0);
                om.Write((byte)0); // COVERING TYPE
                om.Write(false);
                om.Write((byte)0);
            }
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// The payload comes from the background tile currently stored in the map at (tX, tY): its
        /// id, flipped flag and rotation byte, with no covering byte. A null entry is sent as air
        /// (0, false, 0).
        /// </summary>
        public void SendBackgroundTileChange(int tX, int tY, Tile newTile)
        {
            Map map = SpaceGame._map;
            Tile oldTile = map.GetModifiableBackgroundTileUnsafe(tX, tY);
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.BACKGROUND_BLOCKCHANGE);
            om.Write(tX);
            om.Write(tY);
            if (oldTile != null)
            {
                om.Write(oldTile.TileID);
                om.Write(oldTile._flipped);
                om.Write(oldTile._rotByte);
            }
            else // AIR
            {
                om.Write(0);
                om.Write(false);
                om.Write((byte)0);
            }

            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Reads the tile coordinates and id, then a covering byte and one further byte, then the
        /// flipped flag and the rotation byte. Only the id, flip and rotation reach SetTileByID.
        /// This read order has to match the BLOCKCHANGE layout the server sends, byte for byte.
        /// </summary>
        public void ReceivedBlockChange(NetIncomingMessage inmsg)
        {
            int tileX = inmsg.ReadInt32();
            int tileY = inmsg.ReadInt32();
            int tileId = inmsg.ReadInt32();
            byte coveringTypeByte = inmsg.ReadByte();
            byte flipped = inmsg.ReadByte();

            bool tileFlipped = inmsg.ReadBoolean();

            byte rotByte = inmsg.ReadByte();

            Map map = SpaceGame._map;

            map.SetTileByID(tileX, tileY, tileId, tileFlipped, rotByte, false);
        }
        /// <summary>
        /// Background changes carry no covering byte: coordinates, id, flipped flag, then rotation
        /// byte.
        /// </summary>
        public void ReceivedBackgroundBlockChange(NetIncomingMessage inmsg)
        {
            int tileX = inmsg.ReadInt32();
            int tileY = inmsg.ReadInt32();
            int tileId = inmsg.ReadInt32();
            bool flipped = inmsg.ReadBoolean();
            byte rotByte = inmsg.ReadByte();

            Map map = SpaceGame._map;

            map.SetModifiableBackgroundTileByID(tileX, tileY, tileId, flipped, rotByte, false);
        }
        /// <summary>
        /// Decodes a whole tree, removes any plant in its chunk with the same id, then adds the
        /// decoded one, so a repeated packet replaces the plant instead of duplicating it.
        /// </summary>
        public void ReceivedGrowingPlant(NetIncomingMessage inmsg)
        {
            Tree tree = new Tree(SpaceGame._map);
            tree.NetworkDecode(inmsg);

            // Math.Floor keeps negative positions in the right chunk: a base at -0.5 chunk widths
            // maps to chunk -1, where a plain int cast would give 0.
            int chunkX = (int)Math.Floor(tree._baseCenter.X / Map.CHUNK_WIDTH);
            int chunkY = (int)Math.Floor(tree._baseCenter.Y / Map.CHUNK_HEIGHT);

            Chunk chunk = SpaceGame._map.GetChunk(chunkX, chunkY);


            int count = chunk.GrowingPlants.Count();
            // Counting down keeps the remaining indices valid while entries are removed.
            for (int i = count - 1; i >= 0; i--)
            {
                if (chunk.GrowingPlants[i]._Id == tree._Id)
                {
                    chunk.GrowingPlants.Remove(chunk.GrowingPlants[i]);

                }
            }

            chunk.AddGrowingPlant(tree);
        }
        /// <summary>
        /// A segment is addressed by the chunk holding the plant's base, then the plant id and the
        /// segment id, which ReceivedTreeSegmentHealth reads in the same order to find it.
        /// </summary>
        public void SendDamageTreeSegment(int treeDamage, Map map, GrowingPlant growingPlant, TreeSegment treeSegment)
        {
            Chunk chunk = map.GetChunkAtPoint(growingPlant._baseCenter);

            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.TREE_SEGMENT_HEALTH);
            om.Write(chunk.X);
            om.Write(chunk.Y);
            om.Write(growingPlant._Id);
            om.Write(treeSegment._Id);
            om.Write(treeDamage);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// The segment's health is overwritten with the received value rather than reduced by
        /// damage. A missing plant, a plant that is not a Tree, or an unknown segment id each end
        /// without any change.
        /// </summary>
        public void ReceivedTreeSegmentHealth(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int chunkX = inmsg.ReadInt32();
            int chunkY = inmsg.ReadInt32();
            int growingPlantId = inmsg.ReadInt32();
            int treeSegmentId = inmsg.ReadInt32();
            float health = inmsg.ReadFloat();

            Chunk chunk = map.GetChunk(chunkX, chunkY);

            GrowingPlant gPlant = null;
            // Linear search over the chunk's plants; only the first plant with a matching id is
            // used.
            foreach (GrowingPlant _gPlant in chunk.GrowingPlants)
            {
                if (_gPlant._Id == growingPlantId)
                {
                    gPlant = _gPlant;
                    break;
                }
            }

            if (gPlant != null)
            {
                if (gPlant is Tree tree)
                {
                    if (tree._treeSegmentDict.ContainsKey(treeSegmentId))
                    {
                        TreeSegment treeSegment = tree._treeSegmentDict[treeSegmentId];
                        treeSegment._health = health;
                    }
                }
            }
        }

        /// <summary>
        /// Start and stop both use ReliableSequenced on channel 2. If an older toggle arrives after
        /// a newer one, Lidgren drops it, so the latest toggle wins.
        /// </summary>
        public void SendStartSuckingItems()
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_SUCK_ITEMS);
            om.Write(true); // TRUE TO START THE ACTION.
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableSequenced, 2);
        }

        public void SendStopSuckingItems()
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_SUCK_ITEMS);
            om.Write(false); // FALSE TO STOP THE ACTION.
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableSequenced, 2);
        }

        /// <summary>
        /// Decodes a background object, then does the same floor-based chunk lookup and
        /// remove-by-id replacement as ReceivedGrowingPlant before adding it to the chunk's static
        /// entities.
        /// </summary>
        public void ReceivedBackgroundObject(NetIncomingMessage inmsg)
        {
            BackgroundObject backgroundObject = new BackgroundObject();
            backgroundObject.NetworkDecode(inmsg);

            Vector2 globalCenter = backgroundObject.GetGlobalCenter();

            int chunkX = (int)Math.Floor(globalCenter.X / Map.CHUNK_WIDTH);
            int chunkY = (int)Math.Floor(globalCenter.Y / Map.CHUNK_HEIGHT);

            Chunk chunk = SpaceGame._map.GetChunk(chunkX, chunkY);

            int count = chunk.StaticEntities.Count();
            for (int i = count - 1; i >= 0; i--)
            {
                if (chunk.StaticEntities[i]._Id == backgroundObject._Id)
                {
                    chunk.StaticEntities.Remove(chunk.StaticEntities[i]);

                }
            }

            chunk.AddStaticEntity(backgroundObject);
        }
        /// <summary>
        /// Reads the item first. Only for an id not yet registered does it read VelX, VelY and a
        /// trailing Int32 that becomes the ItemID; the dictionary check uses the id as
        /// deserialized, before that overwrite. The item is placed in the chunk at its position and
        /// registered along with any contents.
        /// </summary>
        public void CreateNewItem(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
            if (item != null)
            {
                // EACH ITEM ID SENT UNIQUELY OVER THE NETWORK. NO NEED TO RE-ADD.
                if (!(_inventoryItemByIdDictionary.ContainsKey(item.ItemID)))
                {

                    item.VelX = inmsg.ReadFloat();
                    item.VelY = inmsg.ReadFloat();
                    item.ItemID = inmsg.ReadInt32();
                    Chunk chunk = map.GetChunkAtPoint(item.Pos);
                    chunk.AddItem(item);
                    AddInventoryItemToDictionaryRecursively(item);
                }
            }
            else
            {
                // A null decode only logs, leaving the velocity and id bytes unread.
                Console.WriteLine("ERROR: ITEM NOT FOUND");
            }
        }
        /// <summary>
        /// Turns an item created under a client-side id into a server item. It is taken out of its
        /// chunk, renumbered, marked non-local, placed in the chunk at its position using the
        /// looped lookup, and registered under the new id. An unknown local id does nothing.
        /// </summary>
        private void ReceivedItemIdCorrection(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int localId = inmsg.ReadInt32();
            int newId = inmsg.ReadInt32();

            InventoryItem invItem = null;

            if (InventoryItem._localInventoryItemByIdDictionary.ContainsKey(localId))
            {
                invItem = InventoryItem._localInventoryItemByIdDictionary[localId];
                map.RemoveLocalItem(invItem); // REMOVE THE IMTE FROM CHUNK THAT IS KEYED WITH LOCAL ID.
                invItem.ItemID = newId;
                invItem.IsLocal = false;
                Chunk chunk = map.GetLoopedChunkAtPoint(invItem.Pos);
                chunk.AddItem(invItem);
                AddInventoryItemToDictionary(invItem);
            }
        }
        /// <summary>
        /// The looped X is written back onto the item itself, so the local object changes as well
        /// as the packet.
        /// </summary>
        public void SendPlayerDropItem(PlayerEntity playerEntity, InventoryItem inventoryItem)
        {
            // X MUST BE LOOPED, SERVER CODE DEPENDENT. FOR DISPOSING LIGHT WHEN DROPPED.
            inventoryItem.X = MathUtils.LoopFloat(playerEntity._map.NumChunksWidth * Map.CHUNK_WIDTH, (int)inventoryItem.X);
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_DROP_ITEM);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, inventoryItem);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// After the player id come an inventory slot and X/Y floats, all consumed before the item;
        /// placement uses the decoded item's own Pos. An unknown player id drops the whole packet,
        /// item included. Only the dropped item is registered, not any contents it holds.
        /// </summary>
        public void ReceivedPlayerDropItem(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;


            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                int inventorySlot = inmsg.ReadInt32();
                float x = inmsg.ReadFloat();
                float y = inmsg.ReadFloat();
                InventoryItem inventoryItem = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
                Chunk chunk = map.GetChunkAtPoint(inventoryItem.Pos);
                chunk.AddItem(inventoryItem);
                AddInventoryItemToDictionary(inventoryItem);
            }
        }

        /// <summary>
        /// Layout: the container's id, the item id of the container's physical item, the item's
        /// LocalX and LocalY, then the serialized item.
        /// </summary>
        public void SendPlayerDropItemInContainer(PlayerEntity playerEntity, Container container, InventoryItem item)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_DROP_ITEM_IN_CONTAINER);
            om.Write(container.ContainerID);
            om.Write(container.GetPhysicalItem().ItemID);
            om.Write(item.LocalX);
            om.Write(item.LocalY);
            InventoryItemHandler.NetworkSerializeInventoryItem(om, item);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// The container is looked up in the item dictionary, so the id read first must be a
        /// ContainerItem's item id. AddItemRandom places the item, then its LocalX and LocalY are
        /// overwritten with the received grid position, and it is registered along with any
        /// contents.
        /// </summary>
        public void ReceivedPlayerDropItemInContainer(NetIncomingMessage inmsg)
        {
            int containerId = inmsg.ReadInt32();
            int localX = inmsg.ReadInt32();
            int localY = inmsg.ReadInt32();
            if (_inventoryItemByIdDictionary.ContainsKey(containerId))
            {
                InventoryItem inventoryItem = _inventoryItemByIdDictionary[containerId];
                if (inventoryItem is ContainerItem)
                {
                    ContainerItem container = (ContainerItem)inventoryItem;
                    Container containerUI = container.GetContainerUI();
                    InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
                    containerUI.AddItemRandom(item);
                    AddInventoryItemToDictionaryRecursively(item);
                    item.LocalX = localX;
                    item.LocalY = localY;
                }
            }
        }

        /// <summary>
        /// The item leaves the world and the id dictionary, together with anything inside it,
        /// before it is added to the inventory. The server is told only after the local move is
        /// done.
        /// </summary>
        public void PickUpItemFromWorld(InventoryItem item)
        {
            PlayerEntity playerEntity = SpaceGame._playerEntity;
            item.GetMap().RemoveItemFromWorld(item);
            SpaceGame._client.RemoveInventoryItemFromDictionaryRecursively(item);
            if (item is ContainerItem containerItem)
            {
                Container container = containerItem.GetContainerUI();
                container.Close(SpaceGame._hud);  // ALSO CLOSE THE CONTAINERS UI IF IT IS ANYWHERE EXCEPT ON THE GROUND
            }
            playerEntity.GetInventory().AddItemRandom(item);
            item.SetOnGround(false);
            SpaceGame._client.SendPlayerPickedUpItem(playerEntity, item);
        }
        /// <summary>
        /// Same sequence as PickUpItemFromWorld, but the item is removed from whichever container
        /// holds it, and the packet names the container it was grabbed from so receiving clients
        /// can update that container's UI.
        /// </summary>
        public void PickUpItemFromContainer(InventoryItem item, Container grabbedItemContainer)
        {
            PlayerEntity playerEntity = SpaceGame._playerEntity;
            item.getContainer().RemoveItem(item);
            SpaceGame._client.RemoveInventoryItemFromDictionaryRecursively(item);
            if (item is ContainerItem)
            {
                ContainerItem containerItem = (ContainerItem)item;
                Container container = containerItem.GetContainerUI();
                container.Close(SpaceGame._hud);  // ALSO CLOSE THE CONTAINERS UI IF IT IS ANYWHERE EXCEPT ON THE GROUND
            }
            playerEntity.GetInventory().AddItemRandom(item);
            item.SetOnGround(false);
            SpaceGame._client.SendPlayerPickedUpItemFromContainer(playerEntity, grabbedItemContainer, item);
        }
        /// <summary>
        /// Leaves the world and the dictionary like a pickup, but is neither added to the inventory
        /// nor has any container UI closed.
        /// </summary>
        public void EquipItemFromWorld(InventoryItem item)
        {
            PlayerEntity playerEntity = SpaceGame._playerEntity;
            item.GetMap().RemoveItemFromWorld(item);
            SpaceGame._client.RemoveInventoryItemFromDictionaryRecursively(item);
            item.SetOnGround(false);
            SpaceGame._client.SendPlayerPickedUpItem(playerEntity, item);
        }
        /// <summary>
        /// The packet carries only the item's id after the type byte.
        /// </summary>
        public void SendPlayerPickedUpItem(PlayerEntity playerEntity, InventoryItem item)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_PICK_UP_ITEM);
            om.Write(item.ItemID);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Other players' pickups remove the item from this client's world, while the echo of the
        /// local player's own pickup is skipped. The item's entry stays in the id dictionary.
        /// </summary>
        public void ReceivedPlayerPickedUpItem(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int id = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(id))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[id];
                if (playerEntity == SpaceGame._playerEntity) // DONT PROCESS IF ITS ME.
                {
                    return;
                }
                int itemId = inmsg.ReadInt32();
                if (_inventoryItemByIdDictionary.ContainsKey(itemId))
                {
                    InventoryItem item = _inventoryItemByIdDictionary[itemId];
                    if (item != null)
                    {
                        map.RemoveItemFromWorld(item);
                    }
                }
            }
        }

        /// <summary>
        /// Layout: player id, container id, picked item id, then the item id of the container's
        /// physical item.
        /// </summary>
        public void SendPlayerPickedUpItemFromContainer(PlayerEntity playerEntity, Container container, InventoryItem item)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_PICK_UP_ITEM_FROM_CONTAINER);
            om.Write(playerEntity.PlayerId);
            om.Write(container.ContainerID);
            om.Write(item.ItemID);
            om.Write(container.GetPhysicalItem().ItemID);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }

        /// <summary>
        /// Skips the local player's own pickups. Both the picked item and the containing
        /// ContainerItem must be registered. Any details panel showing the item is closed before it
        /// leaves the container UI. The lookup goes through the container item's id, not the
        /// container id.
        /// </summary>
        public void ReceivedPlayerPickedUpItemFromContainer(NetIncomingMessage inmsg)
        {
            Console.WriteLine("RecPickedUp");
            int playerId = inmsg.ReadInt32();
            if (SpaceGame._playerEntity.PlayerId == playerId)
            {
                return;
            }

            int containerId = inmsg.ReadInt32(); // NOT USED
            int itemId = inmsg.ReadInt32();
            int invItemContainerId = inmsg.ReadInt32();

            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                if (_inventoryItemByIdDictionary.ContainsKey(invItemContainerId))
                {
                    InventoryItem inventoryItem = _inventoryItemByIdDictionary[invItemContainerId];
                    InventoryItem item = _inventoryItemByIdDictionary[itemId];
                    SpaceGame._hud.CloseDetailsIfItemIdSelected(item.ItemID);
                    if (inventoryItem is ContainerItem)
                    {
                        ContainerItem container = (ContainerItem)inventoryItem;
                        Container containerUI = container.GetContainerUI();
                        containerUI.RemoveItem(item);
                        if (item is ContainerItem)
                        {
                            ContainerItem itemsContainer = (ContainerItem)item;
                            Container itemContainerUI = itemsContainer.GetContainerUI();
                            itemContainerUI.Close(SpaceGame._hud);  // IF IT WAS A CONTAINER, AND IT WAS ONLY REMOVED FROM A CONTAINER, WE NEED TO CLOSE THAT CONTAINER UI.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same removal as the container-pickup handler, but with no check against the local player
        /// and no details-panel close; the player id is read but not compared.
        /// </summary>
        public void ReceivedRemoveItemFromContainer(NetIncomingMessage inmsg)
        {
            int playerId = inmsg.ReadInt32();
            int removedItemId = inmsg.ReadInt32();
            int containerId = inmsg.ReadInt32();

            if (_inventoryItemByIdDictionary.ContainsKey(removedItemId))
            {
                if (_inventoryItemByIdDictionary.ContainsKey(containerId))
                {
                    InventoryItem removedItem = _inventoryItemByIdDictionary[removedItemId];
                    InventoryItem inventoryItem = _inventoryItemByIdDictionary[containerId];
                    if (inventoryItem is ContainerItem)
                    {
                        ContainerItem container = (ContainerItem)inventoryItem;
                        Container containerUI = container.GetContainerUI();
                        containerUI.RemoveItem(removedItem);
                        if (removedItem is ContainerItem)
                        {
                            ContainerItem removedContainerItem = (ContainerItem)removedItem;
                            removedContainerItem.GetContainerUI().Close(SpaceGame._hud);  // IF IT WAS A CONTAINER, AND IT WAS ONLY REMOVED FROM A CONTAINER, WE NEED TO CLOSE THAT CONTAINER UI.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Layout: player id, animation name, transition time, then animation speed.
        /// </summary>
        public void SendPlayerWeaponAnimationTransition(PlayerEntity playerEntity, string animationName, float transitionTime, float animationSpeed)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ANIMATION_TRANSITION);
            om.Write(playerEntity.PlayerId);
            om.Write(animationName);
            om.Write(transitionTime);
            om.Write(animationSpeed);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Unlike ReceivedPlayerWeaponAnimation, this does not skip the local player, so
        /// transitions sent for the local player's own id are applied as well.
        /// </summary>
        public void ReceivedPlayerWeaponTransitionAnimation(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int playerId = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(playerId))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[playerId];

                String animationName = inmsg.ReadString();
                float transitionTime = inmsg.ReadFloat();
                float animationSpeed = inmsg.ReadFloat();

                HeldItem heldItem = playerEntity.HeldItem;

                if (heldItem != null)
                {
                    heldItem.PlayAnimationTransition(animationName, transitionTime, animationSpeed);
                }
            }
        }

        public void SendPlayerWeaponAnimation(PlayerEntity playerEntity, string animationName, float animationSpeed)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ANIMATION);
            om.Write(playerEntity.PlayerId);
            om.Write(animationName);
            om.Write(animationSpeed);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Plays the named animation on the sending player's held item, if any. The local player's
        /// own id is skipped, and the name and speed are then left unread.
        /// </summary>
        public void ReceivedPlayerWeaponAnimation(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int playerId = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(playerId))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[playerId];

                if (playerEntity == SpaceGame._playerEntity)  // already playing
                {
                    return;
                }

                String animationName = inmsg.ReadString();
                float animationSpeed = inmsg.ReadFloat();

                HeldItem heldItem = playerEntity.HeldItem;

                if (heldItem != null)
                {
                    heldItem.PlayAnimation(animationName, animationSpeed);
                }
            }
        }

        /// <summary>
        /// Only the WeaponAction value, as one byte, follows the player id.
        /// </summary>
        public void SendWeaponAction(PlayerEntity playerEntity, WeaponAction weaponAction)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.WEAPON_ACTION);
            om.Write(playerEntity.PlayerId);
            om.Write((byte)weaponAction);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Remote actions go to the held MeleeWeapon, which reads whatever remains of the message;
        /// any other held item, or none, leaves the packet ignored.
        /// </summary>
        public void ReceivedWeaponAction(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int playerId = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(playerId))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[playerId];

                if (playerEntity == SpaceGame._playerEntity)  // already playing
                {
                    return;
                }

                HeldItem heldItem = playerEntity.HeldItem;

                if ((heldItem != null) && (heldItem is MeleeWeapon))
                {
                    MeleeWeapon meleeWeapon = heldItem as MeleeWeapon;
                    meleeWeapon.NetworkReceivedAction(playerEntity, inmsg);
                }
            }
        }

        /// <summary>
        /// After the type byte only the hit tile's X and Y are written.
        /// </summary>
        public void SendMeleeHitBlock(PlayerEntity playerEntity, MeleeWeapon meleeWeapon, int tileX, int tileY)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_MELEE_HIT_BLOCK);
            om.Write(tileX);
            om.Write(tileY);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// Removes the item's id and then walks its container contents recursively, so a chest
        /// holding a box holding a gem frees all three ids. Ids that are not present are skipped
        /// without error.
        /// </summary>
        public void RemoveInventoryItemFromDictionaryRecursively(InventoryItem item)
        {
            if (_inventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                _inventoryItemByIdDictionary.Remove(item.ItemID);
            }
            if (item is ContainerItem containerItem)
            {
                Container container = containerItem.GetContainerUI();
                foreach (InventoryItem invItem in container.Contents)
                {
                    RemoveInventoryItemFromDictionaryRecursively(invItem);
                }
            }
        }
        /// <summary>
        /// Empties the shared item index for every Client instance at once.
        /// </summary>
        public void ClearInventoryItemDictionary()
        {
            _inventoryItemByIdDictionary.Clear();
        }
        /// <summary>
        /// Remove-then-Add acts as an overwrite: a second item with the same id replaces the first
        /// instead of throwing.
        /// </summary>
        public void AddInventoryItemToDictionary(InventoryItem item)
        {
            if (_inventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                _inventoryItemByIdDictionary.Remove(item.ItemID);
            }
            _inventoryItemByIdDictionary.Add(item.ItemID, item);
        }
        /// <summary>
        /// Overwrites like AddInventoryItemToDictionary, then descends into container contents. A
        /// chest id 10 holding a box id 11 that holds a gem id 12 registers all three, at any depth
        /// of nesting.
        /// </summary>
        public void AddInventoryItemToDictionaryRecursively(InventoryItem item)
        {
            if (_inventoryItemByIdDictionary.ContainsKey(item.ItemID))
            {
                _inventoryItemByIdDictionary.Remove(item.ItemID);
            }
            _inventoryItemByIdDictionary.Add(item.ItemID, item);
            if (item is ContainerItem containerItem)
            {
                Container container = containerItem.GetContainerUI();
                foreach (InventoryItem invItem in container.Contents)
                {
                    AddInventoryItemToDictionaryRecursively(invItem);
                }
            }
        }

        /// <summary>
        /// Overwrites an existing entry with the same DynamicEntityID instead of throwing.
        /// </summary>
        public void AddDynamicEntityToDictionary(DynamicEntity dynamicEntity)
        {
            if (_dynamicEntityByIdDictionary.ContainsKey(dynamicEntity.DynamicEntityID))
            {
                _dynamicEntityByIdDictionary.Remove(dynamicEntity.DynamicEntityID);
            }
            _dynamicEntityByIdDictionary.Add(dynamicEntity.DynamicEntityID, dynamicEntity);
        }

        /// <summary>
        /// A prefab whose id is not yet known is added to its own CurChunk. For a known id only the
        /// state is copied onto the existing prefab, and only when it differs; the decoded copy is
        /// not kept.
        /// </summary>
        private void ReceivedStaticPrefab(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._playerEntity._map;
            StaticPrefab staticPrefab = StaticPrefab.NetworkDeSerialize(inmsg);
            if (staticPrefab != null)
            {
                if (!StaticPrefab._staticPrefabByIDDict.ContainsKey(staticPrefab.ID))
                {
                    Console.WriteLine("Receiving New Static Prefab");
                    staticPrefab.CurChunk.AddStaticPrefab(staticPrefab);
                }
                else
                {
                    string state = staticPrefab.State;
                    StaticPrefab _StaticPrefab = StaticPrefab._staticPrefabByIDDict[staticPrefab.ID];
                    if (_StaticPrefab.State != state)
                    {
                        _StaticPrefab.SetState(staticPrefab.State, false);
                    }
                }
            }
        }
        /// <summary>
        /// Layout: prefab id, then its state as a string, which ReceivedStaticPrefabStateChange
        /// reads in the same order.
        /// </summary>
        public void SendStaticPrefabStateChange(StaticPrefab staticPrefab)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.STATIC_PREFAB_STATE_CHANGE);
            om.Write(staticPrefab.ID);
            om.Write(staticPrefab.State);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// States for unknown prefab ids are dropped.
        /// </summary>
        private void ReceivedStaticPrefabStateChange(NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            string state = inmsg.ReadString();
            if (StaticPrefab._staticPrefabByIDDict.ContainsKey(id))
            {
                StaticPrefab staticPrefab = StaticPrefab._staticPrefabByIDDict[id];
                staticPrefab.SetState(state, false);
            }
        }

        /// <summary>
        /// Uses Dictionary.Add directly, so a repeated DynamicEntityID throws here, unlike
        /// AddDynamicEntityToDictionary, which overwrites.
        /// </summary>
        public void ReceivedPlaceDynamicEntity(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            DynamicEntity dynamicEntity = DynamicEntity.NetworkDeSerialize(inmsg);
            _dynamicEntityByIdDictionary.Add(dynamicEntity.DynamicEntityID, dynamicEntity);
            map.AddDynamicEntity(dynamicEntity);
        }
        /// <summary>
        /// A null decode is skipped; otherwise the effect joins the map's effect list.
        /// </summary>
        public void ReceivedCreateEffect(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            GameEffect gameEffect = GameEffect.NetworkDeSerialize(inmsg);
            if (gameEffect != null)
            {
                map.Effects.Add(gameEffect);
            }
        }

        /// <summary>
        /// Layout: the stack's item id, then the amount to split off.
        /// </summary>
        public void SendSplitStack(int itemId, int splitAmount)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.SPLIT_STACK);
            om.Write(itemId);
            om.Write(splitAmount);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);
        }
        /// <summary>
        /// The amount is set outright, not added, so applying the same packet twice gives the same
        /// result. Unknown ids are ignored.
        /// </summary>
        public void ReceivedAdjustItemAmount(NetIncomingMessage inmsg)
        {
            int itemId = inmsg.ReadInt32();
            int amount = inmsg.ReadInt32();
            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                InventoryItem item = _inventoryItemByIdDictionary[itemId];
                item.Amount = amount;
            }
        }
        /// <summary>
        /// Layout: item id, then the ContainerID of the container it is trashed from.
        /// </summary>
        public void SendPlayerTrashItemInContainer(InventoryItem item, Container container)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_TRASH_ITEM_IN_CONTAINER);
            om.Write(item.ItemID);
            om.Write(container.ContainerID);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);

        }

        /// <summary>
        /// The container is found in Container._containerByIdDict by ContainerID, not through the
        /// item dictionary as in the drop-into-container handler. The item is removed and then
        /// unregistered together with its contents.
        /// </summary>
        public void ReceivedPlayerTrashItemInContainer(NetIncomingMessage inmsg)
        {
            int itemId = inmsg.ReadInt32();
            int containerId = inmsg.ReadInt32();
            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                if (Container._containerByIdDict.ContainsKey(containerId))
                {
                    Container._containerByIdDict.TryGetValue(containerId, out Container container);
                    InventoryItem item = _inventoryItemByIdDictionary[itemId];
                    container.RemoveItem(item);
                    RemoveInventoryItemFromDictionaryRecursively(item);
                }
            }
        }

        /// <summary>
        /// Only the item id is sent for a flip request; the rotate request below has the same
        /// layout.
        /// </summary>
        public void SendFlipItem(InventoryItem item)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_FLIP_ITEM);
            om.Write(item.ItemID);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);

        }
        public void SendRotateItem(InventoryItem item)
        {
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_ROTATE_ITEM);
            om.Write(item.ItemID);
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableUnordered);

        }

        /// <summary>
        /// The flipped state is taken from the packet, not toggled locally. Only BlockItems are
        /// affected.
        /// </summary>
        public void ReceivedPlayerFlipItem(NetIncomingMessage inmsg)
        {
            int itemId = inmsg.ReadInt32();
            bool flipped = inmsg.ReadBoolean();
            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                InventoryItem item = _inventoryItemByIdDictionary[itemId];
                if (item is BlockItem tileItem)
                {
                    tileItem._tileFlipped = flipped;
                }
            }
        }

        /// <summary>
        /// Applies the rotation byte through SetRotByte, and only to BlockItems.
        /// </summary>
        public void ReceivedPlayerRotateItem(NetIncomingMessage inmsg)
        {
            int itemId = inmsg.ReadInt32();
            byte rotByte = inmsg.ReadByte();
            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                InventoryItem item = _inventoryItemByIdDictionary[itemId];
                if (item is BlockItem tileItem)
                {
                    tileItem.SetRotByte(rotByte);
                }
            }
        }

        /// <summary>
        /// Starting a suck sends the same packet as any later suction update.
        /// </summary>
        public void SendPlayerStartSuckItems(byte[] compressedByteArray)
        {
            SendPlayerSuckItemsUpdate(compressedByteArray);
        }

        /// <summary>
        /// When this machine hosts the server, the update goes straight to the server object
        /// instead of over the client connection.
        /// </summary>
        public void SendPlayerSuckItemsUpdate(byte[] compressedByteArray)
        {
            if (SpaceGame._server._serverRunning)
            {
                SpaceGame._server.SendRemotePlayerSuckItemsUpdate(SpaceGame._playerEntity, compressedByteArray);
                return;
            }
            NetOutgoingMessage om = _netClient.CreateMessage();
            om.Write((byte)PacketTypes.PLAYER_SUCK_ITEMS_UPDATE);
            // COMPRESSED ALREADY, WRITE IT DIRECTLY INTO THE MESSAGE.
            om.Write(compressedByteArray);
            // ReliableSequenced on the default channel, so a newer update wins over an older one
            // that arrives late.
            _netClient.SendMessage(om, NetDeliveryMethod.ReliableSequenced);
        }

        /// <summary>
        /// Applies another player's item-suction snapshot: a compressed list of item ids, each with
        /// a position and velocity.
        /// </summary>
        public void ReceivedPlayerSuckItemsUpdate(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;

            int playerId = inmsg.ReadInt32();

            if (map._playerEntityDictionary.ContainsKey(playerId))
            {
                PlayerEntity playerEntity = map._playerEntityDictionary[playerId];

                // If the player holds a GrabLaser that is not sucking, the snapshot is ignored.
                // With any other held item, or none, positions are still applied but no suck list
                // is updated.
                GrabLaser GrabLaser = null;
                if (playerEntity.HeldItem != null)
                {
                    if (playerEntity.HeldItem is GrabLaser)
                    {
                        GrabLaser = (GrabLaser)playerEntity.HeldItem;
                        if (!(GrabLaser._isSucking))
                        {
                            return;
                        }
                    }
                }



                // The compressed payload is everything after the type byte and the player id: a
                // 45-byte message carries 40 compressed bytes.
                int remaining =inmsg.LengthBytes - 1 - 4; // 1 for the byte type, 4 for the int
                byte[] bytes = inmsg.ReadBytes(remaining);

                byte[] decompOutput = Zip.Decompress(bytes);

                using (MemoryStream ms = new MemoryStream(decompOutput))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        // Decompressed layout: an Int32 count, then for each item an Int32 id and
                        // four singles (x, y, velX, velY), 20 bytes per item; two items make 44
                        // bytes. Fields for unknown ids are still read, so later records stay
                        // aligned.
                        int itemsCount = reader.ReadInt32();
                        for (int index = 0; index < itemsCount; index++)
                        {
                            int itemId = reader.ReadInt32();
                            float x = reader.ReadSingle();
                            float y = reader.ReadSingle();
                            float velX = reader.ReadSingle();
                            float velY = reader.ReadSingle();
                            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
                            {
                                InventoryItem item = _inventoryItemByIdDictionary[itemId];
                                item.X = x;
                                item.Y = y;
                                item.VelX = velX;
                                item.VelY = velY;
                                if (GrabLaser != null)
                                {
                                    // The Contains check keeps each item in the suck list only
                                    // once across repeated snapshots.
                                    if (!(GrabLaser._suckingItems.Contains(item)))
                                    {
                                        GrabLaser._suckingItems.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes the item from the world by id. Unknown ids do nothing, and the dictionary entry
        /// is left in place.
        /// </summary>
        public void RemoveItem(NetIncomingMessage inmsg)
        {
            Map map = SpaceGame._map;
            int itemId = inmsg.ReadInt32();
            if (_inventoryItemByIdDictionary.ContainsKey(itemId))
            {
                InventoryItem item = _inventoryItemByIdDictionary[itemId];
                map.RemoveItemFromWorld(item);
            }
        }

        /// <summary>
        /// Static, so one item index is shared by every Client and persists across new maps until
        /// ClearInventoryItemDictionary runs. It is keyed by ItemID, and most item handlers here
        /// find their target only through it.
        /// </summary>
        public static Dictionary<int, InventoryItem> _inventoryItemByIdDictionary = new Dictionary<int, InventoryItem>();
        /// <summary>
        /// Static index of dynamic entities keyed by DynamicEntityID, filled by
        /// ReceivedPlaceDynamicEntity and AddDynamicEntityToDictionary.
        /// </summary>
        public static Dictionary<int, DynamicEntity> _dynamicEntityByIdDictionary = new Dictionary<int, DynamicEntity>();
    }
}
