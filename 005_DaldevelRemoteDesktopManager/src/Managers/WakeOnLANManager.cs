using System.Net;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Wakes a computer up by sending it a Wake-on-LAN magic packet over UDP.
    /// </summary>
    public static class WakeOnLANManager
    {
        /// <summary>
        /// The magic packet is six 0xFF bytes followed by the MAC address sixteen times.
        /// </summary>
        public static void SendMagicPacket(SendMagicPacketParameters parameters)
        {
            var packet = new byte[6 + 16 * parameters.MacAddress.Length];
            for (var i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }

            for (var i = 0; i < 16; i++)
            {
                parameters.MacAddress.CopyTo(packet, 6 + i * parameters.MacAddress.Length);
            }

            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(packet, packet.Length, new IPEndPoint(parameters.BroadcastIPAddress, parameters.Port));
            }
        }

        public class SendMagicPacketParameters
        {
            public IPAddress BroadcastIPAddress { get; set; }

            public byte[] MacAddress { get; set; }

            public int Port { get; set; }
        }
    }
}
