using System.Collections.Generic;
using System.Collections.ObjectModel;
using Diagnostics.ViewModels.Components;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page containing information regarding software and updates.
    /// </summary>
    public sealed class SoftwareAndUpdatesPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Creates an instance of the <see cref="SoftwareAndUpdatesPageViewModel"/> class with the specified
        /// collection of Windows Updates.
        /// </summary>
        /// <param name="updateHistory">
        ///  The list of Windows Update entries installed on the system.
        /// </param>
        /// <param name="installedApplications">
        ///  The list of all installed applications on the system.
        /// </param>
        public SoftwareAndUpdatesPageViewModel(List<SystemSoftwareDiagnostics.WindowsUpdateEntry> updateHistory, List<SystemSoftwareDiagnostics.InstalledApplicationInformation> installedApplications)
        {
            // Null inputs become empty lists, so both collections are never null and
            // HasValidInformation is simply false.
            if (updateHistory == null)
            {
                updateHistory = new List<SystemSoftwareDiagnostics.WindowsUpdateEntry>();
            }

            if (installedApplications == null)
            {
                installedApplications = new List<SystemSoftwareDiagnostics.InstalledApplicationInformation>();
            }

            // The collections copy the lists, so later changes to the caller's lists do not reach
            // the page.
            WindowsUpdateEntries = new ObservableCollection<SystemSoftwareDiagnostics.WindowsUpdateEntry>(updateHistory);
            InstalledApplications = new ObservableCollection<SystemSoftwareDiagnostics.InstalledApplicationInformation>(installedApplications);
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // There are no alarms for the software pane.
                return new AlarmSource(AlarmSourceType.Category);
            }
        }

        public override bool HasValidInformation { get { return WindowsUpdateEntries.Count != 0 || InstalledApplications.Count != 0; } }

        public override string NavigationName { get { return "Software and Updates"; } }

        public ObservableCollection<SystemSoftwareDiagnostics.WindowsUpdateEntry> WindowsUpdateEntries { get; }

        public ObservableCollection<SystemSoftwareDiagnostics.InstalledApplicationInformation> InstalledApplications { get; }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            // A snapshot without update data keeps the current list and raises no notification.
            if (newDiagnostics.Software.WindowsUpdates == null)
            {
                return;
            }

            // The list is rebuilt only when the number of entries changes. InstalledApplications
            // is never refreshed after construction.
            if (newDiagnostics.Software.WindowsUpdates.Count != WindowsUpdateEntries.Count)
            {
                WindowsUpdateEntries.Clear();
                foreach (var entry in newDiagnostics.Software.WindowsUpdates)
                {
                    WindowsUpdateEntries.Add(entry);
                }
            }

            // Raised on every update that carries update data, whether or not the list was
            // rebuilt.
            OnNamedPropertyChanged("HasValidInformation");
        }

        protected override void SetupValidationRulesOverride()
        {
            AddValidatedField("WindowsUpdateEntries");
            AddValidatedField("InstalledApplications");
        }
    }
}
