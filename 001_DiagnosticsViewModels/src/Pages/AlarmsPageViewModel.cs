using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page that displays information regarding active alarms.
    /// </summary>
    public sealed class AlarmsPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Creates an instance of the <see cref="AlarmsPageViewModel"/> class.
        /// </summary>
        public AlarmsPageViewModel()
        {
            ActiveAlarms = new ObservableCollection<Alarm>();
            // The default view is shared by every binding to this collection. For an
            // ObservableCollection, WPF supplies a ListCollectionView, which the cast relies on.
            ActiveAlarmsView = (ListCollectionView) CollectionViewSource.GetDefaultView(ActiveAlarms);

            // Alarms are grouped by rule and ordered with the highest status first.
            ActiveAlarmsView.GroupDescriptions.Add(new PropertyGroupDescription("ValidationRule"));
            ActiveAlarmsView.SortDescriptions.Add(new SortDescription("ValidationStatus", ListSortDirection.Descending));
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // There are no alarms for the alarms page.
                return new AlarmSource(AlarmSourceType.Category, 4);
            }
        }

        public override bool HasValidInformation { get { return true; } }

        public override string NavigationName { get { return "Alarms"; } }

        public ObservableCollection<Alarm> ActiveAlarms { get; }

        public ListCollectionView ActiveAlarmsView { get; }

        public override void OnAlarmsProcessed(IReadOnlyDictionary<AlarmSource, IReadOnlyList<Alarm>> alarms)
        {
            // Display order comes from the sort description, not from the order in which the
            // dictionary is enumerated.
            var flattenedAll = alarms.SelectMany(kv => kv.Value).ToList();

            // Clear all alarm entries, and add the new set.
            ActiveAlarms.Clear();

            foreach (var entry in flattenedAll)
            {
                ActiveAlarms.Add(entry);
            }

            // Re-applies grouping and sorting to the rebuilt list.
            ActiveAlarmsView.Refresh();
        }
    }
}
