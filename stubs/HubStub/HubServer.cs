// Stand-in for the hub server that CALCnet connects to, which can't be had here. It routes frames
// between the connections that joined the same hub, written from what CALCnet sends and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obrevex.CALCnet;
using Obrevex.Extensions;

namespace HubStub
{
    /// <summary>
    /// Stand-in hub on 127.0.0.1. Each message is [size low byte][size high byte][type][payload].
    /// A join (0x6A) puts the connection in a hub, a calculator message (0x63) gives it an ID, a
    /// broadcast (0x62) goes to every other connection of the hub, and a directed frame (0x66) to
    /// the connection of the hub that holds payload bytes 2 to 6 as its ID.
    /// </summary>
    public class HubServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<Connection> connections = new List<Connection>();

        public int Port { get; protected set; }

        /// <summary>
        /// Connections that have joined a hub and announced their ID.
        /// </summary>
        public int CalculatorCount
        {
            get { lock (connections) return connections.Count(c => c.Hub != null && c.CalcID != null); }
        }

        /// <summary>
        /// Starts listening on the port, or on a free one for 0.
        /// </summary>
        public HubServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var connection = new Connection { Socket = listener.AcceptSocket() };
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(Connection connection)
        {
            try
            {
                var stream = new NetworkStream(connection.Socket);
                var header = new byte[3];
                while (ReadFully(stream, header, 0))
                {
                    var message = new byte[3 + header[0] + (header[1] << 8)];
                    header.CopyTo(message, 0);
                    if (!ReadFully(stream, message, 3))
                    {
                        break;
                    }
                    Route(connection, message);
                }
            }
            catch (Exception)
            {
                // The connection was reset, closed by Stop, or sent a malformed message.
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(connection);
                }
                connection.Socket.Close();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int offset)
        {
            while (offset < buffer.Length)
            {
                int got = stream.Read(buffer, offset, buffer.Length - offset);
                if (got == 0)
                {
                    return false;
                }
                offset += got;
            }
            return true;
        }

        private void Route(Connection from, byte[] message)
        {
            lock (connections)
            {
                var sameHub = connections.Where(c => from.Hub != null && c.Hub == from.Hub);
                switch ((CALCnetPacket.PacketType)message[2])
                {
                    case CALCnetPacket.PacketType.Join:
                        from.Hub = Encoding.ASCII.GetString(message, 4, message[3]);
                        break;
                    case CALCnetPacket.PacketType.Calculator:
                        from.CalcID = Encoding.ASCII.GetString(message, 3, message.Length - 3).ToUpperInvariant();
                        break;
                    case CALCnetPacket.PacketType.Broadcast:
                        Send(message, sameHub.Where(c => c != from));
                        break;
                    case CALCnetPacket.PacketType.Directed:
                        string to = message.SubArray(5, 5).AsString();
                        Send(message, sameHub.Where(c => c.CalcID == to));
                        break;
                }
            }
        }

        private static void Send(byte[] message, IEnumerable<Connection> targets)
        {
            foreach (var target in targets)
            {
                try
                {
                    target.Socket.Send(message);
                }
                catch (Exception)
                {
                    // That connection is closing; its own thread removes it.
                }
            }
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.Socket.Close();
                }
            }
        }

        private class Connection
        {
            public Socket Socket;
            public string Hub;
            public string CalcID;
        }
    }
}
