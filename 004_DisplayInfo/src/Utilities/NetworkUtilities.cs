using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// Name resolution, hardware address lookup and Wake-on-LAN.
    /// </summary>
    public static class NetworkUtilities
    {
        /// <summary>
        /// Returns the address itself for an address literal, else the first IPv4 address the
        /// name resolves to (or the first address of any family).
        /// </summary>
        public static IPAddress GetIpFromHost(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }

            var addresses = Dns.GetHostAddresses(host);
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();
        }

        /// <summary>
        /// Returns the hardware address of this machine's interface holding the address, else asks
        /// ARP; null when it cannot be found.
        /// </summary>
        public static PhysicalAddress GetMacAddress(IPAddress address)
        {
            var localInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                i => i.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(address)));
            if (localInterface != null)
            {
                return localInterface.GetPhysicalAddress();
            }

            var macAddress = new byte[6];
            var length = (uint)macAddress.Length;
            if (SendARP(BitConverter.ToInt32(address.GetAddressBytes(), 0), 0, macAddress, ref length) != 0)
            {
                return null;
            }

            return new PhysicalAddress(macAddress.Take((int)length).ToArray());
        }

        /// <summary>
        /// The environment variable that names another "address:port" for the magic packet.
        /// </summary>
        public const string WakeOnLanEndPointVariable = "DISPLAYINFO_WAKEONLAN_ENDPOINT";

        /// <summary>
        /// Broadcasts the magic packet (6 x 0xFF, then the address 16 times) to UDP port 9, or sends
        /// it where <see cref="WakeOnLanEndPointVariable"/> says.
        /// </summary>
        public static void SendWakeOnLan(PhysicalAddress macAddress)
        {
            var endPoint = Environment.GetEnvironmentVariable(WakeOnLanEndPointVariable)?.Split(':');
            var address = macAddress.GetAddressBytes();
            var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(address, 16).SelectMany(b => b)).ToArray();
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(packet, packet.Length, endPoint == null
                    ? new IPEndPoint(IPAddress.Broadcast, 9)
                    : new IPEndPoint(IPAddress.Parse(endPoint[0]), int.Parse(endPoint[1])));
            }
        }

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int destinationIp, int sourceIp, byte[] macAddress, ref uint length);
    }
}
