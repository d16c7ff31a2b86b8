// Stand-in for the vendor's decode (SQX) card inspector, which reads the vendor's decode driver
// and cannot be had here. Compiled into Diagnostics.exe, since it hands on the model's own network
// port records. It reports what a machine without the vendor's decode cards reports: no watermark
// and no network ports for any device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Diagnostics.Inspectors.DecodeCards
{
    public sealed class DecodeCardInspector
    {
        /// <summary>
        /// Rereads the driver's state.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// The watermark of the decode card on the PCI bus, or null.
        /// </summary>
        public DecodeCardWatermark GetWatermarkForDevice(int bus)
        {
            return null;
        }

        public IEnumerable<SqxNetworkPortDiagnostics> GetNetworkPortsForDevice(int bus)
        {
            return Enumerable.Empty<SqxNetworkPortDiagnostics>();
        }
    }

    /// <summary>
    /// What a decode card's watermark tells of it.
    /// </summary>
    public sealed class DecodeCardWatermark
    {
        public string DeviceIdentifier { get; set; }

        public Version FirmwareVersion { get; set; }

        public Version DriverVersion { get; set; }

        /// <summary>
        /// Percent.
        /// </summary>
        public int Load { get; set; }
    }
}
