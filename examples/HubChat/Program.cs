/*
 * Joins a CALCnet hub under a freshly drawn random ID and prints that ID, then relays console
 * lines. A background thread prints each incoming broadcast or direct packet, while the main
 * thread sends one packet per input line until input ends.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Obrevex.CALCnet;
using Obrevex.Extensions;

namespace HubChat
{
    /// <summary>
    /// Example: HubChat &lt;server&gt; &lt;port&gt; &lt;hub&gt; &lt;name&gt;. Each line of standard input is
    /// broadcast to the hub, or sent directly when it starts with a 10-digit hex ID and a space.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            byte[] calcID = CALCnet.RandomCalcID();
            Console.WriteLine("my ID: " + calcID.AsString());
            // The server and port come from the first two arguments and the hub and user names
            // from the last two, so the constructor takes them in a different order from the
            // command line.
            var net = new CALCnet(args[2], args[3], args[0], int.Parse(args[1]), calcID);
            net.Connect();
            new Thread(() => Receive(net)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Example: "0102030A0B hi" matches, so the first ten characters pack into the
                // five-byte ID {01,02,03,0A,0B} and the text from index 11 is sent; any other
                // line, such as one with only nine hex digits, is broadcast.
                if (Regex.IsMatch(line, "^[0-9A-Fa-f]{10} "))
                {
                    net.SendDirect(line.Substring(0, 10).ToPackedByteArray(), line.Substring(11).ToByteArray());
                }
                else
                {
                    net.SendBroadcast(line.ToByteArray());
                }
            }
        }

        private static void Receive(CALCnet net)
        {
            CALCnetPacket packet;
            // GetData returns null once the connection has closed, which ends this background
            // thread; packets that GetSpecificPacket can't decode, or of other types, fall through
            // both branches and are skipped.
            while ((packet = net.GetData()) != null)
            {
                CALCnetPacket specific = PacketFactory.GetSpecificPacket(packet);
                if (specific is BroadcastPacket broadcast)
                {
                    Console.WriteLine("broadcast from {0}: {1}", broadcast.CalcID.AsString(), broadcast.Data.ToAsciiString());
                }
                else if (specific is DirectPacket direct)
                {
                    Console.WriteLine("direct from {0}: {1}", direct.CalcID.AsString(), direct.Data.ToAsciiString());
                }
            }
        }
    }
}
