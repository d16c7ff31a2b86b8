using System.Collections.Generic;

namespace Diagnostics.Model.Classic.Snapshots
{
    /// <summary>
    /// A card of a classic snapshot: where it sits and the PCI ids of its functions.
    /// </summary>
    public sealed class ClassicCardSnapshot
    {
        public int ChassisIndex { get; set; }

        public int SlotIndex { get; set; }

        public List<int> DeviceIds { get; set; }

        public List<int> SubsystemDeviceIds { get; set; }
    }

    /// <summary>
    /// A file carried in a classic snapshot.
    /// </summary>
    public sealed class ClassicRawFile
    {
        public string Name { get; set; }

        public byte[] Content { get; set; }
    }
}
