using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Diagnostics.Model
{
    /// <summary>
    /// The diagnostics of a machine at one moment, with where and when they were taken.
    /// </summary>
    public sealed class SystemDiagnosticsSnapshot
    {
        public SnapshotMetadata MetaData { get; set; }

        public SystemDiagnostics Snapshot { get; set; }

        /// <summary>
        /// Who made a snapshot and when; the culture is that of the thread that makes the metadata,
        /// and it is kept through saving and loading.
        /// </summary>
        [DataContract]
        public sealed class SnapshotMetadata
        {
            [DataMember(Name = "SystemCulture")]
            private string _systemCultureName;

            public SnapshotMetadata(string createdWith, DateTime creationTime)
            {
                CreatedWith = createdWith;
                CreationTime = creationTime;
                SystemCulture = CultureInfo.CurrentUICulture;
            }

            [DataMember]
            public string CreatedWith { get; private set; }

            [DataMember]
            public DateTime CreationTime { get; private set; }

            public CultureInfo SystemCulture
            {
                get { return CultureInfo.GetCultureInfo(_systemCultureName); }
                set { _systemCultureName = value.Name; }
            }
        }
    }
}
