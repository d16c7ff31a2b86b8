/*
 * Gathers hardware, software, event-log and video-wall diagnostics for the local machine into one
 * SystemDiagnostics object and keeps it refreshed from a background thread. Initialise must be
 * called first. It builds the inspectors and providers, assembles the first diagnostics, connects
 * to each display it can reach and starts the update loop. Most other public members refuse to run
 * until it has. The update loop and the public getters share _systemDiagnostics, the inspectors
 * and the display connections under _syncRoot. HighlightOutput shows timed identification windows
 * on the UI dispatcher, tracked under a separate lock, and Dispose stops the loop before disposing
 * the providers and display connections.
 */
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Inspectors.Pci;
using Diagnostics.Model;
using Diagnostics.Model.Exporter;
using Diagnostics.Providers;
using Diagnostics.Services;
using DisplayInfo.Utilities;
using Diagnostics.Shared.Services;
using Diagnostics.ViewModels.Services;
using Diagnostics.Views;
using DisplayInfo;
using DisplayInfo.Wcf;
using SDK.HWMonitorEasy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Diagnostics.Services.Implementations
{
    /// <summary>
    /// Provides the ability to inspect live diagnostics data about the current machine.
    /// </summary>
    public sealed class LiveDiagnosticsService :
        BaseDisposable,
        IDiagnosticsService
    {
        #region Fields

        // So that thread-safe identification windows can be shown.
        private readonly object _identificationWindowSyncRoot;
        /// <summary>
        /// Identification windows currently open, one per visible rectangle of a highlighted
        /// output. HighlightOutput checks this list so that an output already being identified is
        /// not identified again, and removes its windows once they have closed.
        /// </summary>
        private readonly List<IdentificationWindow> _identificationWindows;

        // Passed into constructor, not part of the updating of diagnostics.
        private readonly ISettingsService _settingsService;
        private readonly IHardwareInformationService _hardwareInformationService;
        /// <summary>
        /// Factory called by CreateDisplayManagementConnection. It can be called again later from
        /// TryGetDisplayByScreenAsync while the manager is still null.
        /// </summary>
        private readonly Func<IDisplayConnectionManager> _displayConnectionManagerCreator;

        // Related to updating diagnostics.
        private readonly object _syncRoot;
        /// <summary>
        /// Shown in the metadata label of every snapshot.
        /// </summary>
        private readonly Version _currentVersion;
        private PciInspector _pciInspector;
        private DesktopCaptureProvider _desktopCaptureProvider;
        private EventLogProvider _eventLogProvider;
        private WindowsUpdatesProvider _windowsUpdatesProvider;
        private InstalledSoftwareProvider _installedSoftwareProvider;
        private OperatingSystemDiagnosticsProvider _osDiagsProvider;
        private MachineDiagnosticsProvider _machineDiagsProvider;
        private DriverVersionsProvider _driverVersionsProvider;
        private LogFileProvider _logFileProvider;
        private GraphicsCardInspector _gpuInspector;
        private CaptureCardInspector _captureInspector;
        private DecodeCardInspector _decodeInspector;
        /// <summary>
        /// Null when HardwareMonitor construction or Initialize threw. Every reader therefore goes
        /// through null-conditional access, and the cards and chassis then receive null hardware
        /// information.
        /// </summary>
        private IHardwareMonitor _hardwareMonitor;
        /// <summary>
        /// Null until Initialise runs, and stays null if the factory threw.
        /// </summary>
        private IDisplayConnectionManager _displayConnectionManager;
        /// <summary>
        /// Open display connections keyed by screen index. The map is created together with the
        /// manager and set back to null with it when the factory throws.
        /// </summary>
        private Dictionary<int, IDisplay> _displayConnections;
        /// <summary>
        /// Cleared by Dispose. The loop checks it only between passes, so after it is cleared the
        /// loop still finishes its current sleep and pass.
        /// </summary>
        private bool _isRunning;
        private Thread _updateThread;
        /// <summary>
        /// Set only at the end of Initialise, after the update thread has started, so
        /// ThrowIfNotInitialised passes only once the diagnostics exist.
        /// </summary>
        private bool _isInitialised;
        /// <summary>
        /// The live diagnostics. The update loop replaces parts of this object in place and
        /// GetDiagnostics returns this same instance, so every access here goes through _syncRoot.
        /// </summary>
        private SystemDiagnostics _systemDiagnostics;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="LiveDiagnosticsService" />.
        /// </summary>
        /// <param name="settingsService">Settings service.</param>
        /// <param name="hardwareInformationService">Hardware information service.</param>
        /// <param name="currentVersion">Software version.</param>
        /// <exception cref="ArgumentNullException"><paramref name="settingsService"/> is <see langword="null"/>
        /// -or- <paramref name="hardwareInformationService"/> is <see langword="null"/>
        /// -or- <paramref name="displayConnectionManagerCreator"/> is <see langword="null"/>
        /// -or- <paramref name="currentVersion"/> is <see langword="null"/>.</exception>
        public LiveDiagnosticsService(ISettingsService settingsService, IHardwareInformationService hardwareInformationService, Func<IDisplayConnectionManager> displayConnectionManagerCreator, Version currentVersion)
        {
            // Only references are stored by the constructor; no hardware or display is touched
            // until Initialise.
            if (settingsService == null) throw new ArgumentNullException(nameof(settingsService));
            if (hardwareInformationService == null) throw new ArgumentNullException(nameof(hardwareInformationService));
            if (displayConnectionManagerCreator == null) throw new ArgumentNullException(nameof(displayConnectionManagerCreator));
            if (currentVersion == null) throw new ArgumentNullException(nameof(currentVersion));

            _identificationWindowSyncRoot = new object();
            _identificationWindows = new List<IdentificationWindow>();

            _settingsService = settingsService;
            _hardwareInformationService = hardwareInformationService;
            _displayConnectionManagerCreator = displayConnectionManagerCreator;

            // _syncRoot guards the diagnostics and the display map, while identification windows
            // use their own lock, so the UI-side window bookkeeping never waits on an update pass.
            _syncRoot = new object();
            _currentVersion = currentVersion;
        }

        #endregion Constructors

        #region API Methods

        public ServiceMode GetServiceMode()
        {
            ThrowIfDisposed();

            // Always Live for this class. Nothing needs gathering to answer, so only the disposed
            // check applies.
            return ServiceMode.Live;
        }

        /// <summary>
        /// Initialises this service.
        /// </summary>
        public void Initialise()
        {
            ThrowIfDisposed();

            // A second call returns here, so the providers and the update thread are created only
            // once.
            if (_isInitialised)
                return;

            lock (_syncRoot)
            {
                // A failing hardware monitor is not fatal. The field is left null and is passed on
                // as null to MachineDiagnosticsProvider and to the card and chassis readers.
                try
                {
                    _hardwareMonitor = new HardwareMonitor();
                    _hardwareMonitor.Initialize();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Hardware monitor failed to initialise due to an exception:");
                    Trace.WriteLine(ex);
                    _hardwareMonitor = null;
                }

                // Catches its own failure, leaving the display manager and the connection map
                // null; CreateInitialDiagnostics then skips display discovery.
                CreateDisplayManagementConnection();

                _pciInspector = new PciInspector();
                _gpuInspector = new GraphicsCardInspector();
                _captureInspector = new CaptureCardInspector();
                _decodeInspector = new DecodeCardInspector();
                // The GPU inspector is created before the desktop capture provider because that
                // provider is built on it.
                _desktopCaptureProvider = new DesktopCaptureProvider(_gpuInspector);
                _eventLogProvider = new EventLogProvider();
                _windowsUpdatesProvider = new WindowsUpdatesProvider();
                _installedSoftwareProvider = new InstalledSoftwareProvider();
                _osDiagsProvider = new OperatingSystemDiagnosticsProvider();
                _machineDiagsProvider = new MachineDiagnosticsProvider(_hardwareMonitor);
                _driverVersionsProvider = new DriverVersionsProvider();
                _logFileProvider = new LogFileProvider();

                // Built while still holding _syncRoot and before the update thread exists, so the
                // loop's first pass always finds complete diagnostics.
                _systemDiagnostics = CreateInitialDiagnostics();
            }

            // _isRunning must be true before Start; otherwise the loop's while check would exit at
            // once.
            _isRunning = true;
            _updateThread = new Thread(UpdateDiagnosticsLoop);
            _updateThread.Start();
            _isInitialised = true;
        }

        /// <summary>
        /// Gets the culture, usually reflecting the system's current UI language.
        /// </summary>
        /// <returns>
        /// The culture.
        /// </returns>
        public CultureInfo GetCulture()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // Read from the calling thread's current UI culture on each call rather than stored.
            return CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Gets the current set of diagnostics, kept up to date in the background.
        /// </summary>
        /// <returns>
        /// Diagnostics on this system.
        /// </returns>
        public SystemDiagnostics GetDiagnostics()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // The lock only orders this read against an update pass. The returned instance is the
            // live one, which later passes keep changing.
            lock (_syncRoot)
            {
                return _systemDiagnostics;
            }
        }

        /// <summary>
        /// Gets a snapshot of the current diagnostics, without gathering any additional raw files
        /// as <see cref="GetFullDiagnosticSnapshot"/> does.
        /// </summary>
        /// <returns>
        /// Snapshot diagnostics on this system.
        /// </returns>
        public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // The snapshot returned is the same live object, not a copy.
            lock (_syncRoot)
            {
                // DisplayDetails is first refreshed from every open connection, so the snapshot
                // carries the current display state. The map is null when the display manager
                // could not be created.
                if (_displayConnections != null)
                {
                    foreach (var kvp in _displayConnections)
                    {
                        _systemDiagnostics.VideoWall.DisplayDetails[kvp.Key] = SavedDisplay.FromDisplay(kvp.Value);
                    }
                }

                // GetDiagnostics takes _syncRoot again, which works because C# locks are
                // re-entrant on the same thread. The label uses the version's default string form,
                // so version 1.2.3 gives "Diagnostic Suite v1.2.3".
                return new SystemDiagnosticsSnapshot()
                {
                    MetaData = new SystemDiagnosticsSnapshot.SnapshotMetadata(
                        string.Format("Diagnostic Suite v{0}", _currentVersion),
                        DateTime.Now),
                    Snapshot = GetDiagnostics()
                };
            }
        }

        /// <summary>
        /// Gets a full diagnostics dump of this system.
        /// </summary>
        /// <param name="includeMemoryDump">Whether to include the full machine memory dump.</param>
        /// <param name="includeRecentMiniDumps">Whether to include recent mini dumps.</param>
        /// <returns>
        /// Complete snapshot diagnostics on this system.
        /// </returns>
        public SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            lock (_syncRoot)
            {
                // The raw files of this snapshot go into a copy of the live diagnostics, so that
                // later snapshots and transfers do not carry them.
                var fullDiagnostics = new SystemDiagnostics()
                {
                    VideoWall = _systemDiagnostics.VideoWall,
                    Software = _systemDiagnostics.Software,
                    Hardware = _systemDiagnostics.Hardware,
                    DeviceTree = _systemDiagnostics.DeviceTree,
                    EventLogs = _systemDiagnostics.EventLogs,
                    RawFiles = new Dictionary<string, byte[]>(_systemDiagnostics.RawFiles)
                };

                // The zip is produced while _syncRoot is held, so the update loop waits for the
                // whole export, including a memory dump when one is requested.
                var exporter = new DiagToolExporter();
                // Dictionary.Add throws on a duplicate key. If a raw file already has this name,
                // or if a GPU output or log file shares a name with an earlier entry, the snapshot
                // ends with an exception.
                fullDiagnostics.RawFiles.Add("DiagToolDump.zip", exporter.GetDiagToolZip(includeMemoryDump, includeRecentMiniDumps));

                // Manually add some raw diagnostic outputs.
                foreach (var kvp in _gpuInspector.GetRawDiagnostics())
                    fullDiagnostics.RawFiles.Add(kvp.Key, kvp.Value);

                // Log files are added after the GPU outputs and follow the same no-duplicate rule.
                _logFileProvider.ProvideDiagnostics().ToList().ForEach(x => fullDiagnostics.RawFiles.Add(x.Key, x.Value));

                // Same display refresh as in GetDiagnosticsSnapshot. It writes into the live
                // VideoWall, which fullDiagnostics shares, so the returned snapshot sees the
                // change too.
                if (_displayConnections != null)
                {
                    foreach (var kvp in _displayConnections)
                    {
                        _systemDiagnostics.VideoWall.DisplayDetails[kvp.Key] = SavedDisplay.FromDisplay(kvp.Value);
                    }
                }

                // The snapshot shares the live parts, so the update loop keeps changing their
                // contents after the lock is released.
                return new SystemDiagnosticsSnapshot()
                {
                    MetaData = new SystemDiagnosticsSnapshot.SnapshotMetadata(
                        string.Format("Diagnostic Suite v{0}", _currentVersion),
                        DateTime.Now),
                    Snapshot = fullDiagnostics
                };
            }
        }

        /// <summary>
        /// Highlights the associated outputs of an attached video wall, if any are configured.
        /// </summary>
        /// <param name="outputIndex">Zero-indexed output number.</param>
        /// <param name="duration">How long to show the screen identification.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="outputIndex"/> refers to an instance that doesn't exist.</exception>
        public void HighlightOutput(int outputIndex, TimeSpan duration)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            OutputDiagnostics outputDiagnostics = null;
            lock (_syncRoot)
            {
                // The search stops at the first GPU, in device-tree order, that has an output with
                // this index.
                foreach (var gpu in _systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>())
                {
                    outputDiagnostics = gpu.Outputs.FirstOrDefault(output => output.Index == outputIndex);
                    if (outputDiagnostics != null)
                        break;
                }
            }

            // Validation happens before touching the UI, so a bad index throws on the caller's
            // thread.
            if (outputDiagnostics == null)
                throw new ArgumentOutOfRangeException(nameof(outputIndex), "Output index must refer to an actual output");

            // Invoke returns once the lambda reaches its first await, so this method does not wait
            // for the duration. The delay, the closing and the removal continue later on the UI
            // thread.
            App.Current.Dispatcher.Invoke(async () =>
            {
                var newIdentificationWindows = new List<IdentificationWindow>();
                lock (_identificationWindowSyncRoot)
                {
                    // A second request for an output whose windows are still up is ignored; it
                    // neither stacks new windows nor extends the time.
                    if (_identificationWindows.Any(w => w.OutputDiagnostics == outputDiagnostics))
                    {
                        // The output is already being identified in some way.
                        return;
                    }

                    // One window is made per visible rectangle, so an output spanning several
                    // rectangles gets several windows, and an output with none gets no windows.
                    foreach (var rectangle in outputDiagnostics.AllVisibleRectangles)
                    {
                        var window = new IdentificationWindow(outputDiagnostics, rectangle);
                        newIdentificationWindows.Add(window);
                        _identificationWindows.Add(window);
                    }
                }

                // Windows are shown outside the lock, because only the list changes need it.
                foreach (var window in newIdentificationWindows)
                {
                    window.Show();
                }

                await Task.Delay(duration);

                foreach (var window in newIdentificationWindows)
                {
                    window.Close();
                }

                // Windows are removed from the list only after closing, so the output stays marked
                // as being identified for the whole duration.
                lock (_identificationWindowSyncRoot)
                {
                    foreach (var window in newIdentificationWindows)
                    {
                        _identificationWindows.Remove(window);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the other display queries, this method does not check disposal or initialisation.
        /// It creates the display manager itself if the manager is still null.
        /// </summary>
        public async Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex)
        {
            if (_displayConnectionManager == null)
            {
                CreateDisplayManagementConnection();
            }

            bool isSupported = _displayConnectionManager.IsScreenSupported(screenIndex);
            bool isConfigured = _displayConnectionManager.IsScreenConfigured(screenIndex);

            IDisplay display = null;
            // A connection is attempted only for screens that are both supported and configured.
            // Otherwise the two flags are still reported, with a null display.
            if (isSupported && isConfigured)
            {
                // A cached connection that is not disposed is reused; a missing or disposed one is
                // replaced.
                if (!_displayConnections.TryGetValue(screenIndex, out display) || display.IsDisposed)
                {
                    try
                    {
                        // The 100 ms wait happens before every fresh connection, not when a cached
                        // one is reused.
                        await Task.Delay(100);
                        display = _displayConnectionManager.ConnectToDisplay(screenIndex);
                        // The map and DisplayDetails are written under _syncRoot so that the
                        // snapshot methods enumerating them see a whole change. The connect call
                        // itself stays outside the lock.
                        lock (_syncRoot)
                        {
                            _displayConnections[screenIndex] = display;
                            _systemDiagnostics.VideoWall.DisplayDetails[screenIndex] = SavedDisplay.FromDisplay(display);
                        }
                    }
                    catch
                    {
                        // Failed to connect to the display.
                        display = null;
                    }
                }
            }
            else
            {
                display = null;
            }

            // A failed connection gives a null display while both flags stay true.
            return new DisplayScreenInfo()
            {
                Display = display,
                IsSupported = isSupported,
                IsConfigured = isConfigured
            };
        }

        /// <summary>
        /// Forwards to the display manager without caching or connecting.
        /// </summary>
        public bool IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _displayConnectionManager.IsScreenSupported(screenIndex);
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _displayConnectionManager.IsScreenConfigured(screenIndex);
        }

        #endregion API Methods

        #region Clean-up Methods

        /// <summary>
        /// Disposes managed and unmanaged resources used by this instance.
        /// </summary>
        /// <param name="isDisposing">Whether <see cref="BaseDisposable.Dispose()"/> was called.</param>
        protected override void Dispose(bool isDisposing)
        {
            // Once IsDisposed is set, repeat calls return here, so the thread shutdown and the
            // disposals run only once.
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                // The loop sees this flag only after its current sleep and pass. Join allows 2.5
                // s; if the thread is still running, it is aborted and given one more second.
                _isRunning = false;
                if (_updateThread != null)
                {
                    _updateThread.Join(TimeSpan.FromSeconds(2.5));
                    if (_updateThread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        _updateThread.Abort();
                        _updateThread.Join(TimeSpan.FromSeconds(1.0));
                    }
                }

                // Every open display connection is disposed and the map emptied.
                if (_displayConnections != null)
                {
                    foreach (var display in _displayConnections.Values)
                        display.Dispose();
                    _displayConnections.Clear();
                }

                // Providers are disposed only after the update thread has been stopped, because
                // each update pass calls several of them.
                _desktopCaptureProvider?.Dispose();
                _eventLogProvider?.Dispose();
                _windowsUpdatesProvider?.Dispose();
                _installedSoftwareProvider?.Dispose();
                _osDiagsProvider?.Dispose();
                _machineDiagsProvider?.Dispose();
                _driverVersionsProvider?.Dispose();
                _logFileProvider?.Dispose();
                _hardwareMonitor?.Dispose();
            }

            base.Dispose(isDisposing);
        }

        #endregion Clean-up Methods

        #region Internal Helpers

        private void CreateDisplayManagementConnection()
        {
            // Once a manager exists, later calls from Initialise or TryGetDisplayByScreenAsync do
            // nothing.
            if (_displayConnectionManager != null)
            {
                // Already connected.
                return;
            }

            // On failure both fields are reset to null together, so a null manager also means a
            // null map, and the next call tries the factory again.
            try
            {
                _displayConnectionManager = _displayConnectionManagerCreator();
                _displayConnections = new Dictionary<int, IDisplay>();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Display connection manager failed to initialise due to an exception:");
                Trace.WriteLine(ex);
                _displayConnectionManager = null;
                _displayConnections = null;
            }
        }

        private SystemDiagnostics CreateInitialDiagnostics()
        {
            // Each section is filled by one call to its provider or inspector, and the calls run
            // in the order of this initializer.
            var systemDiagnostics = new SystemDiagnostics()
            {
                VideoWall = new SystemVideoWallDiagnostics()
                {
                    DesktopSnapshot = _desktopCaptureProvider.ProvideDiagnostics(),
                    VideoWallSize = _desktopCaptureProvider.GetDesktopRectangle(),
                    HeadsPerGpu = _gpuInspector.GetHeadsPerGpu(),
                    VirtualViews = _gpuInspector.GetVirtualViews(),
                    GenlockEntries = _gpuInspector.GetGenlockEntries()
                },
                Software = new SystemSoftwareDiagnostics()
                {
                    OperatingSystem = _osDiagsProvider.ProvideDiagnostics(),
                    Driver = _driverVersionsProvider.ProvideDiagnostics(),
                    WindowsUpdates = _windowsUpdatesProvider.ProvideDiagnostics(),
                    InstalledApplications = _installedSoftwareProvider.ProvideDiagnostics()
                },
                Hardware = new SystemHardwareDiagnostics()
                {
                    Machine = _machineDiagsProvider.ProvideDiagnostics(),
                    RawDeviceTree = _pciInspector.GetDeviceTree()
                },
                EventLogs = _eventLogProvider.ProvideDiagnostics()
            };

            // GetDeviceTree is called again here rather than reusing RawDeviceTree, and the
            // provider is disposed as soon as the card tree is built.
            using (var deviceTree = new DeviceTreeProvider(_hardwareInformationService, _pciInspector.GetDeviceTree()))
            {
                systemDiagnostics.DeviceTree = deviceTree.ProvideDiagnostics();
            }

            // Chassis are paired with hardware-monitor chassis by position: chassis i reads the
            // monitor's i-th entry. Any chassis past the end of that list, or every chassis when
            // there is no monitor, reads null.
            for (int i = 0; i < systemDiagnostics.DeviceTree.Chassis.Count; i++)
            {
                var chassis = systemDiagnostics.DeviceTree.Chassis[i];
                chassis.ReadHardwareInformation(_hardwareMonitor?.Chassis?.ElementAtOrDefault(i));
            }

            // The card steps run after the device tree exists, since each one walks its cards.
            CreateInitialGpus(systemDiagnostics);
            CreateInitialCaptureCards(systemDiagnostics);
            CreateInitialDecodeCards(systemDiagnostics);
            if (_displayConnectionManager != null)
            {
                // The screen indices tried run from 0 to the total GPU output count minus one; two
                // GPUs with four outputs each give screens 0 to 7. With no GPUs the sum is 0, so
                // nothing is tried.
                int outputCount = systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>().Select(gpu => gpu.Outputs.Count).DefaultIfEmpty(0).Sum();
                var displays = new ConcurrentBag<Tuple<int, SavedDisplay>>();
                // Connections are made on a pool thread, and Wait blocks until every attempt is
                // done, so DisplayDetails is complete when this method returns.
                Task.Run(() =>
                {
                    for (int i = 0; i < outputCount; i++)
                    {
                        // A failed index is skipped and gets no entry in either the connection map
                        // or DisplayDetails.
                        try
                        {
                            IDisplay displayConnection = _displayConnectionManager.ConnectToDisplay(i);
                            _displayConnections.Add(i, displayConnection);
                            displays.Add(Tuple.Create(i, SavedDisplay.FromDisplay(displayConnection)));
                        }
                        catch
                        {
                            // No-op, no diagnostics server running.
                        }
                    }
                }).Wait();

                // The bag's order is unspecified, but entries are keyed by screen index, so the
                // order does not matter.
                foreach (var display in displays)
                {
                    systemDiagnostics.VideoWall.DisplayDetails.Add(display.Item1, display.Item2);
                }
            }

            return systemDiagnostics;
        }

        private void CreateInitialGpus(SystemDiagnostics systemDiagnostics)
        {
            // Get GPU data.
            foreach (var gpu in systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>())
            {
                // Each GPU is matched to the first monitored GPU whose bus equals the bus of any
                // of the card's devices. With no match, or no monitor, null is passed.
                gpu.ReadHardwareInformation(_hardwareMonitor?.GPUs?.FirstOrDefault(hardware => gpu.CardDevices.Any(gpuDev => hardware.GetLocation().Bus == gpuDev.Entry.Address.Bus)));

                // Search for driver status.
                // A card unknown to the hardware information has no device code to search for.
                string device_subsys = $"&SUBSYS_{gpu.Information?.DeviceCode:X4}DADA&";
                // The pattern embeds the card's device code as at least four uppercase hex digits;
                // code 0x1F gives "001F". When Information is null the code formats as empty, but
                // the null check in the predicate keeps that pattern from ever matching.
                var device_status = gpu.CardDevices.FirstOrDefault(device => gpu.Information != null && device.DeviceDriver?.DeviceId != null && device.DeviceDriver.DeviceId.Contains(device_subsys))?.DeviceDriver;
                // Without a matching device, the status code and the driver version are left
                // unchanged.
                if (device_status != null)
                {
                    gpu.DriverStatusCode = device_status.ConfigManagerErrorCode;
                    Version driverVersion;
                    // An unparsable version string leaves DisplayDriverVersion as it was. With
                    // several GPUs, the last one with a parsable version wins.
                    if (Version.TryParse(device_status.DriverVersion, out driverVersion))
                    {
                        systemDiagnostics.Software.Driver.DisplayDriverVersion = driverVersion;
                    }
                }

                // The first card device with a watermark supplies the serial and BIOS version.
                // Select is lazy, so the devices after it are not queried.
                var identifier = gpu.CardDevices.Select(cardDev => _gpuInspector.GetWatermarkForDevice(cardDev.Entry.Address.Bus)).FirstOrDefault(watermark => watermark != null);
                if (identifier != null)
                {
                    gpu.Serial = identifier.Serial;
                    gpu.BiosVersion = identifier.VideoBiosVersion;
                }

                // Outputs from all of the card's bus addresses are merged, and Distinct drops
                // repeats according to the output type's equality.
                gpu.Outputs = gpu.CardDevices.SelectMany(cardDev => _gpuInspector.GetOutputsForDevice(cardDev.Entry.Address.Bus)).Distinct().ToList();
            }

            // Hack to work out which GPU is in slave mode if all GPUs are present.
            if (!_gpuInspector.GetIsWddm())
            {
                // Applies only outside WDDM, and only when exactly one GPU has status 0; every
                // other GPU is then marked as in slave mode. For status codes 0, 10, 10, two GPUs
                // are marked; for 0, 0, 10, none are.
                if (systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>().Count(gpu => gpu.DriverStatusCode == 0) == 1)
                {
                    foreach (var gpu in systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>())
                    {
                        if (gpu.DriverStatusCode != 0)
                            gpu.IsDriverInSlaveMode = true;
                    }
                }
            }
        }

        private void CreateInitialCaptureCards(SystemDiagnostics systemDiagnostics)
        {
            foreach (var captureCard in systemDiagnostics.DeviceTree.FindAllCards<CaptureCardDiagnostics>())
            {
                // Capture cards are matched to monitored capture hardware by bus, in the same way
                // as GPUs.
                captureCard.ReadHardwareInformation(_hardwareMonitor?.Vision?.FirstOrDefault(hardware => captureCard.CardDevices.Any(captureDev => hardware.GetLocation().Bus == captureDev.Entry.Address.Bus)));

                // Search for driver status.
                var device_status = captureCard.CardDevices.FirstOrDefault(device => captureCard.Information != null && device.DeviceDriver?.DeviceId != null && device.DeviceDriver.DeviceId.Contains(captureCard.Information.DeviceCodeString))?.DeviceDriver;
                // The device search above matches against the card's DeviceCodeString directly.
                // Across several capture cards, the last one with a parsable version sets
                // VisionVersion.
                if (device_status != null)
                {
                    captureCard.DriverStatusCode = device_status.ConfigManagerErrorCode;
                    Version driverVersion;
                    if (Version.TryParse(device_status.DriverVersion, out driverVersion))
                    {
                        systemDiagnostics.Software.Driver.VisionVersion = driverVersion;
                    }
                }

                var watermark = captureCard.CardDevices.Select(cardDev => _captureInspector.GetWatermarkForDevice(cardDev.Entry.Address.Bus)).FirstOrDefault(dev => dev != null);
                // Watermark fields are copied only when some device has a watermark; otherwise the
                // earlier values stay.
                if (watermark != null)
                {
                    captureCard.DeviceIdentifier = watermark.DeviceIdentifier;
                    captureCard.Serial = watermark.Serial;
                    captureCard.SoftVhdl = watermark.SoftVhdl;
                    captureCard.HardVhdl = watermark.HardVhdl;
                    captureCard.FirmwareVersion = watermark.FirmwareVersion;
                    captureCard.DriverVersion = watermark.DriverVersion;
                    captureCard.JumperLink = watermark.JumperLink;
                }

                // Inputs are gathered only here; UpdateCaptureCards does not refresh them.
                captureCard.Inputs = captureCard.CardDevices.SelectMany(cardDev => _captureInspector.GetInputsForDevice(cardDev.Entry.Address.Bus)).Distinct().ToList();
            }
        }

        private void CreateInitialDecodeCards(SystemDiagnostics systemDiagnostics)
        {
            foreach (var decodeCard in systemDiagnostics.DeviceTree.FindAllCards<SqxCardDiagnostics>())
            {
                // Decode cards follow the same matching as capture cards, against the monitor's
                // SQX list, with SqxVersion as the shared driver version.
                decodeCard.ReadHardwareInformation(_hardwareMonitor?.SQX?.FirstOrDefault(hardware => decodeCard.CardDevices.Any(decodeDev => hardware.GetLocation().Bus == decodeDev.Entry.Address.Bus)));

                // Search for driver status.
                var device_status = decodeCard.CardDevices.FirstOrDefault(device => decodeCard.Information != null && device.DeviceDriver?.DeviceId != null && device.DeviceDriver.DeviceId.Contains(decodeCard.Information.DeviceCodeString))?.DeviceDriver;
                if (device_status != null)
                {
                    decodeCard.DriverStatusCode = device_status.ConfigManagerErrorCode;
                    Version driverVersion;
                    if (Version.TryParse(device_status.DriverVersion, out driverVersion))
                    {
                        systemDiagnostics.Software.Driver.SqxVersion = driverVersion;
                    }
                }

                var watermark = decodeCard.CardDevices.Select(cardDev => _decodeInspector.GetWatermarkForDevice(cardDev.Entry.Address.Bus)).FirstOrDefault(dev => dev != null);
                if (watermark != null)
                {
                    decodeCard.DeviceIdentifier = watermark.DeviceIdentifier;
                    decodeCard.FirmwareVersion = watermark.FirmwareVersion;
                    decodeCard.DriverVersion = watermark.DriverVersion;
                    decodeCard.Load = watermark.Load;
                }

                // For our UI to look pretty, we need to ensure at least 2 ports exist.
                var networkPorts = decodeCard.CardDevices.SelectMany(cardDev => _decodeInspector.GetNetworkPortsForDevice(cardDev.Entry.Address.Bus)).Distinct().ToList();
                // Missing ports are padded with empty entries: one found port gets one blank
                // added, none found gets two, and three or more are kept as they are.
                while (networkPorts.Count < 2)
                    networkPorts.Add(new SqxNetworkPortDiagnostics());
                decodeCard.PortDiagnostics = networkPorts.ToArray();
            }
        }

        private void UpdateDiagnosticsLoop()
        {
            // Each pass sleeps first, so the first refresh comes one delay after Initialise, and
            // GetRefreshDelay is read again on every pass.
            while (_isRunning)
            {
                // Sleep unconditionally, because timing is more important than fidelity.
                Thread.Sleep(_settingsService.GetRefreshDelay());

                // Desktop snapshots are only taken while the results can be seen.
                bool isVisible = App.Current?.Dispatcher.Invoke(
                    () => (App.Current?.MainWindow?.IsVisible ?? false) || App.Current.MainWindow?.DiagnosticsService is ServerDiagnosticsService
                ) ?? false;

                // Visibility is asked of the UI thread before _syncRoot is taken, so the loop
                // never waits on the dispatcher while holding the lock that UI-thread callers such
                // as GetDiagnostics need. A null App.Current counts as not visible. A main window
                // whose DiagnosticsService is a ServerDiagnosticsService counts as visible even
                // when hidden.
                lock (_syncRoot)
                {
                    _gpuInspector.Update();
                    _captureInspector.Update();
                    _decodeInspector.Update();

                    if (isVisible)
                    {
                        // Only do this if we're visible, as it's quite expensive to constantly take desktop snapshots if the user won't see them.
                        _systemDiagnostics.VideoWall.DesktopSnapshot = _desktopCaptureProvider.ProvideDiagnostics();
                    }
                    else
                    {
                        // An empty array replaces the last image, so no old capture is kept while
                        // nothing is visible.
                        _systemDiagnostics.VideoWall.DesktopSnapshot = new byte[0];
                    }

                    // These parts are replaced with fresh objects on each pass, while device-tree
                    // cards are updated in place below. Software sections other than Windows
                    // updates, and HeadsPerGpu, are never refreshed.
                    _systemDiagnostics.VideoWall.VideoWallSize = _desktopCaptureProvider.GetDesktopRectangle();
                    _systemDiagnostics.VideoWall.VirtualViews = _gpuInspector.GetVirtualViews();
                    _systemDiagnostics.VideoWall.GenlockEntries = _gpuInspector.GetGenlockEntries();
                    _systemDiagnostics.Hardware.Machine = _machineDiagsProvider.ProvideDiagnostics();
                    _systemDiagnostics.EventLogs = _eventLogProvider.ProvideDiagnostics();
                    _systemDiagnostics.Software.WindowsUpdates = _windowsUpdatesProvider.ProvideDiagnostics();

                    for (int i = 0; i < _systemDiagnostics.DeviceTree.Chassis.Count; i++)
                    {
                        var chassis = _systemDiagnostics.DeviceTree.Chassis[i];
                        chassis.ReadHardwareInformation(_hardwareMonitor?.Chassis?.ElementAtOrDefault(i));
                    }

                    // The card updates only re-read sensor and watermark data; outputs, inputs,
                    // ports and driver status stay as first built.
                    UpdateGpus();
                    UpdateCaptureCards();
                    UpdateDecodeCards();
                }
            }
        }

        /// <summary>
        /// Re-reads only sensor data for each GPU, matched by bus as at start-up; watermark,
        /// outputs and driver status are not refreshed.
        /// </summary>
        private void UpdateGpus()
        {
            // Get GPU data.
            foreach (var gpu in _systemDiagnostics.DeviceTree.FindAllCards<GraphicsCardDiagnostics>())
            {
                var hardware = _hardwareMonitor?.GPUs?.FirstOrDefault(h => gpu.CardDevices.Any(gpuDev => h.GetLocation().Bus == gpuDev.Entry.Address.Bus));
                gpu.ReadHardwareInformation(hardware);
            }
        }

        /// <summary>
        /// Called from the loop under _syncRoot. It refreshes sensor data and watermark fields for
        /// capture cards, but not inputs or driver status.
        /// </summary>
        private void UpdateCaptureCards()
        {
            foreach (var captureCard in _systemDiagnostics.DeviceTree.FindAllCards<CaptureCardDiagnostics>())
            {
                var hardware = _hardwareMonitor?.Vision?.FirstOrDefault(h => captureCard.CardDevices.Any(captureDev => h.GetLocation().Bus == captureDev.Entry.Address.Bus));
                captureCard.ReadHardwareInformation(hardware);

                var watermark = captureCard.CardDevices.Select(cardDev => _captureInspector.GetWatermarkForDevice(cardDev.Entry.Address.Bus)).FirstOrDefault(dev => dev != null);
                if (watermark != null)
                {
                    captureCard.DeviceIdentifier = watermark.DeviceIdentifier;
                    captureCard.Serial = watermark.Serial;
                    captureCard.SoftVhdl = watermark.SoftVhdl;
                    captureCard.HardVhdl = watermark.HardVhdl;
                    captureCard.FirmwareVersion = watermark.FirmwareVersion;
                    captureCard.DriverVersion = watermark.DriverVersion;
                    captureCard.JumperLink = watermark.JumperLink;
                }
            }
        }

        /// <summary>
        /// Called from the loop under _syncRoot. It refreshes sensor data and watermark fields for
        /// decode cards, but not network ports or driver status.
        /// </summary>
        private void UpdateDecodeCards()
        {
            foreach (var decodeCard in _systemDiagnostics.DeviceTree.FindAllCards<SqxCardDiagnostics>())
            {
                var hardware = _hardwareMonitor?.SQX?.FirstOrDefault(h => decodeCard.CardDevices.Any(decodeDev => h.GetLocation().Bus == decodeDev.Entry.Address.Bus));
                decodeCard.ReadHardwareInformation(hardware);

                var watermark = decodeCard.CardDevices.Select(cardDev => _decodeInspector.GetWatermarkForDevice(cardDev.Entry.Address.Bus)).FirstOrDefault(dev => dev != null);
                if (watermark != null)
                {
                    decodeCard.DeviceIdentifier = watermark.DeviceIdentifier;
                    decodeCard.FirmwareVersion = watermark.FirmwareVersion;
                    decodeCard.DriverVersion = watermark.DriverVersion;
                    decodeCard.Load = watermark.Load;
                }
            }
        }

        /// <summary>
        /// Guards the getters and the display queries; GetServiceMode and
        /// TryGetDisplayByScreenAsync do not call it.
        /// </summary>
        private void ThrowIfNotInitialised()
        {
            if (!_isInitialised)
                throw new InvalidOperationException("Service has not been initialised");
        }

        #endregion Internal Helpers
    }
}
