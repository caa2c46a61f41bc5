/*
 * Checks the inventory item type table and round trips of items through a Lidgren message and an
 * SQLite table, then a few item uses on a bare PlayerEntity. Loopback connects a client to a
 * server on this machine and returns what the server reads for each sent message, so a test writes
 * items with NetworkSerializeInventoryItem and reads them back in the same order. OneOfEachItem
 * builds one item of every type that has a class, and AssertSameItem compares the fields the round
 * trips must keep. The class belongs to the shared started-game collection, so xUnit runs it
 * serially with that collection's other members.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Entities;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.Network;
using SpaceGame.Particles;
using Xunit;

namespace SpaceGame.Tests
{
    [Collection(StartedGameCollection.Name)]
    public class ItemTests
    {
        /// <summary>
        /// Carries one message from a client to a server over the loopback, as the game sends them.
        /// </summary>
        sealed class Loopback : IDisposable
        {
            readonly NetServer _server;
            readonly NetClient _client;

            public Loopback()
            {
                // Both peers use the same application identifier; Lidgren connects only peers
                // whose identifiers match.
                NetPeerConfiguration config = new NetPeerConfiguration("game");
                _server = new NetServer(config);
                _server.Start();
                _client = new NetClient(new NetPeerConfiguration("game"));
                _client.Start();
                NetOutgoingMessage hail = _client.CreateMessage();
                hail.Write((byte)7);
                // The one-byte hail travels with the connection request, which is why the
                // constructor reads it off the server's queue below.
                _client.Connect("127.0.0.1", config.Port, hail);
                // These three reads drain the connection messages in the order they arrive, so
                // Send's read gets the data message rather than one of them.
                Next(_client);  // connected
                Next(_server);  // connected
                Next(_server);  // the hail
            }

            public NetIncomingMessage Send(Action<NetOutgoingMessage> write)
            {
                NetOutgoingMessage om = _client.CreateMessage();
                write(om);
                // ReliableOrdered on channel 0 delivers the message whole and in order. Send
                // returns the server's next queued message, which is expected to be this one.
                _client.SendMessage(om, NetDeliveryMethod.ReliableOrdered, 0);
                return Next(_server);
            }

            static NetIncomingMessage Next(NetPeer peer)
            {
                // Polls every 5 ms for up to 5 s, then throws TimeoutException, so a lost message
                // fails the test instead of hanging it.
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 5000)
                {
                    NetIncomingMessage message = peer.ReadMessage();
                    if (message != null)
                    {
                        return message;
                    }
                    Thread.Sleep(5);
                }
                throw new TimeoutException("No message arrived");
            }

            public void Dispose()
            {
                _client.Shutdown("bye");
                _server.Shutdown("bye");
            }
        }

        [Fact]
        public void TypesWithoutAClassGiveNoItem()
        {
            // NULL, CRYSTAL_POTION by its ID, and an ID outside the enum (-5) all give null
            // instead of an item.
            Assert.Null(InventoryItemHandler.GetNewItemByItemType(InventoryItemType.NULL));
            Assert.Null(InventoryItemHandler.GetNewItemByItemTypeID((int)InventoryItemType.CRYSTAL_POTION));
            Assert.Null(InventoryItemHandler.GetNewItemByItemTypeID(-5));
        }

        [Fact]
        public void NoItemCrossesTheNetworkAsNoItem()
        {
            using (Loopback loopback = new Loopback())
            {
                NetIncomingMessage inmsg = loopback.Send(om =>
                {
                    InventoryItemHandler.NetworkSerializeInventoryItem(om, null);
                    om.Write(42);
                });
                // A null item is written with 42 after it. Reading back null and then 42 shows the
                // null marker uses exactly the bytes it wrote.
                Assert.Null(InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg));
                Assert.Equal(42, inmsg.ReadInt32());
            }
        }

        [Fact]
        public void TypeIDsKeepTheValuesTheEnumCommentsGive()
        {
            // Pins these numbers, since GetNewItemByItemTypeID builds items from the plain int.
            Assert.Equal(2009, (int)InventoryItemType.RAW_RED_MEAT);
            Assert.Equal(2035, (int)InventoryItemType.WOOL_BOLT);
            Assert.Equal(10017, (int)InventoryItemType.TECH_COMM_PANEL);
            Assert.Equal(10024, (int)InventoryItemType.TECH_WALL_DISPLAY_FRAME);
            Assert.Equal(1529, (int)InventoryItemType.SHIRT_BROWN_LEATHER_JACKET);
            Assert.Equal(16006, (int)InventoryItemType.HACKED_TURRET_STEEL);
        }

        /// <summary>
        /// Every type that has a class, made fresh and given a position, id and stack.
        /// </summary>
        static List<InventoryItem> OneOfEachItem()
        {
            List<InventoryItem> items = new List<InventoryItem>();
            int id = 1;
            // Enum.GetValues walks every type, and types for which GetNewItemByItemType returns
            // null are skipped.
            foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
            {
                InventoryItem item = InventoryItemHandler.GetNewItemByItemType(itemType);
                if (item == null)
                {
                    continue;
                }
                // Each new item must report the type it was made for.
                Assert.Equal(itemType, item.NewInventoryItemType);
                // Block items get dirt tile data first, since AssertSameItem compares their
                // TileData.ID.
                if (item is BlockItem)
                {
                    ((BlockItem)item).SetTileDataByID((int)TileType.TILE_DIRT);
                }
                // Ids start at 1 and rise by one. X and Y read id after the increment, so the
                // first item gets ItemID 1, X 102 and Y 202.
                item.ItemID = id++;
                item.X = 100 + id;
                item.Y = 200 + id;
                item.LocalX = 3;
                item.LocalY = 4;
                item.Amount = 2;
                items.Add(item);
            }
            return items;
        }

        static void AssertSameItem(InventoryItem expected, InventoryItem actual)
        {
            Assert.NotNull(actual);
            // Checks the runtime class as well as the type field, so a type that deserializes into
            // the wrong class fails.
            Assert.Equal(expected.GetType(), actual.GetType());
            Assert.Equal(expected.NewInventoryItemType, actual.NewInventoryItemType);
            Assert.Equal(expected.ItemID, actual.ItemID);
            Assert.Equal(expected.X, actual.X);
            Assert.Equal(expected.Y, actual.Y);
            Assert.Equal(expected.LocalX, actual.LocalX);
            Assert.Equal(expected.LocalY, actual.LocalY);
            Assert.Equal(expected.Amount, actual.Amount);
            if (expected is BlockItem)
            {
                Assert.Equal(((BlockItem)expected).TileData.ID, ((BlockItem)actual).TileData.ID);
            }
        }

        [Fact]
        public void EachItemComesBackEqualFromTheNetwork()
        {
            List<InventoryItem> items = OneOfEachItem();
            // More than 200 items shows the enum walk found classes, so the round trip is not
            // passing on a near-empty list.
            Assert.True(items.Count > 200);
            using (Loopback loopback = new Loopback())
            {
                NetIncomingMessage inmsg = loopback.Send(om =>
                {
                    // All items go into one message back to back, so each deserialize must consume
                    // exactly its own bytes for the next one to read correctly.
                    foreach (InventoryItem item in items)
                    {
                        InventoryItemHandler.NetworkSerializeInventoryItem(om, item);
                    }
                });
                foreach (InventoryItem item in items)
                {
                    AssertSameItem(item, InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg));
                }
                // The read position must end at the message length, so no item leaves bytes
                // unread.
                Assert.Equal(inmsg.LengthBytes, inmsg.PositionInBytes);
            }
        }

        [Fact]
        public void ABagComesBackFromTheNetworkWithWhatItHolds()
        {
            Entities.Items.Containers.Bag bag = new Entities.Items.Containers.Bag();
            FlareGunShell shells = new FlareGunShell();
            shells.Amount = 5;
            bag.GetContainerUI().AddItemClean(shells);
            using (Loopback loopback = new Loopback())
            {
                NetIncomingMessage inmsg = loopback.Send(om => InventoryItemHandler.NetworkSerializeInventoryItem(om, bag));
                InventoryItem copy = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);
                // Assert.Single requires the copy's container to hold exactly one item, the shell
                // stack, with its amount kept.
                InventoryItem held = Assert.Single(((Entities.Items.Containers.Bag)copy).GetContainerUI().Contents);
                Assert.IsType<FlareGunShell>(held);
                Assert.Equal(5, held.Amount);
            }
        }

        [Fact]
        public void EachItemComesBackEqualFromTheDatabase()
        {
            // A new file name per run, so runs never share a database.
            string path = Path.Combine(Path.GetTempPath(), "items-" + Guid.NewGuid() + ".db");
            try
            {
                // Run on the fresh path first, so the file is ready for the inserts into
                // inventoryItems below.
                IOHandler.VerifyAndUpdateMapDB(path);
                List<InventoryItem> items = OneOfEachItem();
                Chunk chunk = new Chunk(null, 0, 0);
                chunk.MapId = 1;
                chunk.ChunkId = 2;
                using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + path))
                {
                    cn.Open();
                    foreach (InventoryItem item in items)
                    {
                        item.CurChunk = chunk;
                        item.SerializeInsert(cn, -1, "inventoryItems");
                    }
                    SQLiteCommand cmd = cn.CreateCommand();
                    // Ordered by ItemID, which OneOfEachItem assigns in list order from 1, so rows
                    // come back in insertion order.
                    cmd.CommandText = "SELECT * FROM inventoryItems ORDER BY ItemID;";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        foreach (InventoryItem item in items)
                        {
                            Assert.True(reader.Read(), "no row for " + item.NewInventoryItemType);
                            AssertSameItem(item, InventoryItemHandler.DeSerializeInventoryItemDB(reader));
                        }
                        // No extra rows, so each item was stored once.
                        Assert.False(reader.Read());
                    }
                }
            }
            finally
            {
                // Clears System.Data.SQLite's connection pool so that no pooled connection still
                // holds the file when it is deleted.
                SQLiteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        static PlayerEntity PlayerHolding(params InventoryItem[] items)
        {
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            foreach (InventoryItem item in items)
            {
                player.GetInventory().AddItemClean(item);
            }
            return player;
        }

        [Fact]
        public void AReloadLoadsTheClipFromTheInventoryAndAShotEmptiesIt()
        {
            FlareGunShell shells = new FlareGunShell();
            shells.Amount = 3;
            PlayerEntity player = PlayerHolding(shells);
            FlareGun gun = new FlareGun();
            gun.CurPlayerEntity = player;

            // A new gun starts with an empty clip. GetAmmoRemaining counts the matching shells in
            // the holder's inventory, three here.
            Assert.Equal(0, gun.AmmoInClip);
            Assert.Equal(3, gun.GetAmmoRemaining(InventoryItemType.FLARE_GUN_SHELL));

            // The flare gun holds one shell: a reload moves exactly one out of the inventory.
            gun.ReloadEnd();
            Assert.Equal(1, gun.AmmoInClip);
            Assert.Equal(2, gun.GetAmmoRemaining(InventoryItemType.FLARE_GUN_SHELL));

            // A full clip takes nothing more.
            gun.ReloadEnd();
            Assert.Equal(1, gun.AmmoInClip);
            Assert.Equal(2, gun.GetAmmoRemaining(InventoryItemType.FLARE_GUN_SHELL));

            // Shells of another type do not load.
            gun.AmmoInClip = 0;
            // With the clip emptied and the gun set to an ammo type the inventory holds none of, a
            // reload has nothing to take.
            gun.SetAmmo(InventoryItemType.EAT_IT_FLARE_SHELL);
            gun.ReloadEnd();
            Assert.Equal(0, gun.AmmoInClip);
        }

        [Fact]
        public void EatingTakesOneFromTheStackAndTheLastOneIsGone()
        {
            PlayerEntity player = PlayerHolding();
            FoodRation ration = new FoodRation();
            ration.Amount = 2;

            // Each Use takes one from the stack, so 2 becomes 1 and the ration stays alive.
            ration.Use(player);
            Assert.Equal(2 - 1, ration.Amount);
            Assert.False(ration.IsDead);

            // Using the last one marks the ration dead.
            ration.Use(player);
            Assert.True(ration.IsDead);
        }

        [Fact]
        public void DrinkingABlastPotionKillsTheDrinker()
        {
            // The game's state caches the blast's effect when it loads, and only the host's
            // running server deals damage.
            ParticleHandler.CleanUp();
            ParticleHandler.CacheParticleEffect("ParticleEffects/explosion_potion", 1);
            Server server = new Server();
            server.Start(0);
            // The started game's global server is replaced with this one, which the potion's
            // damage goes through.
            global::SpaceGame.SpaceGame._server = server;
            PlayerEntity player = PlayerHolding();
            BlastPotion potion = new BlastPotion();
            potion.CurPlayerEntity = player;

            potion.PlayHoldAnimation();
            // One 16 ms frame at one second of total time, reused for every update.
            GameTime frame = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(16));
            // The primary attack starts the drink; it takes effect part way through the animation.
            potion.PrimaryAttackUpdate(frame, player);
            // Up to 500 frames, 8 s of game time, stopping as soon as health reaches zero.
            for (int i = 0; i < 500 && player.Health > 0; i++)
            {
                potion.Update(frame, null, player);
            }
            // Stopped before the asserts, so the server is shut down whether or not they pass.
            server.Stop();

            Assert.True(player.Health <= 0);
            // The blast is expected to leave the player headless as well as dead.
            Assert.True(player._missingHead);
        }
    }
}
