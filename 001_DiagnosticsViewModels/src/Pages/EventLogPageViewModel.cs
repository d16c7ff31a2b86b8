namespace Diagnostics.ViewModels.Pages {
    using Diagnostics.Model;
    using static Diagnostics.Model.SystemDiagnostics;
    using Diagnostics.Sdk.Alarms;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Page view model which displays the system event logs.
    /// </summary>
    public sealed class EventLogPageViewModel : DiagnosticsPageViewModel {
        /// <summary>
        /// The maximum number of log entries that can be stored for this tab
        /// </summary>
        private const int MAX_EVENT_LOG_ENTRIES = 500;

        private EventLogEntry _selectedLogEntry;

        /// <summary>
        /// Throws on a null dictionary. A null entry list for a key would fail when the collection
        /// is copied.
        /// </summary>
        public EventLogPageViewModel( Dictionary<string, List<EventLogEntry>> eventLogs ) {
            if ( eventLogs == null ) {
                throw new ArgumentNullException( nameof( eventLogs ) );
            }

            // Create our event log collections based on the event logs we are given
            EventLogs = new Dictionary<string, ObservableCollection<EventLogEntry>>();
            foreach ( var kv in eventLogs ) {
                // Each list is copied into its own observable collection, so later inserts and
                // removals do not touch the caller's lists. No 500-entry limit is applied here, so
                // the initial contents can be larger than that.
                EventLogs.Add( kv.Key, new ObservableCollection<EventLogEntry>( kv.Value ) );
            }
        }

        public override AlarmSource AlarmSource => new AlarmSource( AlarmSourceType.MachineOverview );

        /// <summary>
        /// True as soon as any single log has at least one entry; a dictionary with no logs gives
        /// false.
        /// </summary>
        public override bool HasValidInformation => EventLogs.Any( kv => kv.Value.Any() );

        public override string NavigationName => "Event Logs";

        public Dictionary<string, ObservableCollection<EventLogEntry>> EventLogs { get; }

        public EventLogEntry SelectedLogEntry {
            get {
                return _selectedLogEntry;
            }

            set {
                ChangeAndNotify( ref _selectedLogEntry, value, nameof( SelectedLogEntry ) );
            }
        }

        public override void OnDiagnosticsUpdated( SystemDiagnostics newDiagnostics ) {
            // Process any new entries for all of our logs.
            // New entries are always added at the front, and once we have an entry that is at either the same time
            // or before our most recent time, we can stop processing it.
            var newEventLog = newDiagnostics.EventLogs;
            // Only log names captured in the constructor are updated. A log that first shows up in
            // later diagnostics is never added, and a log that has disappeared keeps its old
            // entries.
            foreach ( var kv in EventLogs ) {
                if ( newEventLog.ContainsKey( kv.Key ) ) {
                    // The new diagnostics may no longer contain this log, so it is checked first
                    // Get the most recent time for this log category
                    var workingEventLog = EventLogs[kv.Key];
                    // An empty log starts from DateTime.MinValue, so every incoming entry newer
                    // than that is accepted on the first update.
                    var mostRecentTime = workingEventLog.Any() ? workingEventLog.Max( log => log.DateTime ) : DateTime.MinValue;
                    var insertIndex = 0;

                    foreach ( var newLogEntry in newEventLog[kv.Key] ) {
                        // The break assumes the incoming list is ordered newest first. An entry
                        // with a time equal to the stored maximum is dropped, so two events that
                        // share one timestamp across updates keep only the first one seen.
                        if ( newLogEntry.DateTime <= mostRecentTime ) {
                            break;
                        }

                        // Each new entry goes below the new ones before it, so a batch keeps its
                        // newest-first order above the older entries.
                        workingEventLog.Insert( insertIndex++, newLogEntry );

                        // If this log has become bigger than our limit, remove the oldest entry
                        if ( workingEventLog.Count > MAX_EVENT_LOG_ENTRIES ) {
                            // Trimming happens after each insert, so the count never stays above
                            // 500. The item at the end is removed, which is the oldest one only
                            // while the collection stays ordered newest first.
                            workingEventLog.RemoveAt( workingEventLog.Count - 1 );
                        }
                    }
                }
            }

            // Raised after every update, even when nothing was inserted, because a previously
            // empty log may now hold entries.
            OnNamedPropertyChanged( nameof( HasValidInformation ) );
        }

        protected override void SetupValidationRulesOverride() {
            AddValidatedField( nameof( EventLogs ) );
            AddValidatedField( nameof( SelectedLogEntry ) );
        }
    }
}
