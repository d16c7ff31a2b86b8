using System;
using System.Collections.Generic;

namespace Diagnostics.Model
{
    /// <summary>
    /// Everything known about one machine. It crosses WCF and snapshot files, so it and every type
    /// it holds serialise with the DataContractSerializer.
    /// </summary>
    public sealed class SystemDiagnostics
    {
        public SystemDiagnostics()
        {
            RawFiles = new Dictionary<string, byte[]>();
        }

        public SystemVideoWallDiagnostics VideoWall { get; set; }

        public SystemSoftwareDiagnostics Software { get; set; }

        public SystemHardwareDiagnostics Hardware { get; set; }

        public SystemDeviceTreeDiagnostics DeviceTree { get; set; }

        /// <summary>
        /// Entries per log name, newest first.
        /// </summary>
        public Dictionary<string, List<EventLogEntry>> EventLogs { get; set; }

        /// <summary>
        /// Files carried along by name, such as dumps and logs; names are plain file names.
        /// </summary>
        public Dictionary<string, byte[]> RawFiles { get; set; }

        /// <summary>
        /// One entry of an event log.
        /// </summary>
        public sealed class EventLogEntry
        {
            public DateTime DateTime { get; set; }

            public string EntryType { get; set; }

            public string Source { get; set; }

            public long InstanceId { get; set; }

            public string Message { get; set; }
        }
    }
}
