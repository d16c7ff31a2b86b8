/*
 * Serves diagnostics read from a current-format snapshot file, imported once by Initialise. Every
 * getter throws InvalidOperationException until that import has succeeded, and each method calls
 * ThrowIfDisposed first. Unlike the classic service, the snapshot may hold saved display details
 * keyed by screen index in VideoWall.DisplayDetails. With those, the screen queries can answer per
 * index, and display lookup rebuilds a display from the saved data. Highlighting is not available
 * and always throws after the checks.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Diagnostics.Model;
using Diagnostics.Model.Importer;
using DisplayInfo.Utilities;
using Diagnostics.Shared.Services;
using Diagnostics.ViewModels.Services;

namespace Diagnostics.Services.Implementations
{
    public sealed class SnapshotDiagnosticsService : BaseDisposable, IDiagnosticsService
    {
        #region Fields

        private readonly Version _currentVersion;
        private readonly string _filePath;

        /// <summary>
        /// Both are set by Initialise; _systemDiagnostics is the Snapshot part of
        /// _systemDiagnosticsSnapshot.
        /// </summary>
        private SystemDiagnosticsSnapshot _systemDiagnosticsSnapshot;
        private SystemDiagnostics _systemDiagnostics;

        private bool _isInitialised;

        #endregion

        #region Constructors

        public SnapshotDiagnosticsService(Version currentVersion, string filePath)
        {
            if (currentVersion == null)
                throw new ArgumentNullException("currentVersion");
            // An empty path is rejected with the same exception type as a null one.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            _currentVersion = currentVersion;
            _filePath = filePath;
        }

        #endregion

        public ServiceMode GetServiceMode()
        {
            ThrowIfDisposed();

            return ServiceMode.Snapshot;
        }

        #region IDiagnosticsService Implementation

        public void Initialise()
        {
            ThrowIfDisposed();

            // Later calls return without reading the file again.
            if (_isInitialised)
                return;

            var importer = new SnapshotImporter();
            // If the import throws, _isInitialised stays false, so Initialise can be retried and
            // the getters keep refusing.
            _systemDiagnosticsSnapshot = importer.ImportFile(_filePath);
            _systemDiagnostics = _systemDiagnosticsSnapshot.Snapshot;

            _isInitialised = true;
        }

        public CultureInfo GetCulture()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _systemDiagnosticsSnapshot.MetaData.SystemCulture;
        }

        public SystemDiagnostics GetDiagnostics()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _systemDiagnostics;
        }

        public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _systemDiagnosticsSnapshot;
        }

        /// <summary>
        /// Both flags are ignored; the imported snapshot is returned unchanged.
        /// </summary>
        public SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _systemDiagnosticsSnapshot;
        }

        public void HighlightOutput(int outputIndex, TimeSpan duration)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            throw new NotSupportedException("Cannot highlight an output using the snapshot service");
        }

        /// <summary>
        /// Not async, so the checks and a missing DisplayDetails table throw at the call rather
        /// than through the task. A known index yields a completed task with the display info; an
        /// unknown one yields null. LiveDiagnosticsWrapper turns that null into its "Failed to get
        /// information" fault.
        /// </summary>
        public Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            if (_systemDiagnostics.VideoWall.DisplayDetails == null)
                throw new NotSupportedException("Snapshot file does not contain any saved displays");

            DisplayInfo.Wcf.SavedDisplay display;
            if (_systemDiagnostics.VideoWall.DisplayDetails.TryGetValue(screenIndex, out display))
            {
                // A saved display always counts as both supported and configured, so the
                // connection checks in LiveDiagnosticsWrapper pass for any index that is found.
                return Task.FromResult(new DisplayScreenInfo
                                       {
                                           IsSupported = true,
                                           IsConfigured = true,
                                           Display = display.ToDisplay()
                                       });
            }

            return Task.FromResult<DisplayScreenInfo>(null);
        }

        public bool IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // With no saved displays in the file, every index is reported unsupported.
            if (_systemDiagnostics.VideoWall.DisplayDetails == null)
                return false;

            DisplayInfo.Wcf.SavedDisplay display;
            if (_systemDiagnostics.VideoWall.DisplayDetails.TryGetValue(screenIndex, out display))
                return true;

            return false;
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // Answers exactly like IsScreenSupported: true only for an index that has saved
            // display details.
            if (_systemDiagnostics.VideoWall.DisplayDetails == null)
                return false;

            DisplayInfo.Wcf.SavedDisplay display;
            if (_systemDiagnostics.VideoWall.DisplayDetails.TryGetValue(screenIndex, out display))
                return true;

            return false;
        }

        #endregion

        private void ThrowIfNotInitialised()
        {
            if (!_isInitialised)
                throw new InvalidOperationException("Service has not been initialised");
        }
    }
}
