using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// Remembers the hardware address last seen for each display address, so a display that is
    /// off can still be woken.
    /// </summary>
    public sealed class MacAddressCache
    {
        private readonly ConcurrentDictionary<IPAddress, PhysicalAddress> _addresses = new ConcurrentDictionary<IPAddress, PhysicalAddress>();

        public bool TryGetPhysicalAddress(IPAddress address, out PhysicalAddress macAddress)
        {
            return _addresses.TryGetValue(address, out macAddress);
        }

        /// <summary>
        /// A null address (not found) leaves the entry as it was.
        /// </summary>
        public void AddPhysicalAddress(IPAddress address, PhysicalAddress macAddress)
        {
            if (macAddress != null)
            {
                _addresses[address] = macAddress;
            }
        }
    }
}
