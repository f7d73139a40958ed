/*
 * Builds the join request: the hub name, then the local client name, each preceded by one length
 * byte. PacketFactory parses them back in the same order.
 */
using System;
using System.Collections.Generic;
using Obrevex.Extensions;

namespace Obrevex.CALCnet
{
    class JoinPacket : CALCnetPacket
    {
        public string HubName { get { return _hubName; } protected set { _hubName = value; } }
        public string LocalClient { get { return _localClient; } protected set { _localClient = value; } }
        private string _hubName = "";
        private string _localClient = "";

        public JoinPacket(string hubName, string localClient)
        {
            Type = PacketType.Join;
            HubName = hubName;
            LocalClient = localClient;
            List<byte> payload = new List<byte>();
            // The length byte is the character count cast to byte, so a name longer than 255
            // characters wraps.
            payload.Add((byte)HubName.Length);
            payload.AddRange(HubName.ToByteArray());
            payload.Add((byte)LocalClient.Length);
            payload.AddRange(LocalClient.ToByteArray());
            Payload = payload;
        }
    }
}
