/*
 * Builds the payload of a broadcast packet: a sender ID placed after a fixed destination field,
 * then a length-prefixed data block and a closing byte. PacketFactory reads this layout back at
 * fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    public class BroadcastPacket : CALCnetPacket
    {
        protected static byte[] BroadcastID = { 0x00, 0x00, 0x00, 0x00, 0x00 };
        protected static byte[] Header = { 0xFF, 0x89 };
        protected static byte Footer = 0x2A;

        public byte[] CalcID { get; protected set; }
        public byte[] Data { get; protected set; }

        public BroadcastPacket(ICollection<byte> calcID, ICollection<byte> data)
        {
            if (calcID.Count != 5)
            {
                throw new ArgumentException("calcID must be 5 bytes long");
            }
            CalcID = calcID.ToArray();
            Data = data.ToArray();

            Type = PacketType.Broadcast;

            List<byte> bytes = new List<byte>();
            bytes.AddRange(Header);
            bytes.AddRange(BroadcastID);
            bytes.AddRange(calcID);
            // After the 2-byte header and two 5-byte IDs, the length sits at offsets 12–13 and the
            // data starts at 14. A data count above 32767 wraps when it is cast to short.
            bytes.AddRange(((short)data.Count).GetBytes());
            bytes.AddRange(data);
            bytes.Add(Footer);

            Payload = bytes;
        }
    }
}
