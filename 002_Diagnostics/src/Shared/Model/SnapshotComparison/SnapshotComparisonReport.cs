using System;
using System.Collections.Generic;

namespace Diagnostics.Shared.Model.SnapshotComparison
{
    /// <summary>
    /// What changed in the hardware between a stored snapshot and now, or why the comparison failed.
    /// </summary>
    public sealed class SnapshotComparisonReport
    {
        public List<SnapshotHardwareChange> HardwareChanges { get; set; }

        public Exception Failure { get; set; }

        public bool HasDifferences
        {
            get { return HardwareChanges != null && HardwareChanges.Count > 0; }
        }
    }

    /// <summary>
    /// A place whose hardware differs; a null name means nothing is there.
    /// </summary>
    public sealed class SnapshotHardwareChange
    {
        public string Location { get; set; }

        public string StoredHardware { get; set; }

        public string CurrentHardware { get; set; }
    }
}
