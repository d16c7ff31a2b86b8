// Stand-in for the vendor's PCI inspector, which reads the PCI bus through the vendor's driver and
// cannot be had here. Compiled into Diagnostics.exe, since it hands on the model's own PCI tree
// record (PciTreeNode). It reports what a machine without the vendor's cards reports: an empty
// tree. The environment variable DIAGNOSTICS_PCI_TREE_FILE may name an XML file of the tree
// (an XmlSerializer document of List<PciTreeNode>); a file that cannot be read fails the
// inspection, as the driver does when it cannot reach the bus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Diagnostics.Inspectors.Pci
{
    public sealed class PciInspector
    {
        public const string TreeFileVariable = "DIAGNOSTICS_PCI_TREE_FILE";

        /// <summary>
        /// Reads the PCI tree, roots first.
        /// </summary>
        public List<PciTreeNode> GetDeviceTree()
        {
            var fileName = Environment.GetEnvironmentVariable(TreeFileVariable);
            if (string.IsNullOrEmpty(fileName))
                return new List<PciTreeNode>();

            using (var file = File.OpenRead(fileName))
            {
                return (List<PciTreeNode>)new XmlSerializer(typeof(List<PciTreeNode>)).Deserialize(file);
            }
        }

        /// <summary>
        /// Every PCI function of the tree.
        /// </summary>
        public List<PciEntry> GetAllEntries()
        {
            return Flatten(GetDeviceTree()).Select(node => node.Entry).ToList();
        }

        private static IEnumerable<PciTreeNode> Flatten(IEnumerable<PciTreeNode> nodes)
        {
            return (nodes ?? Enumerable.Empty<PciTreeNode>()).SelectMany(node => new[] { node }.Concat(Flatten(node.Children)));
        }
    }
}
