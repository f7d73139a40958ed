/*
 * Holds one TCP connection to a hub. Connect joins the named hub and announces the calculator ID.
 * After that, SendBroadcast and SendDirect wrap data in typed packets, and SendPacket writes their
 * framed bytes. GetData reads one framed packet back as a plain CALCnetPacket, which PacketFactory
 * can turn into a typed one. Every send and receive goes through the single Gcn socket, and only
 * Connect connects it, so Connect must succeed before the other calls are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Diagnostics;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    /// <summary>
    /// TCP client for one hub connection; each reconnect closes the socket and opens a new one.
    /// </summary>
    public class CALCnet
    {
        public string HubName { get; protected set; }

        public string LocalName { get; protected set; }

        public string Server { get; protected set; }

        public int Port { get; protected set; }

        /// <summary>
        /// Must be five bytes. The packet constructors throw ArgumentException on any other length,
        /// so a wrong size only shows up at Connect or at the first send.
        /// </summary>
        public byte[] CalcID { get; protected set; }

        private Socket Gcn { get; set; }

        public CALCnet(string hubName, string localName, string server, int port, ICollection<byte> calcID)
        {
            HubName = hubName;
            LocalName = localName;
            Server = server;
            Port = port;
            CalcID = calcID.ToArray();
            
            Gcn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Reconnecting first closes the old socket and opens a new one. The join must go before
        /// the calculator ID announcement. Returns false when either could not be sent.
        /// </summary>
        public bool Connect()
        {
            if (Gcn.Connected)
            {
                Gcn.Close();
                Gcn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
            Gcn.Connect(Server, Port);
            // The && stops after a failed join, so the ID packet is never sent without a
            // successful join before it.
            return SendPacket(new JoinPacket(HubName, LocalName)) && SendPacket(new CalcPacket(CalcID));
        }

        public bool SendPacket(CALCnetPacket packet)
        {
            byte[] toSend = packet.ToFormedPacket();

            // Logs "<" for outgoing, then the type, the size, a 12-hour time and the payload in
            // hex; the 3-byte frame header is not printed.
            Debug.Write(string.Format("< [{2}] {0} {1} ", packet.Type, packet.Size, DateTime.Now.ToString("hh:mm:ss")));
            foreach (byte b in packet.Payload)
            {
                Debug.Write(string.Format("{0:X2}", b));
            }
            Debug.WriteLine("");

            int sent = 0;
            int totalSent = 0;
            do
            {
                try
                {
                    // Send may take fewer bytes than asked, so each call starts at totalSent. A
                    // socket exception or a zero count returns false, possibly after part of the
                    // packet was already written.
                    sent = Gcn.Send(toSend, totalSent, toSend.Length - totalSent, SocketFlags.None);
                }
                catch
                {
                    return false;
                }
                if (sent == 0)
                {
                    return false;
                }
                totalSent += sent;
            }
            while (totalSent < toSend.Length);
            return true;
        }

        public bool SendBroadcast(ICollection<byte> data)
        {
            BroadcastPacket packet = new BroadcastPacket(CalcID, data);
            return SendPacket(packet);
        }

        public bool SendDirect(ICollection<byte> toCalcID, ICollection<byte> data)
        {
            DirectPacket packet = new DirectPacket(CalcID, toCalcID, data);
            return SendPacket(packet);
        }

        public CALCnetPacket GetData()
        {
            CALCnetPacket temp = new CALCnetPacket();
            byte[] buffer = new byte[3];
            try
            {
                // The header can arrive in pieces, so this reads until all 3 bytes are in.
                int headerGot = 0;
                do
                {
                    int part = Gcn.Receive(buffer, headerGot, 3 - headerGot, SocketFlags.Partial);
                    if (part == 0)
                    {
                        return null;
                    }
                    headerGot += part;
                }
                while (headerGot < 3);
            }
            catch
            {
                return null;
            }
            // Bytes 0–1 give the payload length and byte 2 the type code. A code not in PacketType
            // still casts here and later falls to the default case in PacketFactory.
            temp.Size = buffer.ToUShort(0, !BitConverter.IsLittleEndian);
            temp.Type = (CALCnetPacket.PacketType)buffer[2];
            buffer = new byte[temp.Size];

            int got = 0;
            int totalGot = 0;
            do
            {
                // This overload writes at the start of buffer every time, so each chunk is copied
                // out right away. Socket errors during the body read are not caught here and reach
                // the caller.
                got = Gcn.Receive(buffer, temp.Size - totalGot, SocketFlags.Partial);
                if (got == 0)
                {
                    return null;
                }
                // AddRange bypasses the Payload setter, so Size keeps the length taken from the
                // header.
                temp.Payload.AddRange(buffer.Take(got));
                totalGot += got;
            }
            while (totalGot < temp.Size);

            Debug.Write(string.Format("> [{2}] {0} {1} ", temp.Type, temp.Size, DateTime.Now.ToString("hh:mm:ss")));
            foreach (byte b in temp.Payload)
            {
                Debug.Write(string.Format("{0:X2}", b));
            }
            Debug.WriteLine("");

            return temp;
        }

        /// <summary>
        /// Draws five random bytes. All five are redrawn while the first byte is 0x04 or 0x0A.
        /// </summary>
        public static byte[] RandomCalcID()
        {
            Random randGen = new Random();
            byte[] buffer = new byte[5];
            do
            {
                randGen.NextBytes(buffer);
            } while (buffer[0] == 0x04 || buffer[0] == 0x0A);
            return buffer;
        }
    }
}
