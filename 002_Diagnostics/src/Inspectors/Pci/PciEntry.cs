using System.Collections.Generic;

namespace Diagnostics.Inspectors.Pci
{
    public sealed class PciAddress
    {
        public int Bus { get; set; }

        public int Device { get; set; }

        public int Function { get; set; }
    }

    /// <summary>
    /// One PCI function and its identifiers.
    /// </summary>
    public sealed class PciEntry
    {
        public PciAddress Address { get; set; }

        public int VendorId { get; set; }

        public int DeviceId { get; set; }

        public int SubsystemVendorId { get; set; }

        public int SubsystemDeviceId { get; set; }
    }

    /// <summary>
    /// The Plug and Play record of a device's driver (Win32_PnPEntity and Win32_PnPSignedDriver).
    /// </summary>
    public sealed class PciDeviceDriver
    {
        /// <summary>
        /// The PnP instance id, such as PCI\VEN_10DE&amp;DEV_1234&amp;SUBSYS_0401DADA&amp;....
        /// </summary>
        public string DeviceId { get; set; }

        public int? ConfigManagerErrorCode { get; set; }

        public string DriverVersion { get; set; }
    }

    /// <summary>
    /// A node of the PCI tree: a function, its driver if known, and the functions behind it when
    /// it is a bridge.
    /// </summary>
    public sealed class PciTreeNode
    {
        public PciEntry Entry { get; set; }

        public PciDeviceDriver DeviceDriver { get; set; }

        public List<PciTreeNode> Children { get; set; }
    }
}
