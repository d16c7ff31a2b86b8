using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Shared.Model.SnapshotComparison;

namespace Diagnostics.Model.Snapshots
{
    /// <summary>
    /// Compares the hardware configuration of two machines: which chassis there are and which card
    /// sits in each slot.
    /// </summary>
    public sealed class SnapshotComparer
    {
        public SnapshotComparisonReport CompareSnapshots(SystemDiagnostics current, SystemDiagnostics stored)
        {
            if (current == null) throw new ArgumentNullException(nameof(current));
            if (stored == null) throw new ArgumentNullException(nameof(stored));

            var currentHardware = DescribeHardware(current.DeviceTree);
            var storedHardware = DescribeHardware(stored.DeviceTree);

            var changes = new List<SnapshotHardwareChange>();
            foreach (var location in storedHardware.Keys.Union(currentHardware.Keys))
            {
                string storedName, currentName;
                storedHardware.TryGetValue(location, out storedName);
                currentHardware.TryGetValue(location, out currentName);
                if (storedName != currentName)
                {
                    changes.Add(new SnapshotHardwareChange
                    {
                        Location = location,
                        StoredHardware = storedName,
                        CurrentHardware = currentName
                    });
                }
            }

            return new SnapshotComparisonReport { HardwareChanges = changes };
        }

        /// <summary>
        /// Names each chassis and card by where it is. The lists are copied first, since the live
        /// diagnostics may change while this runs.
        /// </summary>
        private static Dictionary<string, string> DescribeHardware(SystemDeviceTreeDiagnostics deviceTree)
        {
            var hardware = new Dictionary<string, string>();
            if (deviceTree == null)
                return hardware;

            foreach (var chassis in deviceTree.Chassis.ToList())
            {
                hardware[string.Format("Chassis {0}", chassis.Index + 1)] = chassis.Name;
            }
            foreach (var card in deviceTree.Cards.ToList())
            {
                hardware[string.Format("Chassis {0}, slot {1}", card.Chassis.Index + 1, card.SlotIndex)] = card.CardName;
            }
            return hardware;
        }
    }
}
