using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HubStub;
using Obrevex.CALCnet;
using Xunit;

namespace ObrevexCALCnet.Tests
{
    /// <summary>
    /// CALCnet against the hub stand-in on a free 127.0.0.1 port. A frame that
    /// must not arrive is shown missing by a later frame that arrives first.
    /// </summary>
    public class CALCnetTests : IDisposable
    {
        private readonly HubServer hub = new HubServer(0);
        /// <summary>
        /// Counts the clients joined in this test; xUnit makes a new instance for each test, so
        /// counting from zero matches this hub's CalculatorCount.
        /// </summary>
        private int joined;

        public void Dispose()
        {
            hub.Dispose();
        }

        private CALCnet Join(string hubName, byte id)
        {
            // The ID is the given byte followed by 0, 0, 0, 0x0C, so clients in one test differ
            // only in their first byte.
            var client = new CALCnet(hubName, "client" + id, "127.0.0.1", hub.Port, new byte[] { id, 0, 0, 0, 0x0C });
            client.Connect();
            int count = ++joined;
            // Waits up to ten seconds until the hub holds this client's hub and ID; without it, a
            // frame could be routed before its receiver is in the hub.
            Assert.True(SpinWait.SpinUntil(() => hub.CalculatorCount == count, 10000));
            return client;
        }

        private static DirectPacket ReceiveDirect(CALCnet client)
        {
            var packet = client.GetData();
            Assert.Equal(CALCnetPacket.PacketType.Directed, packet.Type);
            return (DirectPacket)PacketFactory.GetSpecificPacket(packet);
        }

        [Fact]
        public void BroadcastReachesTheSameHubOnly()
        {
            CALCnet sender = Join("lab", 1);
            CALCnet mate = Join("lab", 2);
            CALCnet other = Join("hall", 3);
            CALCnet otherMate = Join("hall", 4);

            Assert.True(sender.SendBroadcast(new byte[] { 0x68, 0x69 }));
            var packet = mate.GetData();
            Assert.Equal(CALCnetPacket.PacketType.Broadcast, packet.Type);
            // 17 is the payload length: two leading bytes, five zero bytes, the five-byte sender
            // ID, a two-byte length, the two data bytes and one trailing byte.
            Assert.Equal(17, packet.Size);
            Assert.Equal(new BroadcastPacket(sender.CalcID, new byte[] { 0x68, 0x69 }).Payload, packet.Payload);
            var broadcast = (BroadcastPacket)PacketFactory.GetSpecificPacket(packet);
            Assert.Equal(sender.CalcID, broadcast.CalcID);
            Assert.Equal(new byte[] { 0x68, 0x69 }, broadcast.Data);

            // mate has already received sender's broadcast, so the hub routed it before this one;
            // had it also gone to the hall hub, it would be other's first frame instead of
            // otherMate's.
            Assert.True(otherMate.SendBroadcast(new byte[] { 0x2B }));
            var first = (BroadcastPacket)PacketFactory.GetSpecificPacket(other.GetData());
            Assert.Equal(otherMate.CalcID, first.CalcID);
        }

        [Fact]
        public void DirectReachesOnlyTheHolderOfTheID()
        {
            CALCnet sender = Join("lab", 1);
            CALCnet target = Join("lab", 2);
            CALCnet third = Join("lab", 3);

            Assert.True(sender.SendDirect(target.CalcID, new byte[] { 0x31 }));
            var direct = ReceiveDirect(target);
            Assert.Equal(sender.CalcID, direct.CalcID);
            Assert.Equal(target.CalcID, direct.ToID);
            Assert.Equal(new byte[] { 0x31 }, direct.Data);

            // third's first frame being 0x32 shows the earlier direct frame to target never
            // reached it.
            Assert.True(sender.SendDirect(third.CalcID, new byte[] { 0x32 }));
            Assert.Equal(new byte[] { 0x32 }, ReceiveDirect(third).Data);
            // An ID of four bytes is refused with ArgumentException instead of being sent.
            Assert.Throws<ArgumentException>(() => sender.SendDirect(new byte[4], new byte[] { 0x33 }));
        }

        [Fact]
        public void ConnectAgainReconnects()
        {
            CALCnet client = Join("lab", 1);
            CALCnet mate = Join("lab", 2);

            // Calls Connect on an already connected client; the exchanges below show both
            // directions still work afterwards.
            client.Connect();
            Assert.True(client.SendDirect(mate.CalcID, new byte[] { 0x31 }));
            Assert.Equal(client.CalcID, ReceiveDirect(mate).CalcID);
            Assert.True(mate.SendDirect(client.CalcID, new byte[] { 0x32 }));
            Assert.Equal(new byte[] { 0x32 }, ReceiveDirect(client).Data);
        }

        [Fact]
        public void GetDataIsNullOnceTheHubHasClosed()
        {
            CALCnet client = Join("lab", 1);
            // Disposing closes every socket the hub holds; the class's Dispose runs it again after
            // the test.
            hub.Dispose();
            Assert.Null(client.GetData());
        }

        [Fact]
        public void GetDataReadsAHeaderThatArrivesInPieces()
        {
            // A bare listener plays the hub so the test decides exactly how the bytes are split on
            // the wire.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new CALCnet("lab", "client1", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, new byte[5]);
            client.Connect();
            using (Socket server = listener.AcceptSocket())
            {
                // NoDelay makes the lone first byte go out at once instead of being held back to
                // join the rest.
                server.NoDelay = true;
                // First only the size low byte, 2; after 200 ms the size high byte, the broadcast
                // type 0x62 and the two payload bytes, so GetData must wait for the rest of the
                // three-byte header.
                server.Send(new byte[] { 2 });
                new Thread(() =>
                {
                    Thread.Sleep(200);
                    server.Send(new byte[] { 0, 0x62, 0x68, 0x69 });
                }).Start();
                var packet = client.GetData();
                Assert.Equal(CALCnetPacket.PacketType.Broadcast, packet.Type);
                Assert.Equal(new byte[] { 0x68, 0x69 }, packet.Payload);
            }
            listener.Stop();
        }

        [Fact]
        public void RandomCalcIDAvoidsReservedFirstBytes()
        {
            // Each of 2000 draws must be five bytes long and must not start with 0x04 or 0x0A.
            for (int i = 0; i < 2000; i++)
            {
                byte[] id = CALCnet.RandomCalcID();
                Assert.Equal(5, id.Length);
                Assert.NotEqual(0x04, id[0]);
                Assert.NotEqual(0x0A, id[0]);
            }
        }
    }
}
