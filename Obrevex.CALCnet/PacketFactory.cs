/*
 * Turns a raw packet from CALCnet.GetData into the typed packet for its type code, reading fields
 * at the offsets the typed constructors write. Any failed check, and any unknown type, gives null
 * instead of a packet. The typed constructor then rebuilds the payload from the extracted fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    public static class PacketFactory
    {
        public static CALCnetPacket GetSpecificPacket(CALCnetPacket packet)
        {
            CALCnetPacket ret = null;
            byte[] temp = packet.Payload.ToArray();
            byte[] calcID, data;
            short length;
            switch (packet.Type)
            {
                case CALCnetPacket.PacketType.Broadcast:
                    if (temp.Length < 14)
                    {
                        break;
                    }
                    calcID = temp.SubArray(7, 5);
                    // BitConverter reads the length in the machine's byte order. The length must
                    // fit in the bytes after offset 14; bytes after the data, including the
                    // closing byte, are ignored.
                    length = BitConverter.ToInt16(temp, 12);
                    if (length < 0 || length > temp.Length - 14)
                    {
                        break;
                    }
                    data = temp.SubArray(14, length);
                    // The field at offsets 2–6 is dropped, and the constructor writes its own
                    // fixed ID back in its place.
                    ret = new BroadcastPacket(calcID, data);
                    break;
                case CALCnetPacket.PacketType.Calculator:
                    calcID = new byte[5];
                    // Accepts an even-length payload of at most 10 hex characters. A shorter one
                    // fills only the leading ID bytes; for example, 6 characters set three bytes
                    // and leave two at zero.
                    if (temp.Length > calcID.Length * 2 || temp.Length % 2 != 0)
                    {
                        break;
                    }
                    for (int i = 0; i < temp.Length; i += 2)
                    {
                        // byte.Parse throws FormatException on non-hex characters, and that
                        // exception is not caught here.
                        calcID[i / 2] = byte.Parse(Encoding.ASCII.GetString(temp, i, 2), NumberStyles.HexNumber);
                    }
                    ret = new CalcPacket(calcID);
                    break;
                case CALCnetPacket.PacketType.Directed:
                    if (temp.Length < 14)
                    {
                        break;
                    }
                    // The destination comes from offsets 2–6 and the sender from 7–11, the reverse
                    // of the constructor's argument order.
                    byte[] toCalcID = temp.SubArray(2, 5);
                    calcID = temp.SubArray(7, 5);
                    length = BitConverter.ToInt16(temp, 12);
                    if (length < 0 || length > temp.Length - 14)
                    {
                        break;
                    }
                    data = temp.SubArray(14, length);
                    ret = new DirectPacket(calcID, toCalcID, data);
                    break;
                case CALCnetPacket.PacketType.Join:
                    if (temp.Length < 1)
                    {
                        break;
                    }
                    byte hubLength = temp[0];
                    // Needs the length byte and the name bytes before the second length at
                    // hubLength + 1.
                    if (temp.Length < hubLength + 2)
                    {
                        break;
                    }
                    string hubName = Encoding.ASCII.GetString(temp.SubArray(1, hubLength));
                    // The second length follows the hub name with no gap, as JoinPacket writes it.
                    byte localLength = temp[hubLength + 1];
                    // For example, the payload {3,'a','b','c',2,'x','y'} has hubLength 3 and
                    // localLength 2 at index 4. That leaves 7 − 5 = 2 bytes, enough for the local
                    // name.
                    if (temp.Length - (hubLength + 2) < localLength)
                    {
                        break;
                    }
                    string localClient = Encoding.ASCII.GetString(temp.SubArray(hubLength + 2, localLength));
                    ret = new JoinPacket(hubName, localClient);
                    break;
                default:
                    ret = null;
                    break;
            }
            return ret;
        }
    }
}
