using System;
using System.Collections.Generic;

namespace Diagnostics.Model
{
    public sealed class SystemSoftwareDiagnostics
    {
        public OperatingSystemDiagnostics OperatingSystem { get; set; }

        public DriverDiagnostics Driver { get; set; }

        /// <summary>
        /// Null when the update history could not be read.
        /// </summary>
        public List<WindowsUpdateEntry> WindowsUpdates { get; set; }

        public List<InstalledApplicationInformation> InstalledApplications { get; set; }

        public sealed class OperatingSystemDiagnostics
        {
            public string Name { get; set; }

            public Version Version { get; set; }

            public string Architecture { get; set; }
        }

        /// <summary>
        /// Versions of the drivers and of the driver installation, and the OEM that installed them.
        /// </summary>
        public sealed class DriverDiagnostics
        {
            public string Oem { get; set; }

            public Version DriverInstallVersion { get; set; }

            public Version DisplayDriverVersion { get; set; }

            public Version VisionVersion { get; set; }

            public Version SqxVersion { get; set; }
        }

        public sealed class WindowsUpdateEntry
        {
            public string Title { get; set; }

            public DateTime Date { get; set; }

            public string Result { get; set; }
        }

        public sealed class InstalledApplicationInformation
        {
            public string Name { get; set; }

            public string Publisher { get; set; }

            public string Version { get; set; }

            public DateTime? InstallDate { get; set; }
        }
    }
}
