using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DisplayInfo.Utilities;
using static Diagnostics.Model.SystemSoftwareDiagnostics;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the update history of the Windows Update agent (its COM automation interface).
    /// </summary>
    public sealed class WindowsUpdatesProvider : BaseDisposable
    {
        // The agent's OperationResultCode values, from 0.
        private static readonly string[] ResultNames = { "Not started", "In progress", "Succeeded", "Succeeded with errors", "Failed", "Aborted" };

        private dynamic _session;

        /// <summary>
        /// Gets the update history, newest first; null when the agent cannot be reached.
        /// </summary>
        public List<WindowsUpdateEntry> ProvideDiagnostics()
        {
            ThrowIfDisposed();

            try
            {
                if (_session == null)
                    _session = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.Session", true));

                var searcher = _session.CreateUpdateSearcher();
                int count = searcher.GetTotalHistoryCount();
                var updates = new List<WindowsUpdateEntry>();
                if (count == 0)
                    return updates;

                foreach (var history in searcher.QueryHistory(0, count))
                {
                    int resultCode = (int)history.ResultCode;
                    updates.Add(new WindowsUpdateEntry()
                    {
                        Title = history.Title,
                        Date = history.Date,
                        Result = resultCode >= 0 && resultCode < ResultNames.Length ? ResultNames[resultCode] : resultCode.ToString()
                    });
                }

                return updates;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Windows update history could not be read:");
                Trace.WriteLine(ex);
                return null;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing && _session != null)
            {
                Marshal.ReleaseComObject(_session);
                _session = null;
            }

            base.Dispose(isDisposing);
        }
    }
}
