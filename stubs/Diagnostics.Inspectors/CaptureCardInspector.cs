// Stand-in for the vendor's capture-card inspector, which reads the vendor's capture driver and
// cannot be had here. Compiled into Diagnostics.exe, since it hands on the model's own input
// records. It reports what a machine without the vendor's capture cards reports: no watermark and
// no inputs for any device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Diagnostics.Inspectors.CaptureCards
{
    public sealed class CaptureCardInspector
    {
        /// <summary>
        /// Rereads the driver's state.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// The watermark of the capture card on the PCI bus, or null.
        /// </summary>
        public CaptureCardWatermark GetWatermarkForDevice(int bus)
        {
            return null;
        }

        public IEnumerable<InputDiagnostics> GetInputsForDevice(int bus)
        {
            return Enumerable.Empty<InputDiagnostics>();
        }
    }

    /// <summary>
    /// What a capture card's watermark tells of it.
    /// </summary>
    public sealed class CaptureCardWatermark
    {
        public string DeviceIdentifier { get; set; }

        public string Serial { get; set; }

        public Version SoftVhdl { get; set; }

        public Version HardVhdl { get; set; }

        public Version FirmwareVersion { get; set; }

        public Version DriverVersion { get; set; }

        public string JumperLink { get; set; }
    }
}
