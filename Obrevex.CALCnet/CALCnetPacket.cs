/*
 * Defines the raw packet: a type code, a payload and its size. On the wire it is framed as a
 * 2-byte size, a type byte and the payload. CalcPacket fills the payload with the calculator ID
 * written as hex text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    public class CALCnetPacket
    {
        public int Size { get; set; }
        public PacketType Type { get; set; }
        /// <summary>
        /// Assigning Payload resets Size to the list count, but changing the list in place leaves
        /// Size unchanged.
        /// </summary>
        public List<byte> Payload { get { return _payLoad; } set { _payLoad = value; Size = _payLoad.Count; } }
        protected List<byte> _payLoad;

        public CALCnetPacket()
        {
            _payLoad = new List<byte>();
        }

        public byte[] ToFormedPacket()
        {
            List<byte> bytes = new List<byte>();

            // Size is written low byte first. Only its low 16 bits are kept, so a 70000-byte
            // payload would be framed as 4464.
            bytes.Add((byte)(Size & 0xFF));
            bytes.Add((byte)((Size & 0xFF00) >> 8));
            bytes.Add((byte)Type);
            bytes.AddRange(_payLoad);

            return bytes.ToArray();
        }

        public override string ToString()
        {
            return Encoding.ASCII.GetString(_payLoad.ToArray());
        }

        public enum PacketType
        {
            Calculator = 0x63,
            Broadcast = 0x62,
            Directed = 0x66,
            Join = 0x6A
        };
    }

    class CalcPacket : CALCnetPacket
    {
        public byte[] CalcID { get; protected set; }

        public CalcPacket(ICollection<byte> calcID)
        {
            if (calcID.Count != 5)
            {
                throw new ArgumentException("calcID must be 5 bytes long");
            }

            CalcID = calcID.ToArray();

            Type = PacketType.Calculator;

            List<byte> payLoad = new List<byte>();

            foreach (byte curByte in calcID)
            {
                // Each ID byte becomes the two characters of its uppercase hex text, e.g. 0x3F
                // gives '3' then 'F'. Five ID bytes therefore yield a 10-byte payload.
                byte nibbleHigh = curByte.ToString("X2").ToByteArray()[0];
                byte nibbleLow = curByte.ToString("X2").ToByteArray()[1];
                payLoad.Add(nibbleHigh);
                payLoad.Add(nibbleLow);
            }

            Payload = payLoad;
        }
    }
}
