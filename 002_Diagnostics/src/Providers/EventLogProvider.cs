using System;
using System.Collections.Generic;
using System.Diagnostics;
using DisplayInfo.Utilities;
using EventLogEntry = Diagnostics.Model.SystemDiagnostics.EventLogEntry;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the newest entries of each event log of this machine, newest first.
    /// </summary>
    public sealed class EventLogProvider : BaseDisposable
    {
        /// <summary>
        /// As many entries as the event log page keeps per log.
        /// </summary>
        private const int MaxEntriesPerLog = 500;

        public Dictionary<string, List<EventLogEntry>> ProvideDiagnostics()
        {
            ThrowIfDisposed();

            var eventLogs = new Dictionary<string, List<EventLogEntry>>();
            foreach (var eventLog in EventLog.GetEventLogs())
            {
                using (eventLog)
                {
                    var entries = new List<EventLogEntry>();
                    try
                    {
                        // The log holds its entries oldest first.
                        for (int i = eventLog.Entries.Count - 1; i >= 0 && entries.Count < MaxEntriesPerLog; i--)
                        {
                            var entry = eventLog.Entries[i];
                            entries.Add(new EventLogEntry()
                            {
                                DateTime = entry.TimeGenerated,
                                EntryType = entry.EntryType.ToString(),
                                Source = entry.Source,
                                InstanceId = entry.InstanceId,
                                Message = entry.Message
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A log this user may not read (such as Security) is listed empty.
                        Trace.WriteLine($"Event log {eventLog.Log} could not be read: {ex.Message}");
                    }

                    eventLogs[eventLog.Log] = entries;
                }
            }

            return eventLogs;
        }
    }
}
