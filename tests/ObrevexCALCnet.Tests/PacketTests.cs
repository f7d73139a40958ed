/*
 * Checks the packet classes without a network. It pins the exact payload bytes that
 * BroadcastPacket and DirectPacket build and the framed form sent on the wire. It also checks that
 * PacketFactory decodes each type from such payloads and gives null for truncated, overlong or
 * unknown input, and that IDs other than five bytes are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrevex.CALCnet;
using Xunit;

namespace ObrevexCALCnet.Tests
{
    /// <summary>
    /// Building, framing and decoding packets.
    /// </summary>
    public class PacketTests
    {
        private static readonly byte[] From = { 1, 2, 3, 0x0A, 0x0B };
        private static readonly byte[] To = { 6, 7, 8, 9, 0xFF };
        private static readonly byte[] Data = { 0x68, 0x69 };

        private static CALCnetPacket Received(CALCnetPacket.PacketType type, IEnumerable<byte> payload)
        {
            // Builds a packet as if it had been read from the wire, with only its type and payload
            // set.
            return new CALCnetPacket { Type = type, Payload = payload.ToList() };
        }

        [Fact]
        public void DataPacketsGiveTheirPayloadAndFrame()
        {
            var broadcast = new BroadcastPacket(From, Data);
            // Layout: two leading bytes, five bytes for the destination (zeros in a broadcast),
            // the five-byte sender ID, the data length low byte first (2, 0), the data, and a
            // trailing byte, 17 bytes in all.
            Assert.Equal(new byte[] { 0xFF, 0x89, 0, 0, 0, 0, 0, 1, 2, 3, 0x0A, 0x0B, 2, 0, 0x68, 0x69, 0x2A },
                broadcast.Payload);
            // The frame puts the payload size first, low byte first (17, 0), then the type byte,
            // 0x62 for a broadcast and 0x66 for a directed packet.
            Assert.Equal(new byte[] { 17, 0, 0x62 }.Concat(broadcast.Payload), broadcast.ToFormedPacket());

            var direct = new DirectPacket(From, To, Data);
            Assert.Equal(new byte[] { 0xFF, 0x89, 6, 7, 8, 9, 0xFF, 1, 2, 3, 0x0A, 0x0B, 2, 0, 0x68, 0x69, 0x2A },
                direct.Payload);
            Assert.Equal(new byte[] { 17, 0, 0x66 }.Concat(direct.Payload), direct.ToFormedPacket());

            var text = Received(CALCnetPacket.PacketType.Broadcast, "hi".Select(c => (byte)c));
            // ToString gives the payload back as text.
            Assert.Equal("hi", text.ToString());
        }

        [Fact]
        public void EachTypeDecodesFromWhatItsClassWrites()
        {
            var broadcast = (BroadcastPacket)PacketFactory.GetSpecificPacket(
                Received(CALCnetPacket.PacketType.Broadcast, new BroadcastPacket(From, Data).Payload));
            Assert.Equal(From, broadcast.CalcID);
            Assert.Equal(Data, broadcast.Data);

            var direct = (DirectPacket)PacketFactory.GetSpecificPacket(
                Received(CALCnetPacket.PacketType.Directed, new DirectPacket(From, To, Data).Payload));
            Assert.Equal(From, direct.CalcID);
            Assert.Equal(To, direct.ToID);
            Assert.Equal(Data, direct.Data);

            // The payload holds two fields, each a length byte followed by that many bytes.
            byte[] join = { 3, 0x6C, 0x61, 0x62, 3, 0x61, 0x6E, 0x6E };
            var joined = PacketFactory.GetSpecificPacket(Received(CALCnetPacket.PacketType.Join, join));
            Assert.Equal(CALCnetPacket.PacketType.Join, joined.Type);
            Assert.Equal(join, joined.Payload);

            // A calculator payload is an ID written as ten hex characters.
            byte[] calc = "0102030A0B".Select(c => (byte)c).ToArray();
            var calculator = PacketFactory.GetSpecificPacket(Received(CALCnetPacket.PacketType.Calculator, calc));
            Assert.Equal(CALCnetPacket.PacketType.Calculator, calculator.Type);
            Assert.Equal(calc, calculator.Payload);
        }

        [Fact]
        public void MalformedOrUnknownPacketsDecodeToNull()
        {
            byte[] broadcast = new BroadcastPacket(From, Data).Payload.ToArray();
            byte[] tooLong = (byte[])broadcast.Clone();
            // Index 12 is the data-length low byte; raising it to 4 claims more data than the two
            // bytes present.
            tooLong[12] = 4;

            // Cut right after the first length byte, so the data-length field is incomplete.
            Assert.Null(PacketFactory.GetSpecificPacket(
                Received(CALCnetPacket.PacketType.Broadcast, broadcast.Take(13))));
            Assert.Null(PacketFactory.GetSpecificPacket(Received(CALCnetPacket.PacketType.Broadcast, tooLong)));
            Assert.Null(PacketFactory.GetSpecificPacket(Received(CALCnetPacket.PacketType.Directed, tooLong)));
            // The second field claims 4 bytes but only 3 follow it.
            Assert.Null(PacketFactory.GetSpecificPacket(
                Received(CALCnetPacket.PacketType.Join, new byte[] { 3, 0x6C, 0x61, 0x62, 4, 0x61, 0x6E, 0x6E })));
            // Nine hex characters are one short of a five-byte ID.
            Assert.Null(PacketFactory.GetSpecificPacket(
                Received(CALCnetPacket.PacketType.Calculator, "0102030A0".Select(c => (byte)c))));
            // 0x70 is no known type, so even a valid payload gives null.
            Assert.Null(PacketFactory.GetSpecificPacket(Received((CALCnetPacket.PacketType)0x70, broadcast)));
        }

        [Fact]
        public void IdsThatAreNotFiveBytesThrow()
        {
            // Each ID, sender or destination, must be exactly five bytes long, or the constructor
            // throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new BroadcastPacket(new byte[4], Data));
            Assert.Throws<ArgumentException>(() => new DirectPacket(new byte[6], To, Data));
            Assert.Throws<ArgumentException>(() => new DirectPacket(From, new byte[4], Data));
        }
    }
}
