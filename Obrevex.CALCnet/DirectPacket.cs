/*
 * Builds the payload of a packet addressed to one calculator: a 2-byte header, the destination ID,
 * the sender ID, a 2-byte data length, the data and a closing byte. It differs from
 * BroadcastPacket only in putting the destination where that class puts its fixed ID field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    public class DirectPacket : CALCnetPacket
    {
        public byte[] CalcID { get; protected set; }
        public byte[] ToID { get; protected set; }
        public byte[] Data { get; protected set; }

        protected static byte[] Header = { 0xFF, 0x89 };
        protected static byte Footer = 0x2A;

        public DirectPacket(ICollection<byte> calcID, ICollection<byte> toID, ICollection<byte> data)
        {
            if (calcID.Count != 5)
            {
                throw new ArgumentException("calcID must be 5 bytes long");
            }
            if (toID.Count != 5)
            {
                throw new ArgumentException("toID must be 5 bytes long");
            }
            CalcID = calcID.ToArray();
            Data = data.ToArray();
            ToID = toID.ToArray();

            Type = PacketType.Directed;

            List<byte> bytes = new List<byte>();
            bytes.AddRange(Header);
            bytes.AddRange(toID);
            bytes.AddRange(calcID);
            // The length lands at offsets 12–13 and the data at 14, the offsets PacketFactory
            // reads. For example, 3 data bytes give an 18-byte payload.
            bytes.AddRange(((short)data.Count).GetBytes());
            bytes.AddRange(data);
            bytes.Add(Footer);

            Payload = bytes;
        }
    }
}
