using System.Collections.Generic;
using Diagnostics.Inspectors.Pci;
using Diagnostics.Shared.Model;

namespace Diagnostics.Model
{
    public sealed class SystemHardwareDiagnostics
    {
        public MachineDiagnostics Machine { get; set; }

        /// <summary>
        /// The PCI tree as the inspector read it, roots first.
        /// </summary>
        public List<PciTreeNode> RawDeviceTree { get; set; }

        public sealed class MachineDiagnostics
        {
            public string ComputerName { get; set; }

            public long MemoryInBytes { get; set; }

            public string[] Processors { get; set; }

            public string SystemSerialNumber { get; set; }

            public string MotherboardSerialNumber { get; set; }

            public MotherboardInformation Motherboard { get; set; }
        }
    }
}
