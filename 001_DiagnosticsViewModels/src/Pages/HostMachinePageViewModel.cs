using System;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.ViewModels.Components;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page containing general information about the host machine: its chassis and
    /// its computer.
    /// </summary>
    public sealed class HostMachinePageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Creates the page from the first chassis' back panel information, which is null when the
        /// device tree has no chassis or the back panel is unknown, and the machine diagnostics.
        /// </summary>
        public HostMachinePageViewModel(BackplaneInformationModel chassisInformation, SystemHardwareDiagnostics.MachineDiagnostics machineDiagnostics)
        {
            if (machineDiagnostics == null)
            {
                throw new ArgumentNullException("machineDiagnostics");
            }

            ChassisInformation = chassisInformation;
            Machine = new MachineDiagnosticsViewModel(machineDiagnostics);
            Motherboard = machineDiagnostics.Motherboard;
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // The main window finds this page as overview report 1.
                return new AlarmSource(AlarmSourceType.Category, 1);
            }
        }

        public override bool HasValidInformation { get { return true; } }

        public override string NavigationName { get { return "Host Machine"; } }

        /// <summary>
        /// For example, "(EX6)"; empty when the chassis is unknown.
        /// </summary>
        public override string NavigationSubheading { get { return ChassisInformation == null ? string.Empty : string.Format("({0})", ChassisInformation.Name); } }

        public BackplaneInformationModel ChassisInformation { get; }

        public MachineDiagnosticsViewModel Machine { get; }

        public MotherboardInformation Motherboard { get; }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            Machine.OnDiagnosticsUpdated(newDiagnostics.Hardware.Machine);
        }

        protected override void SetupValidationRulesOverride()
        {
            AddValidatedField("ChassisInformation");
            AddValidatedField("Motherboard");
            AddValidatedChild("Machine", Machine);
        }
    }
}
