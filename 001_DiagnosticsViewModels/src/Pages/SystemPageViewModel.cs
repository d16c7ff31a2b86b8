/*
 * Builds the system overview page from operating system, machine and driver diagnostics, plus
 * optional snapshot metadata. Each part is wrapped in its own child view model, which later
 * snapshots update and which validation registers as a child. The two serial numbers are copied
 * once at construction and validated as a grouped pair.
 */
using System;
using Diagnostics.ViewModels.Components;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page containing information about the system.
    /// </summary>
    public sealed class SystemPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// The three diagnostics are required and throw ArgumentNullException when null;
        /// snapshotMetadata may be omitted, leaving SnapshotMetadata null.
        /// </summary>
        public SystemPageViewModel(SystemSoftwareDiagnostics.OperatingSystemDiagnostics osDiagnostics, SystemHardwareDiagnostics.MachineDiagnostics machineDiagnostics, SystemSoftwareDiagnostics.DriverDiagnostics driverDiagnostics, SystemDiagnosticsSnapshot.SnapshotMetadata snapshotMetadata = null)
        {
            if (osDiagnostics == null)
            {
                throw new ArgumentNullException("osDiagnostics");
            }

            if (machineDiagnostics == null)
            {
                throw new ArgumentNullException("machineDiagnostics");
            }

            if (driverDiagnostics == null)
            {
                throw new ArgumentNullException("driverDiagnostics");
            }

            OperatingSystem = new OperatingSystemDiagnosticsViewModel(osDiagnostics);
            Machine = new MachineDiagnosticsViewModel(machineDiagnostics);
            // Unlike the other two, the driver view model also receives this page.
            Driver = new DriverDiagnosticsViewModel(this, driverDiagnostics);

            if (snapshotMetadata != null)
            {
                SnapshotMetadata = new SnapshotMetadataViewModel(snapshotMetadata);
            }

            // Read once here; OnDiagnosticsUpdated never refreshes them.
            SystemSerialNumber = machineDiagnostics.SystemSerialNumber;
            MotherboardSerialNumber = machineDiagnostics.MotherboardSerialNumber;
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // There are no alarms for the system pane.
                return new AlarmSource(AlarmSourceType.Category, 0);
            }
        }

        public override bool HasValidInformation { get { return true; } }
      
        public override string NavigationName { get { return "System Overview"; } }

        public OperatingSystemDiagnosticsViewModel OperatingSystem { get; }

        public MachineDiagnosticsViewModel Machine { get; }

        public DriverDiagnosticsViewModel Driver { get; }

        public SnapshotMetadataViewModel SnapshotMetadata { get; }

        /// <summary>
        /// True when at least one serial number is non-empty; it is false when both are null or
        /// empty.
        /// </summary>
        public bool HasValidSerialNumbers { get { return !string.IsNullOrEmpty(SystemSerialNumber) || !string.IsNullOrEmpty(MotherboardSerialNumber); } }

        public string SystemSerialNumber { get; }

        public string MotherboardSerialNumber { get; }

        /// <summary>
        /// Forwards each section to its child view model; snapshot metadata and serial numbers keep
        /// their construction values.
        /// </summary>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            OperatingSystem.OnDiagnosticsUpdated(newDiagnostics.Software.OperatingSystem);
            Machine.OnDiagnosticsUpdated(newDiagnostics.Hardware.Machine);
            Driver.OnDiagnosticsUpdated(newDiagnostics.Software.Driver);
        }

        protected override void SetupValidationRulesOverride()
        {
            AddValidatedChild("OperatingSystem", OperatingSystem);
            AddValidatedChild("Machine", Machine);
            AddValidatedChild("Driver", Driver);

            // Registered only when metadata was supplied, matching the null check in the
            // constructor.
            if (SnapshotMetadata != null)
            {
                AddValidatedChild("SnapshotMetadata", SnapshotMetadata);
            }

            AddValidatedField("SystemSerialNumber");
            AddValidatedField("MotherboardSerialNumber");
            AddToGroup("SerialNumbers", new[] { "SystemSerialNumber", "MotherboardSerialNumber" });
        }
    }
}
