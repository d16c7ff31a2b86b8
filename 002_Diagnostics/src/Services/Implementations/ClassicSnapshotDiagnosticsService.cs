/*
 * Serves diagnostics read from a classic-format snapshot file, converted once into the current
 * snapshot model. The constructor only checks and stores its arguments. Initialise does the import
 * and the conversion, and every getter throws InvalidOperationException until it has succeeded.
 * Nearly every method calls ThrowIfDisposed first; TryGetDisplayByScreenAsync is the one that does
 * not. Display operations have nothing to work on here: highlighting and display lookup throw, and
 * both screen queries answer false.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Diagnostics.Model;
using Diagnostics.Model.Classic.Importer;
using DisplayInfo.Utilities;
using Diagnostics.Shared.Services;
using Diagnostics.ViewModels.Services;
using DisplayInfo;

namespace Diagnostics.Services.Implementations
{
    public sealed class ClassicSnapshotDiagnosticsService : BaseDisposable, IDiagnosticsService
    {
        #region Fields

        /// <summary>
        /// Used only in Initialise, where the classic snapshot is converted with its help.
        /// </summary>
        private readonly IHardwareInformationService _hardwareInformationService;
        private readonly Version _currentVersion;
        private readonly string _filePath;

        /// <summary>
        /// Both are set by Initialise; _systemDiagnostics is the Snapshot part of
        /// _systemDiagnosticsSnapshot, kept for direct access.
        /// </summary>
        private SystemDiagnosticsSnapshot _systemDiagnosticsSnapshot;
        private SystemDiagnostics _systemDiagnostics;

        /// <summary>
        /// Becomes true only after import and conversion have both returned, so a throwing import
        /// leaves the service uninitialised and Initialise can be called again.
        /// </summary>
        private bool _isInitialised;

        #endregion

        #region Constructors

        public ClassicSnapshotDiagnosticsService(IHardwareInformationService hardwareInformationService, Version currentVersion, string filePath)
        {
            if (hardwareInformationService == null)
                throw new ArgumentNullException("hardwareInformationService");
            if (currentVersion == null)
                throw new ArgumentNullException("currentVersion");
            // An empty path is rejected with the same exception type as a null one.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            _hardwareInformationService = hardwareInformationService;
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

            // Later calls return at once, so the file is read and converted at most once per
            // instance.
            if (_isInitialised)
                return;

            var importer = new ClassicSnapshotImporter();
            Model.Classic.ClassicDiagnosticsSnapshot classicSnapshot = importer.ImportFile(_filePath);
            // The classic data is converted to the current snapshot model here, so the getters
            // below behave like those of SnapshotDiagnosticsService.
            _systemDiagnosticsSnapshot = classicSnapshot.ToNewFormat(_hardwareInformationService);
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
        /// Both flags are ignored; the imported snapshot is returned as it is.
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

            // The initialisation check comes before this throw, so an uninitialised service
            // reports that state instead of NotSupportedException.
            throw new NotSupportedException("Cannot highlight an output using the classic snapshot service");
        }

        public IDisplay GetDisplayByScreen(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            throw new InvalidOperationException("Snapshot file does not contain any saved displays");
        }

        /// <summary>
        /// This method is not async and checks neither disposal nor initialisation, so the
        /// exception is thrown at the call itself rather than stored in a returned task.
        /// </summary>
        public Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex)
        {
            throw new InvalidOperationException("Snapshot file does not contain any saved displays");
        }

        public bool IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // False for every index, since the classic format is read without display details.
            return false;
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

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
