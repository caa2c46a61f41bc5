/*
 * Tests run the real Server on a loopback port and talk to it through Lidgren clients that write
 * packets the way the game's client does. Each test instance starts its own server. Clients
 * connect with a hail, then send ReliableOrdered messages that begin with a packet-type byte. The
 * server has no loop of its own here, so Receive calls its Update until the client gets data.
 * HostMap puts a small map and this server into the static SpaceGame fields, and the server's
 * handlers answer from that map. The chat tests skip HostMap.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Items;
using SpaceGame.Network;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The host's Server on a free loopback port, with players that connect and write as the
    /// game's Client does.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class MultiplayerTests : IDisposable
    {

        /// <summary>
        /// Started in the constructor and stopped in Dispose, so every test gets a fresh server.
        /// </summary>
        readonly Server _server = new Server();
        /// <summary>
        /// The port the server listens on, and the port every client in this class connects to.
        /// </summary>
        readonly int _port;

        public MultiplayerTests()
        {
            // Binding to port 0 makes the OS pick an unused port. The listener is stopped again at
            // once, which leaves that port number free for the server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // xUnit builds a new instance for each test, so each test starts a new server.
            _server.Start(_port);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        /// <summary>
        /// Connects with the hail of Client.ConnectAfterDelay (another machine's server).
        /// </summary>
        NetClient Connect(string machineName)
        {
            // Lidgren connects only peers whose application identifier matches, so this identifier
            // has to be the one the server uses.
            NetClient client = new NetClient(new NetPeerConfiguration("game"));
            client.Start();
            NetOutgoingMessage hail = client.CreateMessage();
            // The hail is the packet-type byte, then a bool, then the machine name. The chat tests
            // later see that name as the prefix of each chat line.
            hail.Write((byte)PacketTypes.CONNECTION_REQUEST);
            hail.Write(false);
            hail.Write(machineName);
            client.Connect("127.0.0.1", _port, hail);
            // Connect blocks for up to five seconds, until the connection is open.
            return Opened(client);
        }

        /// <summary>
        /// Waits until the connection is open: before that, what the client sends is lost.
        /// </summary>
        static NetClient Opened(NetClient client)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Every message other than the change to Connected is thrown away, including status
            // changes to other states.
            while (watch.ElapsedMilliseconds < 5000)
            {
                NetIncomingMessage message = client.ReadMessage();
                if (message == null)
                {
                    // The short sleep stops the loop from spinning while Lidgren is still
                    // handshaking.
                    Thread.Sleep(5);
                }
                else if (message.MessageType == NetIncomingMessageType.StatusChanged && message.SenderConnection.Status == NetConnectionStatus.Connected)
                {
                    return client;
                }
            }
            throw new TimeoutException("Not connected");
        }

        static void Send(NetClient client, PacketTypes packetType, Action<NetOutgoingMessage> write)
        {
            NetOutgoingMessage om = client.CreateMessage();
            // The type byte is written before the payload, which is how the server tells packets
            // apart.
            om.Write((byte)packetType);
            write(om);
            // ReliableOrdered delivers one client's messages in the order they were sent. The
            // tests that send CHAT last depend on this: when the chat echo arrives, the earlier
            // packets have already been handled.
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }

        /// <summary>
        /// Runs the server's updates until the client has data; it must be of the given type.
        /// </summary>
        NetIncomingMessage Receive(NetClient client, PacketTypes packetType)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                // Each Update lets the server read what has arrived and send its replies. Without
                // this pumping, nothing would come back.
                _server.Update(new GameTime());
                NetIncomingMessage message = client.ReadMessage();
                if (message == null)
                {
                    Thread.Sleep(5);
                }
                else if (message.MessageType == NetIncomingMessageType.Data)
                {
                    Assert.Equal(packetType, (PacketTypes)message.ReadByte());
                    return message;
                }
            }
            throw new TimeoutException("No " + packetType + " arrived");
        }

        /// <summary>
        /// The host's map built as a joining client builds it from the initial info.
        /// </summary>
        Map HostMap()
        {
            // The data files are read before the map and its chunks are built.
            Config.ReadDataFiles();
            Map map = new Map();
            // The first test reads these values back from INITIALINFO: 3, 42, and the size 3 by 2
            // given to Prepare.
            map.MapId = 3;
            map.Seed = 42;
            map.Prepare(3, 2);
            // The array is indexed [y, x]: two rows of three chunks, matching Prepare(3, 2).
            Chunk[,] chunks = new Chunk[2, 3];
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    chunks[y, x] = new Chunk(map, x, y);
                }
            }
            // The chunks are assigned directly before Initialize and InitializeChunks run on them.
            map._chunks = chunks;
            map.Initialize();
            map.InitializeChunks();
            // Both are static, so the server's packet handlers use this map and this server. Later
            // tests replace them.
            SpaceGame._map = map;
            SpaceGame._server = _server;
            return map;
        }

        NetClient Join(string machineName, out int playerId)
        {
            NetClient client = Connect(machineName);
            // The join order matters because Receive checks each type: first the INITIALINFO
            // request with the name, then the INITIALINFO reply, then INITIALIZE_PLAYER, whose
            // first int is the player's id.
            Send(client, PacketTypes.INITIALINFO, om => om.Write(machineName));
            Receive(client, PacketTypes.INITIALINFO);
            playerId = Receive(client, PacketTypes.INITIALIZE_PLAYER).ReadInt32();
            return client;
        }

        [Fact]
        public void JoiningClientGetsTheInitialInfoAndTheChunkItAsksFor()
        {
            Map map = HostMap();
            // The tile is set before the guest joins, so it has to reach the guest through the
            // chunk sent later.
            map.SetTileByID(70, 5, (int)TileType.TILE_STONE, false);

            NetClient guest = Connect("guest");
            Send(guest, PacketTypes.INITIALINFO, om => om.Write("guest"));
            NetIncomingMessage info = Receive(guest, PacketTypes.INITIALINFO);
            // Layout of the reply: an int, a byte, the seed, two more ints, then the chunk counts
            // 3 and 2. Reading in this order keeps the cursor aligned.
            Assert.Equal(3, info.ReadInt32());
            info.ReadByte();
            Assert.Equal(42, info.ReadInt32());
            info.ReadInt32();
            info.ReadInt32();
            Assert.Equal(3, info.ReadInt32());
            Assert.Equal(2, info.ReadInt32());
            int playerId = Receive(guest, PacketTypes.INITIALIZE_PLAYER).ReadInt32();
            // The new player is the same object in the Players list and in the id dictionary.
            Assert.Same(map.Players.Find(p => p.PlayerId == playerId), map._playerEntityDictionary[playerId]);

            // The request is three ints. The reply echoes them back before the chunk's data.
            Send(guest, PacketTypes.CHUNK, om => { om.Write(3); om.Write(1); om.Write(0); });
            NetIncomingMessage chunkMessage = Receive(guest, PacketTypes.CHUNK);
            Assert.Equal(3, chunkMessage.ReadInt32());
            Assert.Equal(1, chunkMessage.ReadInt32());
            Assert.Equal(0, chunkMessage.ReadInt32());
            // A fresh map of the same size receives the decoded chunk. Tile (70, 5) can only hold
            // stone here if it lies in the chunk at column 1, row 0.
            Map guestMap = new Map();
            guestMap.Prepare(3, 2);
            Chunk guestChunk = new Chunk(guestMap, 1, 0);
            guestChunk.NetworkDecode(chunkMessage);
            Assert.Equal((int)TileType.TILE_STONE, guestMap.GetTileUnsafe(70, 5).TileID);
        }

        [Fact]
        public void BlockChangeByOnePlayerReachesTheOtherAndTheHostsMap()
        {
            Map map = HostMap();
            int builderId, watcherId;
            NetClient builder = Join("builder", out builderId);
            NetClient watcher = Join("watcher", out watcherId);

            // Payload as sent: x 10, y 4, the tile id, a byte, true, and the byte 2.
            Send(builder, PacketTypes.BLOCKCHANGE, om => { om.Write(10); om.Write(4); om.Write((int)TileType.TILE_STONE); om.Write((byte)0); om.Write(true); om.Write((byte)2); });
            NetIncomingMessage change = Receive(watcher, PacketTypes.BLOCKCHANGE);
            Assert.Equal(10, change.ReadInt32());
            Assert.Equal(4, change.ReadInt32());
            Assert.Equal((int)TileType.TILE_STONE, change.ReadInt32());
            // The relayed form carries one more byte than was sent before the bool. Both bytes are
            // skipped.
            change.ReadByte();
            change.ReadByte();
            Assert.True(change.ReadBoolean());
            Assert.Equal(2, change.ReadByte());
            // The change is applied to the host's map as well as relayed to the watcher.
            Assert.Equal((int)TileType.TILE_STONE, map.GetTileUnsafe(10, 4).TileID);

            // The builder has its change already: the next thing that it gets is its chat line.
            Send(builder, PacketTypes.CHAT, om => om.Write("done"));
            Receive(builder, PacketTypes.CHAT);
        }

        [Fact]
        public void APlayerAskedAboutIsSeenHoldingWhatItHolds()
        {
            Map map = HostMap();
            int holderId;
            Join("holder", out holderId);
            NetClient asker = Join("asker", out _);
            // The pick is given to the holder on the host after both players have joined, so only
            // the info reply can carry it.
            map._playerEntityDictionary[holderId].HeldItem = (HeldItem)InventoryItemHandler.GetNewItemByItemType(InventoryItemType.IRON_PICK);

            // As Client.SendPlayerInfoRequest writes it, read as Client.ReceivedPlayerInfoReponse reads it.
            Send(asker, PacketTypes.PLAYER_INFO_REQUEST, om => om.Write(holderId));
            // The reply comes back under the same packet type as the request.
            PlayerEntity seen = PlayerEntity.NetworkDeserializePlayer(Receive(asker, PacketTypes.PLAYER_INFO_REQUEST));

            Assert.Equal(holderId, seen.PlayerId);
            Assert.Equal(InventoryItemType.IRON_PICK, seen.NextHeldItem.NewInventoryItemType);
        }

        [Fact]
        public void AJoinedPlayersItemPutIntoACrateComesBackWithTheHostsIdAndItsTakeOutEmptiesTheCrate()
        {
            Map map = HostMap();
            ContainerItem crate = (ContainerItem)InventoryItemHandler.GetNewItemByItemType(InventoryItemType.TECH_CRATE_SMALL);
            // The crate is in the host's world before the guest joins, so its ItemID comes from
            // the host.
            map.AddNewItem(200, 100, crate);
            int playerId;
            NetClient guest = Join("guest", out playerId);
            InventoryItem boards = InventoryItemHandler.GetNewItemByItemType(InventoryItemType.WOOD_BOARD);
            boards.ItemID = 900; // from the joined player's own counter

            // As Client.SendPlayerDropItemInContainer writes it.
            Send(guest, PacketTypes.PLAYER_DROP_ITEM_IN_CONTAINER, om => { om.Write(5); om.Write(crate.ItemID); om.Write(16); om.Write(32); InventoryItemHandler.NetworkSerializeInventoryItem(om, boards); });
            NetIncomingMessage back = Receive(guest, PacketTypes.PLAYER_DROP_ITEM_IN_CONTAINER);
            // The reply echoes the crate's id and two ints, then the item as the host stored it.
            Assert.Equal(crate.ItemID, back.ReadInt32());
            back.ReadInt32();
            back.ReadInt32();
            int hostId = InventoryItemHandler.NetworkDeSerializeInventoryItem(back).ItemID;
            // The crate holds exactly one item, and its id is the host's id, not 900.
            Assert.Equal(Assert.Single(crate.GetContainerUI().Contents).ItemID, hostId);
            Assert.NotEqual(900, hostId);

            // As Client.SendPlayerPickedUpItemFromContainer writes it; the chat line comes after.
            Send(guest, PacketTypes.PLAYER_PICK_UP_ITEM_FROM_CONTAINER, om => { om.Write(playerId); om.Write(5); om.Write(hostId); om.Write(crate.ItemID); });
            Send(guest, PacketTypes.CHAT, om => om.Write("done"));
            // The chat echo arriving proves the pick-up before it has been handled.
            Receive(guest, PacketTypes.CHAT);
            Assert.Empty(crate.GetContainerUI().Contents);
        }

        [Fact]
        public void AJoinedPlayersMapLetsADeadCreatureGoWithoutASave()
        {
            Map map = HostMap();
            // A joined player's game hosts none, and its map was never saved.
            SpaceGame._server = new Server();
            Hog hog = new Hog();
            hog.X = 500;
            hog.Y = 100;
            // The hog is added on a client-side map whose Server was never started.
            map.AddMobToWorld(hog, false);

            map.RemoveMob(hog);

            // Removal has to take the hog out of the map's living-entity dictionary.
            Assert.False(map._livingEntityDictionary.ContainsKey(hog.LivingEntityID));
        }

        [Fact]
        public void AnItemFallenBelowTheMapsLastChunkRowIsDeadAndLeavesItsChunk()
        {
            Map map = HostMap();
            // A joined player's side, where a chunk that was never sent holds no tiles to land on.
            SpaceGame._server = new Server();
            InventoryItem rock = InventoryItemHandler.GetNewItemByItemType(InventoryItemType.GREY_ROCK);
            rock.ItemID = 7;
            rock.X = 100;
            // Falling through the last row, which holds no tiles.
            rock.Y = 2 * Map.CHUNK_HEIGHT - rock.Height / 2 - 1;
            rock.VelY = 8;
            // The rock goes into the chunk that holds its position, which is a chunk of the bottom
            // row.
            Chunk bottom = map.GetChunkAtPoint(rock.Pos);
            bottom.AddItem(rock);
            // Active, as a chunk around any player is; the first update takes the item in.
            bottom.DeactivateDelay = Chunk.DEACTIVATE_CHUNK_DELAY_MS;
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
            bottom.Update(frame);
            // After the first update the chunk lists the rock and it is still alive.
            Assert.Contains(rock, bottom.InventoryItems);

            // The second update moves the rock below the map. The chunk marks it dead and drops it
            // from its items.
            bottom.Update(frame);

            Assert.True(rock.IsDead);
            Assert.DoesNotContain(rock, bottom.InventoryItems);
        }

        [Fact]
        public void ChatLineReachesTheWriterAndTheOtherPlayer()
        {
            NetClient alice = Connect("alice");
            Send(alice, PacketTypes.CHAT, om => om.Write("hello"));
            // The server prefixes each line with the writer's machine name from the hail and a
            // colon, and echoes it to the writer too.
            Assert.Equal("alice: hello", Receive(alice, PacketTypes.CHAT).ReadString());

            NetClient bob = Connect("bob");
            Send(bob, PacketTypes.CHAT, om => om.Write("hi"));
            Assert.Equal("bob: hi", Receive(bob, PacketTypes.CHAT).ReadString());
            // Alice's own echo was read earlier, so the next data she gets is Bob's line.
            Assert.Equal("bob: hi", Receive(alice, PacketTypes.CHAT).ReadString());
        }

        [Fact]
        public void MessagesBeforeTheConnectionRequestAreDropped()
        {
            NetClient stranger = new NetClient(new NetPeerConfiguration("game"));
            stranger.Start();
            NetOutgoingMessage hail = stranger.CreateMessage();
            // This hail starts with CHAT instead of CONNECTION_REQUEST. Opened still succeeds, so
            // the connection opens all the same.
            hail.Write((byte)PacketTypes.CHAT);
            hail.Write("let me in");
            stranger.Connect("127.0.0.1", _port, hail);
            Opened(stranger);

            // Sent as ordinary data, the request has the same fields a proper hail carries after
            // its type byte.
            Send(stranger, PacketTypes.CONNECTION_REQUEST, om => { om.Write(false); om.Write("stranger"); });
            Send(stranger, PacketTypes.CHAT, om => om.Write("hi"));
            // The first chat line that comes back is "stranger: hi", so "let me in" from the hail
            // was never echoed.
            Assert.Equal("stranger: hi", Receive(stranger, PacketTypes.CHAT).ReadString());
        }
    }
}
