/*
 * Builds the top-level "Chassis" page. It creates one ChassisInformationPageViewModel per chassis
 * in the device tree and passes itself as their parent. Each system snapshot it receives is
 * forwarded to every child. The set of chassis is fixed at construction, so later snapshots update
 * the existing pages but never add or remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Navigation;

namespace Diagnostics.ViewModels.Pages
{
    public sealed class ChassisPageViewModel : DiagnosticsPageViewModel
    {

        public ChassisPageViewModel(SystemDiagnosticsViewModel systemDiagnosticsViewModel, MotherboardInformation motherboardInformation,
            SystemDeviceTreeDiagnostics deviceTreeDiagnostics) 
        {
            if (systemDiagnosticsViewModel == null)
            {
                throw new ArgumentNullException("systemDiagnosticsViewModel");
            }

            if (deviceTreeDiagnostics == null)
            {
                throw new ArgumentNullException("deviceTreeDiagnostics");
            }

            // The list is built once, in device tree order. Each child is given this page as its
            // parent.
            AllChassis = deviceTreeDiagnostics.Chassis.Select(
                diags =>
                    new ChassisInformationPageViewModel(systemDiagnosticsViewModel, this, motherboardInformation, diags))
                .ToList();
        }

        public override AlarmSource AlarmSource
        {
            get { return new AlarmSource(AlarmSourceType.Chassis); }
        }

        public override bool HasValidInformation
        {
            // False only when the device tree listed no chassis at construction.
            get { return AllChassis.Any(); }
        }

        public override IReadOnlyList<INavigatableViewModel> Children
        {
            get { return AllChassis; }
        }

        public override string NavigationName
        {
            get { return "Chassis"; }
        }

        public override string NavigationSubheading
        {
            // Produces text such as "(2 Chassis)", counting the pages created at construction.
            get { return string.Format("({0} Chassis)", AllChassis.Count); }
        }

        public List<ChassisInformationPageViewModel> AllChassis { get; }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            foreach (var chassisInformationPageViewModel in AllChassis)
            {
                // Each child looks up its own chassis by Index in the snapshot. A child whose
                // chassis is missing keeps its old values.
                chassisInformationPageViewModel.OnDiagnosticsUpdated(newDiagnostics);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
             // Each child is registered under an indexed name, "AllChassis0", "AllChassis1" and so
             // on, and collected in the group "AllChassis". With no chassis, the AllChassis field
             // itself is validated instead.
             if (AllChassis.Count != 0)
             {
                for (int i = 0; i < AllChassis.Count; ++i)
                {
                   AddValidatedChild("AllChassis" + i, AllChassis[i]);
                   AddToGroup("AllChassis", "AllChassis" + i);
                }
             }
             else
             {
                AddValidatedField("AllChassis");
             }
        }
    }
}
