/*
 * Runs a real Lidgren server and clients over loopback in one process to check the connection,
 * messaging and shutdown behaviour the game depends on. StartServer stores the port the server
 * bound in a shared field, and Connect dials that port, so each test must start its server before
 * connecting any client. Next polls a peer's queue until a message of any type arrives or five
 * seconds pass, so tests must read messages in the order they arrive. AssertStatus checks a
 * status-changed message against the connection's current status and against the status byte the
 * message carries.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Lidgren.Network;
using Xunit;

namespace SpaceGame.Tests
{
    public class LidgrenNetworkTests
    {
        /// <summary>
        /// Written by StartServer and read by Connect; it stays zero until a server has started.
        /// </summary>
        int _port;

        NetServer StartServer()
        {
            // Clients must use this same application identifier, and
            // ClientOfAnotherApplicationIsRefused depends on a different one being refused.
            NetPeerConfiguration config = new NetPeerConfiguration("game");
            NetServer server = new NetServer(config);
            server.Start();
            // With port 0 in the configuration, Start writes the port taken back into it.
            _port = config.Port;
            return server;
        }

        // Hails as the game's client does: packet type, own server or not, machine name.
        NetClient Connect(string appIdentifier = "game")
        {
            NetClient client = new NetClient(new NetPeerConfiguration(appIdentifier));
            client.Start();
            NetOutgoingMessage hail = client.CreateMessage();
            // The server-side test reads these three fields back in this exact order, so
            // reordering them here breaks it.
            hail.Write((byte)7);
            hail.Write(true);
            hail.Write("machine");
            // The hail reaches the server as a Data message right after its Connected status,
            // before anything the client sends later.
            client.Connect("127.0.0.1", _port, hail);
            return client;
        }

        static NetIncomingMessage Next(NetPeer peer)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Sleeping 5 ms between reads keeps the loop from spinning, and the 5000 ms limit
            // turns a lost message into a TimeoutException instead of a hung test.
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

        static void AssertStatus(NetIncomingMessage message, NetConnectionStatus status)
        {
            Assert.Equal(NetIncomingMessageType.StatusChanged, message.MessageType);
            // Checking both the live status and the carried byte fails the test if the connection
            // has already moved on to another status.
            Assert.Equal(status, message.SenderConnection.Status);
            Assert.Equal(status, (NetConnectionStatus)message.ReadByte());
        }

        [Fact]
        public void MessageOfEachTypeCrossesFromClientToServerInOrder()
        {
            NetServer server = StartServer();
            NetClient client = Connect();
            try
            {
                AssertStatus(Next(client), NetConnectionStatus.Connected);
                NetOutgoingMessage om = client.CreateMessage();
                om.Write((byte)200);
                om.Write(-123456);
                om.Write(1.5f);
                om.Write(-0.25f);
                om.Write(true);
                om.Write("héllo");
                om.Write(new byte[] { 1, 2, 3 });
                client.SendMessage(om, NetDeliveryMethod.UnreliableSequenced);

                // The server sees three messages in order: the Connected status, then the hail,
                // then the payload.
                NetIncomingMessage connected = Next(server);
                AssertStatus(connected, NetConnectionStatus.Connected);
                NetIncomingMessage hailIn = Next(server);
                Assert.Equal(NetIncomingMessageType.Data, hailIn.MessageType);
                Assert.Same(connected.SenderConnection, hailIn.SenderConnection);
                Assert.Equal(7, hailIn.ReadByte());
                Assert.True(hailIn.ReadBoolean());
                Assert.Equal("machine", hailIn.ReadString());

                NetIncomingMessage inmsg = Next(server);
                Assert.Equal(NetIncomingMessageType.Data, inmsg.MessageType);
                Assert.Same(connected.SenderConnection, inmsg.SenderConnection);
                Assert.Equal(200, inmsg.ReadByte());
                Assert.Equal(-123456, inmsg.ReadInt32());
                Assert.Equal(1.5f, inmsg.ReadFloat());
                Assert.Equal(-0.25f, inmsg.ReadSingle());
                Assert.True(inmsg.ReadBoolean());
                Assert.Equal("héllo", inmsg.ReadString());
                // The array was written without a length, so its length is taken from the bytes
                // that remain: with three written, this reads all three.
                Assert.Equal(new byte[] { 1, 2, 3 }, inmsg.ReadBytes(inmsg.LengthBytes - inmsg.PositionInBytes));
                // Confirms that no unread bits are left after the last field.
                Assert.Equal(inmsg.LengthBytes, inmsg.PositionInBytes);
            }
            finally
            {
                client.Shutdown("bye");
                server.Shutdown("bye");
            }
        }

        [Fact]
        public void ConnectingAndDisconnectingGiveStatusChangedOnBothSides()
        {
            NetServer server = StartServer();
            NetClient client = Connect();
            try
            {
                AssertStatus(Next(client), NetConnectionStatus.Connected);
                NetIncomingMessage connected = Next(server);
                AssertStatus(connected, NetConnectionStatus.Connected);
                Assert.Equal(new[] { connected.SenderConnection }, server.Connections);
                // The hail has to be consumed here so that the next server read after the
                // disconnect is the Disconnected status.
                Assert.Equal(NetIncomingMessageType.Data, Next(server).MessageType); // the hail

                client.Disconnect("SwitchingServers");
                AssertStatus(Next(client), NetConnectionStatus.Disconnected);
                NetIncomingMessage disconnected = Next(server);
                AssertStatus(disconnected, NetConnectionStatus.Disconnected);
                Assert.Same(connected.SenderConnection, disconnected.SenderConnection);
                // Once it reports the disconnect, the server no longer lists the connection.
                Assert.Empty(server.Connections);
            }
            finally
            {
                server.Shutdown("bye");
            }
        }

        [Fact]
        public void ServerSendsToEachConnectionAndItsShutdownDisconnectsThem()
        {
            NetServer server = StartServer();
            NetClient first = Connect();
            NetClient second = Connect();
            AssertStatus(Next(first), NetConnectionStatus.Connected);
            AssertStatus(Next(second), NetConnectionStatus.Connected);
            Assert.Equal(2, server.Connections.Count);

            NetOutgoingMessage om = server.CreateMessage();
            om.Write("chat");
            // A single call sends the message to every current connection on channel 0. With
            // reliable ordered delivery, each client receives it after its Connected status.
            server.SendMessage(om, server.Connections, NetDeliveryMethod.ReliableOrdered, 0);
            Assert.Equal("chat", Next(first).ReadString());
            Assert.Equal("chat", Next(second).ReadString());

            // The server disconnects each client as it shuts down, which is why this test has no
            // finally block.
            server.Shutdown("bye");
            AssertStatus(Next(first), NetConnectionStatus.Disconnected);
            AssertStatus(Next(second), NetConnectionStatus.Disconnected);
        }

        [Fact]
        public void ClientOfAnotherApplicationIsRefused()
        {
            NetServer server = StartServer();
            NetClient client = Connect("other");
            try
            {
                // A refused client goes straight to Disconnected and never reports Connected.
                AssertStatus(Next(client), NetConnectionStatus.Disconnected);
                // Nothing reaches the server's queue for the refused client, neither a status
                // change nor the hail.
                Assert.Null(server.ReadMessage());
                Assert.Empty(server.Connections);
            }
            finally
            {
                server.Shutdown("bye");
            }
        }
    }
}
