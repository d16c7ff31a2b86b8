using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Model.Classic.Snapshots;
using Diagnostics.Providers;
using Diagnostics.Shared.Services;

namespace Diagnostics.Model.Classic
{
    /// <summary>
    /// The older, flat snapshot layout of .snp files (an XmlSerializer document): when and where it
    /// was made, the machine and its operating system as text, and each card as its place and PCI
    /// ids, with no saved displays.
    /// </summary>
    public sealed class ClassicDiagnosticsSnapshot
    {
        public string CreatedWith { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// The culture name, such as "en-GB".
        /// </summary>
        public string Culture { get; set; }

        public string ComputerName { get; set; }

        public string OperatingSystem { get; set; }

        public List<ClassicCardSnapshot> Cards { get; set; }

        public List<ClassicRawFile> RawFiles { get; set; }

        /// <summary>
        /// Converts to the current model, identifying the cards through the hardware catalogue; a
        /// card the catalogue does not know is left out.
        /// </summary>
        public SystemDiagnosticsSnapshot ToNewFormat(IHardwareInformationService hardwareInformationService)
        {
            if (hardwareInformationService == null) throw new ArgumentNullException(nameof(hardwareInformationService));

            var metaData = new SystemDiagnosticsSnapshot.SnapshotMetadata(CreatedWith, CreationTime);
            if (Culture != null)
                metaData.SystemCulture = CultureInfo.GetCultureInfo(Culture);

            var diagnostics = new SystemDiagnostics
            {
                VideoWall = new SystemVideoWallDiagnostics
                {
                    DesktopSnapshot = new byte[0],
                    VirtualViews = new List<VirtualView>(),
                    GenlockEntries = new List<GenlockEntry>()
                },
                Software = new SystemSoftwareDiagnostics
                {
                    OperatingSystem = new SystemSoftwareDiagnostics.OperatingSystemDiagnostics { Name = OperatingSystem },
                    Driver = new SystemSoftwareDiagnostics.DriverDiagnostics(),
                    InstalledApplications = new List<SystemSoftwareDiagnostics.InstalledApplicationInformation>()
                },
                Hardware = new SystemHardwareDiagnostics
                {
                    Machine = new SystemHardwareDiagnostics.MachineDiagnostics { ComputerName = ComputerName }
                },
                DeviceTree = new SystemDeviceTreeDiagnostics(),
                EventLogs = new Dictionary<string, List<SystemDiagnostics.EventLogEntry>>()
            };

            foreach (var classicCard in Cards ?? new List<ClassicCardSnapshot>())
            {
                var chassis = diagnostics.DeviceTree.Chassis.Find(c => c.Index == classicCard.ChassisIndex);
                if (chassis == null)
                {
                    chassis = new ChassisDiagnostics { Index = classicCard.ChassisIndex, Name = string.Format("Chassis {0}", classicCard.ChassisIndex + 1) };
                    diagnostics.DeviceTree.Chassis.Add(chassis);
                }

                var card = DeviceTreeProvider.IdentifyCard(classicCard.DeviceIds ?? new List<int>(), classicCard.SubsystemDeviceIds ?? new List<int>(), hardwareInformationService);
                if (card == null)
                    continue;

                card.Chassis = chassis;
                card.SlotIndex = classicCard.SlotIndex;
                // The file recorded no driver status; 0 (running) raises no driver error it never had.
                card.DriverStatusCode = 0;
                diagnostics.DeviceTree.Cards.Add(card);
            }
            diagnostics.DeviceTree.Chassis.Sort((a, b) => a.Index.CompareTo(b.Index));

            foreach (var rawFile in RawFiles ?? new List<ClassicRawFile>())
                diagnostics.RawFiles[rawFile.Name] = rawFile.Content;

            return new SystemDiagnosticsSnapshot { MetaData = metaData, Snapshot = diagnostics };
        }
    }
}
