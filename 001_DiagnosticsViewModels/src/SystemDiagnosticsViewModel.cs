using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Validation;
using Diagnostics.ViewModels.Pages;
using Diagnostics.Shared.ViewModels;
using Diagnostics.Shared.ViewModels.Pages;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// The viewmodel that represents a snapshot of the system's state.
    /// </summary>
    public sealed class SystemDiagnosticsViewModel : DiagnosticsViewModel
    {
        /// <summary>
        /// Owner of the pages; a snapshot instance and the live instance both use the same page
        /// set.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Used only by WithHaltedValidation, which serializes validation and alarm generation
        /// across callers.
        /// </summary>
        private readonly object _syncRoot;
        private readonly IDiagnosticsService _diagnosticsService;
        private readonly ISettingsService _settingsService;
        private readonly IHardwareInformationService _hardwareInformationService;
        private readonly IApplicationService _applicationService;
        private readonly IAlarmsService _alarmsService;

        private List<INavigatableViewModel> _navigationChildren;
        private BitmapImage _desktopSnapshot;
        private Rectangle _desktopRectangle;
        private SystemDiagnostics _currentDiagnostics;
        /// <summary>
        /// Set once by the chosen constructor: false for live diagnostics, true when built from a
        /// saved snapshot.
        /// </summary>
        private bool _isSnapshot;

        /// <summary>
        ///     Iniitializes a new instance of the <see cref="SystemDiagnosticsViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">
        ///     The parent main window view model.
        /// </param>
        /// <param name="diagnosticsService">
        ///     The diagnostics service.
        /// </param>
        /// <param name="settingsService">
        ///     The settings service.
        /// </param>
        /// <param name="hardwareInformationService">
        ///     The hardware information service.
        /// </param>
        /// <param name="applicationService">
        ///     The application service.
        /// </param>
        /// <param name="alarmService">
        ///     The alarms service.  
        /// </param>
        /// <param name="diagnostics">
        ///     The diagnostics snapshot to display.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any argument is null.
        /// </exception>
        public SystemDiagnosticsViewModel(MainWindowViewModel mainWindowViewModel, IDiagnosticsService diagnosticsService, ISettingsService settingsService, IHardwareInformationService hardwareInformationService, IApplicationService applicationService, IAlarmsService alarmService, SystemDiagnostics diagnostics)
        {
            if (mainWindowViewModel == null)
                throw new ArgumentNullException(nameof(mainWindowViewModel));

            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            if (settingsService == null)
                throw new ArgumentNullException(nameof(settingsService));

            if (hardwareInformationService == null)
                throw new ArgumentNullException(nameof(hardwareInformationService));

            if (applicationService == null)
                throw new ArgumentNullException(nameof(applicationService));

            if (alarmService == null)
                throw new ArgumentNullException(nameof(alarmService));

            if (diagnostics == null)
                throw new ArgumentNullException(nameof(diagnostics));

            _syncRoot = new object();
            _isSnapshot = false;
            _mainWindowViewModel = mainWindowViewModel;
            _diagnosticsService = diagnosticsService;
            _settingsService = settingsService;
            _hardwareInformationService = hardwareInformationService;
            _applicationService = applicationService;
            _alarmsService = alarmService;
            _currentDiagnostics = diagnostics;

            // Pages are built and validated inside the constructor, so every service field must be
            // assigned before this call.
            CreatePages(diagnostics);
        }

        /// <summary>
        ///     Iniitializes a new instance of the <see cref="SystemDiagnosticsViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">
        ///     The parent main window view model.
        /// </param>
        /// <param name="diagnosticsService">
        ///     The <see cref="IDiagnosticsService"/> instance that gives us access to machine diagnostics.
        /// </param>
        /// <param name="hardwareInformationService">
        ///     The <see cref="IHardwareInformationService"/> instance that gives us access to hardware information.
        /// </param>
        /// <param name="settingsService">
        ///     The settings service.
        /// </param>
        /// <param name="applicationService">
        ///     The <see cref="IApplicationService"/> instance that allows us to determine the application version.
        /// </param>
        /// <param name="alarmService">
        ///     The alarms service.
        /// </param>
        /// <param name="diagnosticsSnapshot">
        ///     The diagnostics snapshot to display.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any argument is null.
        /// </exception>
        public SystemDiagnosticsViewModel(MainWindowViewModel mainWindowViewModel, IDiagnosticsService diagnosticsService, ISettingsService settingsService, IHardwareInformationService hardwareInformationService, IApplicationService applicationService, IAlarmsService alarmService, SystemDiagnosticsSnapshot diagnosticsSnapshot)
        {
            if (mainWindowViewModel == null)
                throw new ArgumentNullException(nameof(mainWindowViewModel));

            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            if (settingsService == null)
                throw new ArgumentNullException(nameof(settingsService));

            if (hardwareInformationService == null)
                throw new ArgumentNullException(nameof(hardwareInformationService));

            if (applicationService == null)
                throw new ArgumentNullException(nameof(applicationService));

            if (alarmService == null)
                throw new ArgumentNullException(nameof(alarmService));

            if (diagnosticsSnapshot == null)
                throw new ArgumentNullException(nameof(diagnosticsSnapshot));

            _syncRoot = new object();
            _isSnapshot = true;
            _mainWindowViewModel = mainWindowViewModel;
            _diagnosticsService = diagnosticsService;
            _settingsService = settingsService;
            _hardwareInformationService = hardwareInformationService;
            _applicationService = applicationService;
            _alarmsService = alarmService;
            // The comparer reads CurrentDiagnostics, so for a snapshot instance it compares
            // against the loaded snapshot's data.
            _currentDiagnostics = diagnosticsSnapshot.Snapshot;

            // The metadata is passed only here; the live constructor leaves it null.
            CreatePages(diagnosticsSnapshot.Snapshot, diagnosticsSnapshot.MetaData);
        }

        /// <summary>
        ///     Gets the child view models that represent the main pages of the user interface.
        /// </summary>
        public IReadOnlyList<INavigatableViewModel> Children
        {
            get
            {
                return _navigationChildren;
            }
        }

        /// <summary>
        ///     Gets the current diagnostics represented in this view model.
        /// </summary>
        public SystemDiagnostics CurrentDiagnostics
        {
            get
            {
                return _currentDiagnostics;
            }
            private set
            {
                ChangeAndNotify(ref _currentDiagnostics, value);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the current diagnostics are a historic snapshot or the current state of the system.
        /// </summary>
        public bool IsSnapshot
        {
            get
            {
                return _isSnapshot;
            }
            private set
            {
                ChangeAndNotify(ref _isSnapshot, value);
            }
        }

        /// <summary>
        ///     Gets the image with an overview of the desktop of the current video wall.
        /// </summary>
        public BitmapImage DesktopSnapshot
        {
            get { return _desktopSnapshot; }
            set { ChangeAndNotify(ref _desktopSnapshot, value); }
        }

        /// <summary>
        ///     Gets the desktop rectangle that defines the location and size of the desktop.
        /// </summary>
        public Rectangle DesktopRectangle
        {
            get { return _desktopRectangle; }
            set { ChangeAndNotify(ref _desktopRectangle, value); }
        }

        /// <summary>
        ///     Gets the view model that displays system and software overview.
        /// </summary>
        public SystemPageViewModel System { get; private set; }

        /// <summary>
        ///     Gets the view model that displays the validity of all diagnostics.
        /// </summary>
        public AlarmsPageViewModel Alarms { get; private set; }

        /// <summary>
        ///     Gets the view model that displays general information about the current host machine.
        /// </summary>
        public HostMachinePageViewModel HostMachine { get; private set; }

        /// <summary>
        ///     Gets the view model that displays the event logs extracted from the host machine.
        /// </summary>
        public EventLogPageViewModel EventLogs { get; private set; }

        /// <summary>
        ///     Gets the software and updates page that shows the software running on the target machine.
        /// </summary>
        public SoftwareAndUpdatesPageViewModel SoftwareAndUpdates { get; private set; }

        /// <summary>
        ///     Gets the view model that displays the diagnostics of the chassis a tree hierarchy.
        /// </summary>
        public ChassisPageViewModel Chassis { get; private set; }

        /// <summary>
        ///     Gets the capture cards overview page. 
        /// </summary>
        public CaptureCardPageViewModel CaptureCards { get; private set; }

        /// <summary>
        ///     Gets the graphics cards overview page.
        /// </summary>
        public GraphicsCardPageViewModel GraphicsCards { get; private set; }

        /// <summary>
        ///     Gets the SQX cards overview page.
        /// </summary>
        public SqxCardPageViewModel SqxCards { get; private set; }

        /// <summary>
        ///     Method that is called when new diagnostics are available.
        /// </summary>
        /// <param name="newDiagnostics">
        ///     The new diagnostics.
        /// </param>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            // store new diagnostics
            CurrentDiagnostics = newDiagnostics;
            // The image is replaced before the child pages are notified, and validation runs last
            // so it sees the new image and the new page states.
            UpdateDesktopSnapshot(newDiagnostics.VideoWall.DesktopSnapshot);
            DesktopRectangle = newDiagnostics.VideoWall.VideoWallSize;

            // notify child viewmodels 
            System.OnDiagnosticsUpdated(newDiagnostics);
            Alarms.OnDiagnosticsUpdated(newDiagnostics);
            HostMachine.OnDiagnosticsUpdated(newDiagnostics);
            EventLogs.OnDiagnosticsUpdated(newDiagnostics);
            SoftwareAndUpdates.OnDiagnosticsUpdated(newDiagnostics);
            Chassis.OnDiagnosticsUpdated(newDiagnostics);
            CaptureCards.OnDiagnosticsUpdated(newDiagnostics);
            GraphicsCards.OnDiagnosticsUpdated(newDiagnostics);
            SqxCards.OnDiagnosticsUpdated(newDiagnostics);

            // alarm generation
            WithHaltedValidation(RevalidateAndGenerateAlarms);
        }

        /// <summary>
        ///     Halt validation and execute the specified action while validation is halted.
        /// </summary>
        /// <param name="action">
        ///     The action to execute in a non re-entrant fashion.
        /// </param>
        public void WithHaltedValidation(Action action)
        {
            // Holding the lock keeps a second update from interleaving its revalidation and alarm
            // processing with one already running.
            lock (_syncRoot)
            {
                // invoke custom operations
                action.Invoke();
            }
        }

        /// <summary>
        ///     Performs validations and alarm post processing.
        /// </summary>
        public void RevalidateAndGenerateAlarms()
        {
            // perform validation
            Revalidate();

            // process alarms
            var alarms = _alarmsService.Process(ValidationResult);

            // update UI
            Alarms.OnAlarmsProcessed(alarms);
        }

        /// <summary>
        ///     Method that is invoked when the validation rules should be setup.
        /// </summary>
        protected override void SetupValidationRulesOverride()
        {
            // add validated fields
            AddValidatedField(nameof(DesktopSnapshot), () => DesktopSnapshot == null ? CreateResultForRule(ValidationRule.NoDesktopSnapshot) : CreateResultForRule(ValidationRule.Valid));

            // add validated children
            AddValidatedChild(nameof(System), System);
            // Children are added as validated children, so their results feed into this view
            // model's ValidationResult and from there into the alarms.
            AddValidatedChild(nameof(Alarms), Alarms);
            AddValidatedChild(nameof(HostMachine), HostMachine);
            AddValidatedChild(nameof(EventLogs), EventLogs);
            AddValidatedChild(nameof(SoftwareAndUpdates), SoftwareAndUpdates);
            AddValidatedChild(nameof(Chassis), Chassis);
            AddValidatedChild(nameof(CaptureCards), CaptureCards);
            AddValidatedChild(nameof(GraphicsCards), GraphicsCards);
            AddValidatedChild(nameof(SqxCards), SqxCards);
        }

        /// <summary>
        /// Pages must exist before SetupValidationRules, since the rules register these page
        /// instances as validated children.
        /// </summary>
        private void CreatePages(SystemDiagnostics diagnostics, SystemDiagnosticsSnapshot.SnapshotMetadata metadata = null)
        {
            UpdateDesktopSnapshot(diagnostics.VideoWall.DesktopSnapshot);
            DesktopRectangle = diagnostics.VideoWall.VideoWallSize;

            System = new SystemPageViewModel(diagnostics.Software.OperatingSystem, diagnostics.Hardware.Machine, diagnostics.Software.Driver, metadata);
            Alarms = new AlarmsPageViewModel();
            // A device tree with no chassis passes null information instead of throwing.
            HostMachine = new HostMachinePageViewModel(diagnostics.DeviceTree.Chassis.FirstOrDefault()?.Information, diagnostics.Hardware.Machine);
            EventLogs = new EventLogPageViewModel(diagnostics.EventLogs);
            SoftwareAndUpdates = new SoftwareAndUpdatesPageViewModel(diagnostics.Software.WindowsUpdates, diagnostics.Software.InstalledApplications);
            Chassis = new ChassisPageViewModel(this, diagnostics.Hardware.Machine.Motherboard, diagnostics.DeviceTree);
            CaptureCards = new CaptureCardPageViewModel(diagnostics.DeviceTree);
            GraphicsCards = new GraphicsCardPageViewModel(_diagnosticsService, _applicationService, this, diagnostics.VideoWall, diagnostics.DeviceTree);
            SqxCards = new SqxCardPageViewModel(diagnostics.DeviceTree);

            // set child view models
            _navigationChildren = new List<INavigatableViewModel>
            {
                System,
                Alarms,
                HostMachine,
                EventLogs,
                SoftwareAndUpdates,
                Chassis,
                CaptureCards,
                GraphicsCards,
                SqxCards
            };

            // setup rules for child view models and alarms
            SetRuleDatabase(_settingsService.GetValidationRuleBase());
            // After rules are set up, the first validation and alarm pass runs immediately, so the
            // alarm page is populated before any update arrives.
            SetupValidationRules(_hardwareInformationService);
            RevalidateAndGenerateAlarms();

            // update croppeddesktops
            foreach (var graphicsCardOutputInformationPageViewModel in GraphicsCards.AllOutputs)
            {
                // Runs after DesktopSnapshot and DesktopRectangle are set at the top, since the
                // preview rectangles, and the cropped desktops cut along them, come from them.
                graphicsCardOutputInformationPageViewModel.RecalculatePreviewRectangles();
                graphicsCardOutputInformationPageViewModel.UpdateCroppedDesktop();
            }

            // invalidate commands so they are repolled
            CommandManager.InvalidateRequerySuggested();
        }

        private void UpdateDesktopSnapshot(byte[] imageBytes)
        {
            // Missing or empty image data yields a null snapshot, which the NoDesktopSnapshot rule
            // then reports.
            if (imageBytes == null || imageBytes.Length == 0)
            {
                DesktopSnapshot = null;
            }
            else
            {
                using (var ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so disposing the stream
                    // afterwards is allowed; Freeze lets the image be used from threads other than
                    // the one that created it.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                    image.Freeze();

                    DesktopSnapshot = image;
                }
            }      
        }
    }
}
