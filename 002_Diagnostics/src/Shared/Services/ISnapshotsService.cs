using System.Collections.Generic;
using Diagnostics.Model;
using Diagnostics.Model.Snapshots;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Keeps the snapshots stored on this machine.
    /// </summary>
    public interface ISnapshotsService
    {
        /// <summary>
        /// Stores the current state as a new snapshot.
        /// </summary>
        void StoreCurrentSnapshot();

        List<SnapshotDescriptor> GetSnapshotDescriptions();

        SystemDiagnosticsSnapshot GetSnapshot(SnapshotDescriptor descriptor);

        void DeleteSnapshot(SnapshotDescriptor descriptor);
    }
}
