using System;

namespace Diagnostics.Model.Snapshots
{
    /// <summary>
    /// A stored snapshot file.
    /// </summary>
    public sealed class SnapshotDescriptor
    {
        public SnapshotDescriptor(string fileName, DateTime creationDate)
        {
            FileName = fileName;
            CreationDate = creationDate;
        }

        /// <summary>
        /// The full path of the file.
        /// </summary>
        public string FileName { get; }

        public DateTime CreationDate { get; }
    }
}
