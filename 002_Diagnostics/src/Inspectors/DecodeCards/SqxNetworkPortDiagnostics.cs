using System.Net;

namespace Diagnostics.Inspectors.DecodeCards
{
    /// <summary>
    /// The IP configuration of one network port of an SQX card; a new instance is an empty port.
    /// </summary>
    public sealed class SqxNetworkPortDiagnostics
    {
        /// <summary>
        /// Null when the port is not configured.
        /// </summary>
        public string Type { get; set; }

        public IPAddress Address { get; set; }

        public IPAddress Netmask { get; set; }

        public IPAddress Gateway { get; set; }

        public IPAddress PrimaryDns { get; set; }

        public IPAddress AlternateDns { get; set; }

        /// <summary>
        /// The MAC address bytes, or null.
        /// </summary>
        public byte[] PhysicalAddress { get; set; }
    }
}
