using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services;
using DisplayInfo.Controls.Commands;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Validation;
using Diagnostics.ViewModels.Components;
using Diagnostics.ViewModels.Services;
using Diagnostics.ViewModels.Utilities;
using DisplayInfo;
using DisplayInfo.Controls;
using Size = System.Windows.Size;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    ///     Page for each graphics card output.
    /// </summary>
    public sealed class GraphicsCardOutputInformationPageViewModel : DiagnosticsPageViewModel
    {
        #region Fields
        /// <summary>
        ///     Reconnection time
        /// </summary>
        private static readonly TimeSpan ReconnectTime = TimeSpan.FromSeconds(30);

        /// <summary>
        ///     Lock object for background actions
        /// </summary>
        private readonly object _backgroundActionLock;

        /// <summary>
        ///     Services for server communication retrieval
        /// </summary>
        private readonly IDiagnosticsService _diagnosticsService;

        /// <summary>
        ///     Application services
        /// </summary>
        private readonly IApplicationService _applicationService;
        
        /// <summary>
        ///     System diagnostics page
        /// </summary>
        private readonly SystemDiagnosticsViewModel _systemDiagnosticsViewModel;

        /// <summary>
        ///     Parent page
        /// </summary>
        private readonly GraphicsCardInformationPageViewModel _parentPage;

        /// <summary>
        ///     Management reconnect timer
        /// </summary>
        private readonly DispatcherTimer _managementReconnectTimer;

        /// <summary>
        ///     Time at which to make a reconnection attempt
        /// </summary>
        private TimeSpan? _timeToConnect;

        /// <summary>
        ///     Last performed execution time
        /// </summary>
        private DateTime? _lastExecuteTime;

        /// <summary>
        ///     Display fields
        /// </summary>
        private List<string> _additionalDisplayFields;

        /// <summary>
        ///     Indicates whether this view has performed a connection.
        /// </summary>
        private bool _hasPerformedConnect;

        /// <summary>
        ///     Current retry count.
        /// </summary>
        private int _retryCount;

        /// <summary>
        ///     Indicates whether this view is willing to retry a connection.
        /// </summary>
        private bool _willRetryConnect;

        /// <summary>
        ///     Indicates whether an attempt to connect to the display failed due to the control of the management
        ///     objects not being available.
        /// </summary>
        private bool _failedToTalkWithManagementApi;

        /// <summary>
        ///     Current output activity state.
        /// </summary>
        private bool _isActive;

        /// <summary>
        ///     Indicates whether a display is connected.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        ///     Indicates whether this view model is highlighted.
        /// </summary>
        private bool _isHighlighted;

        /// <summary>
        ///     Indicates whether HDCP is supported.
        /// </summary>
        [ValidationProperty("IsHdcpSupported")]
        private bool? _isHdcpSupported;

        /// <summary>
        ///     Indicates whether HDCP is enabled.
        /// </summary>
        [ValidationProperty("IsHdcpEnabled")]
        private bool _isHdcpEnabled;

        /// <summary>
        ///     Raw HDCP status.
        /// </summary>
        [ValidationProperty("HdcpStatus")]
        private HdcpAuthResultCode _rawHdcpStatus;

        /// <summary>
        ///     Desktop regions this output contributes to.
        /// </summary>
        [ValidationProperty("TargetRegions")]
        private ObservableCollection<Rectangle> _targetRegions;

        /// <summary>
        ///     Visible regions that this output contributes to.
        /// </summary>
        [ValidationProperty("VisibleRegions")]
        private ObservableCollection<Rectangle> _visibleRegions;

        /// <summary>
        ///     Raw twin status code.
        /// </summary>
        [ValidationProperty("TwinStatus")]
        private TwinErrorCode? _rawTwinStatus;

        /// <summary>
        ///     Raw pixel format code.
        /// </summary>
        [ValidationProperty("PixelFormat")]
        private OutputPixelFormat? _rawPixelFormat;

        /// <summary>
        ///     Timings of the output.
        /// </summary>
        [ValidationProperty("ActiveTimings")]
        private DisplayTimingsViewModel _activeTimings;

        /// <summary>
        ///     EDID reading of the output.
        /// </summary>
        [ValidationProperty("Edid")]
        private DisplayEdidViewModel _edid;

        /// <summary>
        ///     Ability to create display connection
        /// </summary>
        [ValidationProperty("DisplayInfoConnectionState")]
        private bool _isDisplayConnectionPossible;

        /// <summary>
        ///     Count of running background actions on the display connection.
        /// </summary>
        private int _displayBackgroundActionCount;

        /// <summary>
        ///     Connection to the display
        /// </summary>
        private IDisplay _displayConnection;

        /// <summary>
        ///     Running background action
        /// </summary>
        private Task _backgroundActionTask;
        
        /// <summary>
        ///     Port diagnostics definition.
        /// </summary>
        [ValidationProperty("Diagnostics")]
        private PortDiagnosticsViewModel _diagnostics;

        /// <summary>
        ///     Screen capture.
        /// </summary>
        private CroppedBitmap _imageSource;

        /// <summary>
        ///     Screen size.
        /// </summary>
        private Size _screenSize;

        /// <summary>
        ///     Indicates whether the preview rectangle is outdated
        /// </summary>
        private bool _isPreviewRectangleOutdated;

        /// <summary>
        ///     Calculated preview rectangles on the system blueprint
        /// </summary>
        private ObservableCollection<Rectangle> _previewRectangles;
        #endregion

        #region Constructors
        /// <summary>
        ///     Instantiates a new instance of the <see cref="GraphicsCardOutputInformationPageViewModel" /> type.
        /// </summary>
        /// <param name="diagnosticsService">Diagnostics service</param>
        /// <param name="applicationService">Application service</param>
        /// <param name="systemDiagnosticsViewModel">System diagnostics ViewModel</param>
        /// <param name="parentPage">Parent page</param>
        /// <param name="outputDiagnostics">Output diagnostics</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="diagnosticsService" />, <paramref name="applicationService" />,
        ///     <paramref name="systemDiagnosticsViewModel" />, <paramref name="parentPage" /> or
        ///     <paramref name="outputDiagnostics" /> is null.
        /// </exception>
        public GraphicsCardOutputInformationPageViewModel(IDiagnosticsService diagnosticsService,
            IApplicationService applicationService, SystemDiagnosticsViewModel systemDiagnosticsViewModel,
            GraphicsCardInformationPageViewModel parentPage, OutputDiagnostics outputDiagnostics)
        {
            if (diagnosticsService == null)
                throw new ArgumentNullException("diagnosticsService");
            if (applicationService == null)
                throw new ArgumentNullException("applicationService");
            if (systemDiagnosticsViewModel == null)
                throw new ArgumentNullException("systemDiagnosticsViewModel");
            if (parentPage == null)
                throw new ArgumentNullException("parentPage");
            if (outputDiagnostics == null)
                throw new ArgumentNullException("outputDiagnostics");

            _backgroundActionLock = new object();
            _diagnosticsService = diagnosticsService;
            _applicationService = applicationService;
            _systemDiagnosticsViewModel = systemDiagnosticsViewModel;
            _parentPage = parentPage;
            ReconnectCommand = new RelayCommand(ReconnectDisplayCommandExecute, null);
            RefreshPropertiesCommand = new RelayCommand(RefreshPropertiesCommandExecute,
                RefreshPropertiesCommandCanExecute);

            // Store general properties
            NavigationName = outputDiagnostics.PortName;
            Index = outputDiagnostics.Index;
            ScreenIndex = outputDiagnostics.ScreenIndex;

            // Store output properties
            _isActive = outputDiagnostics.IsActive && 
                outputDiagnostics.DesktopRectangle != null && 
                outputDiagnostics.VisibleRectangle != null;
            _isConnected = outputDiagnostics.IsConnected;
            _isHdcpSupported = outputDiagnostics.IsHdcpSupported;
            _isHdcpEnabled = outputDiagnostics.IsHdcpEnabled;
            _rawHdcpStatus = outputDiagnostics.HdcpStatus;

            // When the list of all rectangles is missing, the single rectangle is used, or
            // Rectangle.Empty when that is missing too. The collection therefore always holds at
            // least one entry, which First() in NavigationSubheading needs.
            if (outputDiagnostics.AllDesktopRectangles == null)
                _targetRegions = new ObservableCollection<Rectangle>
                {
                    outputDiagnostics.DesktopRectangle ?? Rectangle.Empty
                };
            else
                _targetRegions = new ObservableCollection<Rectangle>(outputDiagnostics.AllDesktopRectangles);

            if (outputDiagnostics.AllVisibleRectangles == null)
                _visibleRegions = new ObservableCollection<Rectangle>
                {
                    outputDiagnostics.VisibleRectangle ?? Rectangle.Empty
                };
            else
                _visibleRegions = new ObservableCollection<Rectangle>(outputDiagnostics.AllVisibleRectangles);

            _rawTwinStatus = outputDiagnostics.TwinStatusCode;
            _rawPixelFormat = outputDiagnostics.PixelFormat;

            _activeTimings = outputDiagnostics.ActiveTimings == null
                ? null
                : new DisplayTimingsViewModel(outputDiagnostics.ActiveTimings);
            _edid = outputDiagnostics.Edid == null ? null : new DisplayEdidViewModel(outputDiagnostics.Edid);

            // Discover a display connection
            DiscoverDisplayConnection();

            // Setup management reconnect logic
            _managementReconnectTimer = new DispatcherTimer();
            _managementReconnectTimer.Tick += OnManagementReconnectTimerTick;
            // A short 50 ms interval keeps the countdown display smooth. The actual 30 s wait is
            // measured with wall-clock time in the tick handler.
            _managementReconnectTimer.Interval = TimeSpan.FromMilliseconds(50);
            _managementReconnectTimer.Start();

            if (outputDiagnostics.Diagnostics is DisplayPortOutputPortDiagnostics)
                _diagnostics =
                    new DisplayPortPortDiagnosticsViewModel(this,
                        (DisplayPortOutputPortDiagnostics) outputDiagnostics.Diagnostics);
            if (outputDiagnostics.Diagnostics is HdmiOutputPortDiagnostics)
                _diagnostics =
                    new HdmiPortDiagnosticsViewModel((HdmiOutputPortDiagnostics) outputDiagnostics.Diagnostics);
            if (outputDiagnostics.Diagnostics is FpagSplitterOutputPortDiagnostics)
                _diagnostics =
                    new FpgaSplitterPortDiagnosticsViewModel(
                        (FpagSplitterOutputPortDiagnostics) outputDiagnostics.Diagnostics);

            // Store preview array data
            _previewRectangles = new ObservableCollection<Rectangle>();
            _isPreviewRectangleOutdated = true;
        }
        #endregion

        #region Properties
        // General
        /// <summary>
        ///     Relay command to reconnect the display.
        /// </summary>
        public RelayCommand ReconnectCommand { get; }

        /// <summary>
        ///     Relay command to refresh properties
        /// </summary>
        public RelayCommand RefreshPropertiesCommand { get; }

        /// <summary>
        ///     Gets an <see cref="AlarmSource" /> instance for the current <see cref="GraphicsCardOutputInformationPageViewModel" />
        ///     instance.
        /// </summary>
        public override AlarmSource AlarmSource
            => new AlarmSource(AlarmSourceType.GraphicsCardOutput, Index, _parentPage.AlarmSource);

        /// <summary>
        ///     Gets whether this page has valid information to be presented.
        /// </summary>
        public override bool HasValidInformation => true;

        /// <summary>
        ///     Gets a reference to the parent of the current member.
        /// </summary>
        public override INavigatableViewModel Parent => _parentPage;

        /// <summary>
        ///     Gets the navigation name.
        /// </summary>
        public override string NavigationName { get; }

        /// <summary>
        ///     Gets the subheading.
        /// </summary>
        public override string NavigationSubheading => !IsActive
            ? "(Inactive)"
            : "(" + (IsConnected ? "Connected" : "Disconnected") +
              (IsActive
                  ? $", {VisibleRegions.First().Width} x {VisibleRegions.First().Height} @ {VisibleRegions.First().X}, {VisibleRegions.First().Y}"
                  : string.Empty) +
              ")";

        /// <summary>
        ///     Gets the index of this output.
        /// </summary>
        public int Index { get; }

        /// <summary>
        ///     Gets the displayed index
        /// </summary>
        public int DisplayedIndex => Index + 1;

        /// <summary>
        ///     Gets the admin screen index mapping.
        /// </summary>
        public int? ScreenIndex { get; }

        /// <summary>
        ///     Gets whether the output is active.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                if (ChangeAndNotify(ref _isActive, value))
                {
                    OnNamedPropertyChanged(nameof(NavigationSubheading));
                    OnNamedPropertyChanged(nameof(IsPixelFormatValid));
                }
            }
        }

        /// <summary>
        ///     Gets whether a display is connected
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                if (ChangeAndNotify(ref _isConnected, value))
                {
                    OnNamedPropertyChanged(nameof(NavigationSubheading));
                    OnNamedPropertyChanged(nameof(IsPixelFormatValid));
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets whether this view model is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { ChangeAndNotify(ref _isHighlighted, value); }
        }

        /// <summary>
        ///     Gets whether output has an image source (i.e., the screen diagram).
        /// </summary>
        public bool HasImageSource => ImageSource != null;

        /// <summary>
        ///     Gets the cropped display bitmap.
        /// </summary>
        public CroppedBitmap ImageSource
        {
            get { return _imageSource; }
            private set { ChangeAndNotify(ref _imageSource, value); }
        }

        /// <summary>
        ///     Gets the screen size.
        /// </summary>
        public Size ScreenSize
        {
            get { return _screenSize; }
            private set { ChangeAndNotify(ref _screenSize, value); }
        }

        /// <summary>
        ///     Gets whether HDCP is supported.
        /// </summary>
        public bool? IsHdcpSupported
        {
            // An output that reports HDCP as enabled is always shown as supporting HDCP, even if
            // the stored support flag is false or unknown.
            get { return IsHdcpEnabled ? true : _isHdcpSupported; }
            private set { ChangeAndNotify(ref _isHdcpSupported, value); }
        }

        /// <summary>
        ///     Gets whether HDCP is enabled.
        /// </summary>
        public bool IsHdcpEnabled
        {
            get { return _isHdcpEnabled; }
            private set
            {
                if (ChangeAndNotify(ref _isHdcpEnabled, value))
                {
                    OnNamedPropertyChanged(nameof(IsHdcpSupported));
                    OnNamedPropertyChanged(nameof(RawHdcpStatus));
                    OnNamedPropertyChanged(nameof(HdcpStatus));
                }
            }
        }

        /// <summary>
        ///     Gets the raw HDCP status.
        /// </summary>
        public HdcpAuthResultCode RawHdcpStatus
        {
            // The same applies to status: an enabled output always reports Success whatever raw
            // code is stored, which is why IsHdcpEnabled also raises change notifications for the
            // two status properties.
            get { return IsHdcpEnabled ? HdcpAuthResultCode.Success : _rawHdcpStatus; }
            private set
            {
                if (ChangeAndNotify(ref _rawHdcpStatus, value))
                    OnNamedPropertyChanged(nameof(HdcpStatus));
            }
        }

        /// <summary>
        ///     Gets the HDCP status.
        /// </summary>
        public string HdcpStatus => RawHdcpStatus.ToHumanString();

        /// <summary>
        ///     Gets whether the preview rectangles are outdated.
        /// </summary>
        public bool IsPreviewRectangleOutdated
        {
            get { return _isPreviewRectangleOutdated; }
            private set { ChangeAndNotify(ref _isPreviewRectangleOutdated, value); }
        }

        /// <summary>
        ///     Gets the preview rectangles.
        /// </summary>
        public ObservableCollection<Rectangle> PreviewRectangles => _previewRectangles;

        /// <summary>
        ///     Gets the desktop regions.
        /// </summary>
        public ObservableCollection<Rectangle> TargetRegions => _targetRegions;

        /// <summary>
        ///     Gets the visible regions.
        /// </summary>
        public ObservableCollection<Rectangle> VisibleRegions => _visibleRegions;

        /// <summary>
        ///     Gets the raw twin status code.
        /// </summary>
        public TwinErrorCode? RawTwinStatus
        {
            get { return _rawTwinStatus; }
            private set
            {
                if (ChangeAndNotify(ref _rawTwinStatus, value))
                    OnNamedPropertyChanged(nameof(TwinStatus));
            }
        }

        /// <summary>
        ///     Gets the twin status code.
        /// </summary>
        public string TwinStatus => RawTwinStatus.ToHumanString();

        /// <summary>
        ///     Gets the current raw pixel format.
        /// </summary>
        public OutputPixelFormat? RawPixelFormat
        {
            get { return _rawPixelFormat; }
            private set
            {
                if (ChangeAndNotify(ref _rawPixelFormat, value))
                {
                    OnNamedPropertyChanged(nameof(PixelFormat));
                    OnNamedPropertyChanged(nameof(IsPixelFormatValid));
                }
            }
        }

        /// <summary>
        ///     Gets the current pixel format.
        /// </summary>
        public string PixelFormat => RawPixelFormat.ToHumanString();

        /// <summary>
        ///     Gets whether the pixel format is valid.
        /// </summary>
        public bool IsPixelFormatValid => IsActive && IsConnected && _rawPixelFormat.HasValue &&
                                          _rawPixelFormat.Value != OutputPixelFormat.Disabled;

        /// <summary>
        ///     Gets whether active timings are valid.
        /// </summary>
        public bool IsActiveTimingsValid => ActiveTimings != null;

        /// <summary>
        ///     Gets the output timings.
        /// </summary>
        public DisplayTimingsViewModel ActiveTimings
        {
            get { return _activeTimings; }
            private set
            {
                if (ChangeAndNotify(ref _activeTimings, value))
                    OnNamedPropertyChanged(nameof(IsActiveTimingsValid));
            }
        }

        /// <summary>
        ///     Gets whether EDID is valid.
        /// </summary>
        public bool IsEdidValid => Edid != null;

        /// <summary>
        ///     Gets the output EDID.
        /// </summary>
        public DisplayEdidViewModel Edid
        {
            get { return _edid; }
            private set
            {
                if (ChangeAndNotify(ref _edid, value))
                    OnNamedPropertyChanged(nameof(IsEdidValid));
            }
        }

        /// <summary>
        ///     Gets whether the display connection is possible.
        /// </summary>
        public bool IsDisplayConnectionPossible
        {
            get { return _isDisplayConnectionPossible; }
            private set { ChangeAndNotify(ref _isDisplayConnectionPossible, value); }
        }

        /// <summary>
        /// Gets whether the display connection is busy.
        /// </summary>
        public bool IsDisplayConnectionBusy => _displayBackgroundActionCount > 0;

        /// <summary>
        ///     Gets whether the display connection is valid.
        /// </summary>
        public bool IsDisplayConnectionValid => DisplayConnection != null;

        /// <summary>
        ///     Gets the display connection
        /// </summary>
        public IDisplay DisplayConnection
        {
            get { return _displayConnection; }
            private set
            {
                if (ChangeAndNotify(ref _displayConnection, value))
                    OnNamedPropertyChanged(nameof(IsDisplayConnectionValid));
            }
        }

        /// <summary>
        ///     Gets or sets whether to retry a display connection.
        /// </summary>
        [DependentValidation(typeof (GraphicsCardOutputInformationPageViewModel), nameof(TimeToConnect))]
        public bool WillRetryDisplayConnection
        {
            get { return _willRetryConnect; }
            set { ChangeAndNotify(ref _willRetryConnect, value); }
        }

        /// <summary>
        ///     Gets or sets the amount of time until the device we try to reconnect.
        /// </summary>
        [DependentValidation(typeof (GraphicsCardOutputInformationPageViewModel), nameof(WillRetryDisplayConnection))]
        public TimeSpan? TimeToConnect
        {
            get { return _timeToConnect; }
            set
            {
                if (ChangeAndNotify(ref _timeToConnect, value))
                    OnNamedPropertyChanged(nameof(TimeToConnectProgress));
            }
        }

        /// <summary>
        ///     Gets the time remaining in progress percentage.
        /// </summary>
        public double TimeToConnectProgress
        {
            get
            {
                double progress = 100;
                double? timeToConnectSeconds = TimeToConnect?.TotalSeconds;
                double reconnectTimeSeconds = ReconnectTime.TotalSeconds;
                // The bar shows the remaining fraction of the 30 s wait. For example, with 12 s
                // left, 100 × 12 / 30 = 40. With no countdown the value is 100.
                double? timeToConnectProgress = timeToConnectSeconds/reconnectTimeSeconds;

                return progress*(timeToConnectProgress ?? 1);
            }
        }
        
        /// <summary>
        ///     Gets the port diagnostics of this output.
        /// </summary>
        public PortDiagnosticsViewModel Diagnostics
        {
            get { return _diagnostics; }
            private set { ChangeAndNotify(ref _diagnostics, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        ///     Recalculates the preview rectangles.
        /// </summary>
        public void RecalculatePreviewRectangles()
        {
            try
            {
                _previewRectangles.Clear();

                // Get all active outputs
                List<GraphicsCardOutputInformationPageViewModel> cachedAllActiveOutputs =
                    _systemDiagnosticsViewModel.GraphicsCards.AllOutputs.Where(o => o.IsActive).ToList();

                // If the display image is null, or there are no active outputs, return.
                if (_systemDiagnosticsViewModel.DesktopSnapshot == null || !cachedAllActiveOutputs.Any())
                    return;

                // Calculate the origin X desktop point
                int originX = cachedAllActiveOutputs.SelectMany(activeOutput => activeOutput.VisibleRegions)
                    .Min(visibleRegion => visibleRegion.Left);

                // Calculate the origin Y desktop point
                int originY = cachedAllActiveOutputs.SelectMany(activeOutput => activeOutput.VisibleRegions)
                    .Min(visibleRegion => visibleRegion.Top);

                // The horizontal scale factor is used for both axes, which assumes the snapshot
                // keeps the desktop's aspect ratio. For example, a 960 px wide snapshot of a 3840
                // wide desktop gives 0.25, so a region at 1920,0 sized 1920×1080 maps to 480,0
                // sized 480×270.
                var screenRatioX = (double) _systemDiagnosticsViewModel.DesktopSnapshot.PixelWidth/
                                   _systemDiagnosticsViewModel.DesktopRectangle.Width;

                // Iterate the visible regions of this output and map them to the cropped viewport
                foreach (Rectangle visibleRegion in VisibleRegions)
                    _previewRectangles.Add(
                        new Rectangle((int) Math.Ceiling((visibleRegion.X - originX)*screenRatioX),
                            (int) Math.Ceiling((visibleRegion.Y - originY)*screenRatioX),
                            (int) Math.Floor(visibleRegion.Width*screenRatioX),
                            (int) Math.Floor(visibleRegion.Height*screenRatioX)));
            }
            finally
            {
                IsPreviewRectangleOutdated = false;
            }
        }

        /// <summary>
        ///     Updates the cropped desktop.
        /// </summary>
        public void UpdateCroppedDesktop()
        {
            // Get the visible rectangle
            Rectangle visibleRectangle = VisibleRegions.FirstOrDefault();
            Rectangle previewRectangle = PreviewRectangles.FirstOrDefault();

            // If the screenshot is not here, return
            if (_systemDiagnosticsViewModel.DesktopSnapshot == null || visibleRectangle.IsEmpty)
            {
                ImageSource = null;
                ScreenSize = Size.Empty;
                return;
            }

            try
            {
                // The crop uses the first preview rectangle. A rectangle outside the snapshot
                // makes CroppedBitmap throw, and the catch below keeps the size but drops the
                // image.
                ImageSource = new CroppedBitmap(_systemDiagnosticsViewModel.DesktopSnapshot,
                    new Int32Rect(previewRectangle.X, previewRectangle.Y, previewRectangle.Width,
                        previewRectangle.Height));
                // The display size is half the cropped pixel size. For example, a 480×270 crop is
                // shown at 240×135.
                ScreenSize = new Size(previewRectangle.Width/2.0, previewRectangle.Height/2.0);
            }
            catch
            {
                ImageSource = null;
                ScreenSize = new Size(previewRectangle.Width/2.0, previewRectangle.Height/2.0);
            }
        }

        /// <summary>
        ///     Method which is invoked when diagnostics are updated.
        /// </summary>
        /// <param name="newDiagnostics">New diagnostics</param>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            // Locate the output
            GraphicsCardDiagnostics graphicsCard = newDiagnostics.DeviceTree.FindCard<GraphicsCardDiagnostics>(
                _parentPage.ChassisIndex,
                _parentPage.SlotIndex);
            // The output is matched by Index within the card found by chassis and slot. When
            // either the card or the output is missing, the update is ignored and the previous
            // values are kept.
            OutputDiagnostics outputDiagnostics = graphicsCard?.Outputs.FirstOrDefault(output => output.Index == Index);

            // If the output could not be found, do nothing
            if (outputDiagnostics != null)
                OnDiagnosticsUpdated(outputDiagnostics);
        }

        /// <summary>
        ///     Method which is invoked whenever the validation rules for this object should be setup.
        /// </summary>
        protected override void SetupValidationRulesOverride()
        {
            // Setup an Output group
            AddValidatedField(nameof(DisplayedIndex));
            AddValidatedField(nameof(TargetRegions));
            AddValidatedField(nameof(VisibleRegions));
            AddValidatedField(nameof(TwinStatus), () =>
            {
                if (IsActive)
                {
                    if (RawTwinStatus == null)
                        return CreateResultForRule(ValidationRule.TwinStatusIsInvalid);
                    if (RawTwinStatus.Value != TwinErrorCode.NoError)
                        return CreateResultForRule(ValidationRule.TwinStatusRaisedIssue);
                }
                return CreateResultForRule(ValidationRule.NoChecksNeeded);
            });
            AddToGroup("Output", nameof(DisplayedIndex), nameof(TargetRegions), nameof(VisibleRegions),
                nameof(TwinStatus));

            AddValidatedField(nameof(IsActive));

            // Setup a Connected Display group
            AddValidatedField(nameof(IsConnected), () =>
                IsActive
                    ? IsConnected ? IsEdidValid ? CreateResultForRule(ValidationRule.NoChecksNeeded) : CreateResultForRule(ValidationRule.EdidDataMissing) : CreateResultForRule(ValidationRule.GraphicsCardOutputDoesNotHaveAviMonitorAttached) : CreateResultForRule(ValidationRule.NoChecksNeeded));
            AddValidatedField(nameof(IsHdcpSupported));
            AddValidatedField(nameof(IsHdcpEnabled), () =>
            {
                // This validation rule executes a check to ensure we want to turn HDCP on, but a capture card
                // Tells us it cannot. If so, that means it should be enabled, but we failed to enable it. We ask the
                // capture card because the system might exclusively use an HDCP stripper.
                if (IsConnected && _systemDiagnosticsViewModel.CaptureCards.AllInputs.Any(input => input.IsHdcpEnabled == true))
                {
                    if (IsHdcpSupported != null && !IsHdcpEnabled)
                    {
                        if (!IsHdcpSupported.Value)
                            return CreateResultForRule(ValidationRule.GraphicsCardNoHdcp);
                    }
                }
                return CreateResultForRule(ValidationRule.NoChecksNeeded);
            });
            // NotAuthenticated counts as acceptable, just like Success. Only other codes on a
            // connected output raise an issue.
            AddValidatedField(nameof(HdcpStatus), () =>
                !IsConnected || RawHdcpStatus == HdcpAuthResultCode.Success ||
                RawHdcpStatus == HdcpAuthResultCode.NotAuthenticated
                    ? CreateResultForRule(ValidationRule.NoChecksNeeded)
                    : CreateResultForRule(ValidationRule.HdcpIssueRaisedOnOutput));
            AddValidatedField(nameof(PixelFormat));
            AddToGroup("ConnectedDisplay", nameof(IsActive), nameof(IsConnected), nameof(IsHdcpSupported),
                nameof(IsHdcpEnabled), nameof(HdcpStatus), nameof(PixelFormat));

            // Setup active timings
            if (ActiveTimings == null)
                AddValidatedField(nameof(ActiveTimings));
            else
                AddValidatedChild(nameof(ActiveTimings), ActiveTimings);

            // Setup EDID
            if (Edid == null)
                AddValidatedField(nameof(Edid));
            else
                AddValidatedChild(nameof(Edid), Edid);

            // Setup display info connection stuffs
            ConnectDisplayValidators();

            // Setup board diagnostic tests
            if (Diagnostics == null)
                AddValidatedField(nameof(Diagnostics));
            else
                AddValidatedChild(nameof(Diagnostics), Diagnostics);
        }

        /// <summary>
        ///     Method which is invoked when diagnostics have been updated.
        /// </summary>
        /// <param name="outputDiagnostics">The output diagnostics</param>
        private void OnDiagnosticsUpdated(OutputDiagnostics outputDiagnostics)
        {
            // Update cropped desktop
            if (_applicationService.IsSystemBlueprintVisible)
                UpdateCroppedDesktop();

            // Store basic information
            IsActive = outputDiagnostics.IsActive && 
                outputDiagnostics.DesktopRectangle != null && 
                outputDiagnostics.VisibleRectangle != null;
            IsConnected = outputDiagnostics.IsConnected;
            IsHdcpSupported = outputDiagnostics.IsHdcpSupported;
            IsHdcpEnabled = outputDiagnostics.IsHdcpEnabled;
            RawHdcpStatus = outputDiagnostics.HdcpStatus;

            // Manage target regions
            TargetRegions.Clear();
            if (outputDiagnostics.AllDesktopRectangles == null)
                TargetRegions.Add(outputDiagnostics.DesktopRectangle ?? Rectangle.Empty);
            else
                foreach (Rectangle desktopRectangle in outputDiagnostics.AllDesktopRectangles)
                    TargetRegions.Add(desktopRectangle);

            // Manage visible regions
            VisibleRegions.Clear();
            if (outputDiagnostics.AllVisibleRectangles == null)
                VisibleRegions.Add(outputDiagnostics.VisibleRectangle ?? Rectangle.Empty);
            else
                foreach (Rectangle visibleRectangle in outputDiagnostics.AllVisibleRectangles)
                    VisibleRegions.Add(visibleRectangle);

            // Manage twin status
            RawTwinStatus = outputDiagnostics.TwinStatusCode;

            // Manage pixel format
            RawPixelFormat = outputDiagnostics.PixelFormat;
            
            // Update active timings
            if (outputDiagnostics.ActiveTimings == null)
            {
                // Once timings are gone, the child is replaced by a plain field. Nothing is done
                // when they were already absent, which avoids removing and adding again on every
                // update.
                if (ActiveTimings != null)
                {
                    RemoveValidatable(nameof(ActiveTimings));
                    ActiveTimings = null;
                    AddValidatedField(nameof(ActiveTimings));
                }
            }
            else if (ActiveTimings != null)
            {
                // The existing child is updated in place, so its validators stay registered and
                // are not rebuilt on every update.
                ActiveTimings.OnDiagnosticsUpdated(outputDiagnostics.ActiveTimings);
            }
            else
            {
                RemoveValidatable(nameof(ActiveTimings));
                ActiveTimings = new DisplayTimingsViewModel(outputDiagnostics.ActiveTimings);
                AddValidatedChild(nameof(ActiveTimings), ActiveTimings);
            }
            
            // Update EDID
            if (outputDiagnostics.Edid == null)
            {
                if (Edid != null)
                {
                    RemoveValidatable(nameof(Edid));
                    Edid = null;
                    AddValidatedField(nameof(Edid));
                }
            }
            else if (Edid != null)
            {
                Edid.OnDiagnosticsUpdated(outputDiagnostics.Edid);
            }
            else
            {
                RemoveValidatable(nameof(Edid));
                Edid = new DisplayEdidViewModel(outputDiagnostics.Edid);
                AddValidatedChild(nameof(Edid), Edid);
            }

            // Setup board diagnostics
            var displayPortOutputPortDiagnostics =
                outputDiagnostics.Diagnostics as DisplayPortOutputPortDiagnostics;
            // The port kind may change between updates. A view model of the wrong type is replaced
            // and not updated.
            if (displayPortOutputPortDiagnostics != null)
            {
                var model = Diagnostics as DisplayPortPortDiagnosticsViewModel;
                if (model != null)
                {
                    model.OnDiagnosticsUpdated(displayPortOutputPortDiagnostics);
                }
                else
                {
                    RemoveValidatable("Diagnostics");
                    Diagnostics = new DisplayPortPortDiagnosticsViewModel(this,
                        displayPortOutputPortDiagnostics);
                    AddValidatedChild(nameof(Diagnostics), Diagnostics);
                }
            }
            var hdmiPortOutputDiagnostics =
                outputDiagnostics.Diagnostics as HdmiOutputPortDiagnostics;
            if (hdmiPortOutputDiagnostics != null)
            {
                var model = Diagnostics as HdmiPortDiagnosticsViewModel;
                if (model != null)
                {
                    model.OnDiagnosticsUpdated(hdmiPortOutputDiagnostics);
                }
                else
                {
                    RemoveValidatable(nameof(Diagnostics));
                    Diagnostics = new HdmiPortDiagnosticsViewModel(hdmiPortOutputDiagnostics);
                    AddValidatedChild(nameof(Diagnostics), Diagnostics);
                }
            }
            var fpgaSplitterPortDiagnostics =
                outputDiagnostics.Diagnostics as FpagSplitterOutputPortDiagnostics;
            if (fpgaSplitterPortDiagnostics != null)
            {
                var model = Diagnostics as FpgaSplitterPortDiagnosticsViewModel;
                if (model != null)
                {
                    model.OnDiagnosticsUpdated(fpgaSplitterPortDiagnostics);
                }
                else
                {
                    RemoveValidatable(nameof(Diagnostics));
                    Diagnostics = new FpgaSplitterPortDiagnosticsViewModel(fpgaSplitterPortDiagnostics);
                    AddValidatedChild(nameof(Diagnostics), Diagnostics);
                }
            }
            // When the output reports no known port diagnostics, the child is dropped and the name
            // is kept as a plain field.
            if (displayPortOutputPortDiagnostics == null && hdmiPortOutputDiagnostics == null && 
                fpgaSplitterPortDiagnostics == null && Diagnostics != null)
            {
                RemoveValidatable(nameof(Diagnostics));
                Diagnostics = null;
                AddValidatedField(nameof(Diagnostics));
            }
        }

        /// <summary>
        ///     Connects the validations for a new display.
        /// </summary>
        private void ConnectDisplayValidators()
        {
            // Setup a DisplayConnection group
            AddValidatedField("DisplayInfoConnectionState", () =>
                IsDisplayConnectionPossible && !IsDisplayConnectionValid
                    ? _retryCount < 2
                        ? CreateResultForRule(ValidationRule.GraphicsCardOutputConnectionFailed)
                        : CreateResultForRule(ValidationRule.GraphicsCardOutputFailedToReconnect)
                    : CreateResultForRule(ValidationRule.NoChecksNeeded));
            AddToGroup("DisplayConnection", "DisplayInfoConnectionState");

            // Setup arbitrary data points based on the display
            if (DisplayConnection != null)
            {
                _additionalDisplayFields = new List<string>();
                AddValidatedField("DisplayInfo_Manufacturer");
                AddValidatedField("DisplayInfo_Model");
                AddValidatedField("DisplayInfo_Serial Number");
                AddValidatedField("DisplayInfo_Power");
                AddValidatedField("DisplayInfo_Power Level");
                AddValidatedField("DisplayInfo_Brightness");
                AddValidatedField("DisplayInfo_Contrast");
                AddValidatedField("DisplayInfo_Backlight Brightness");
                AddValidatedField("DisplayInfo_Display Memory");
                AddToGroup("DisplayConnection", "DisplayInfo_Manufacturer", "DisplayInfo_Model",
                    "DisplayInfo_Serial Number", "DisplayInfo_Power",
                    "DisplayInfo_Power Level", "DisplayInfo_Brightness", "DisplayInfo_Contrast",
                    "DisplayInfo_Backlight Brightness", "DisplayInfo_Display Memory");

                // Manage each fan
                IReadOnlyList<IFanSensor> fans = DisplayConnection.Fans;
                for (var fanIndex = 0; fanIndex < fans.Count; fanIndex++)
                {
                    // Get the display fan
                    IFanSensor displayFan = fans[fanIndex];

                    // Create the fan
                    int inlineFanIndex = fanIndex;
                    AddValidatedField("DisplayInfo_" + displayFan.Name, () =>
                    {
                        // Ensure we do not access the monitor
                        if (IsDisplayConnectionBusy)
                            return CreateResultForRule(ValidationRule.NoChecksNeeded);

                        try
                        {
                            // Get the inline fan display
                            IFanSensor inlineDisplayFan = DisplayConnection.Fans[inlineFanIndex];
                            return inlineDisplayFan.AlarmState == AlarmState.Danger
                                ? CreateResultForRule(ValidationRule.DisplayDangerousSensorValue)
                                : inlineDisplayFan.AlarmState == AlarmState.Warning
                                    ? CreateResultForRule(ValidationRule.DisplayInvalidSensorValue)
                                    : CreateResultForRule(ValidationRule.NoChecksNeeded);
                        }
                        catch (Exception ex)
                        {
                            // Hey, this can happen if we disconnected
                            OnConnectionIssue(ex);
                            return CreateResultForRule(ValidationRule.NoChecksNeeded);
                        }
                    });
                    AddToGroup("DisplayConnection", "DisplayInfo_" + displayFan.Name);
                    _additionalDisplayFields.Add("DisplayInfo_" + displayFan.Name);
                }

                // Manage each temperature sensor
                IReadOnlyList<ITemperatureSensor> tempSensors = DisplayConnection.TemperatureSensors;
                for (var tempSensorIndex = 0; tempSensorIndex < tempSensors.Count; tempSensorIndex++)
                {
                    // Get the display sensor
                    ITemperatureSensor displaySensor = tempSensors[tempSensorIndex];

                    // Create the sensor
                    int inlineTempSensorIndex = tempSensorIndex;
                    AddValidatedField("DisplayInfo_" + displaySensor.Name, () =>
                    {
                        // Ensure we do not access the monitor
                        if (IsDisplayConnectionBusy)
                            return CreateResultForRule(ValidationRule.NoChecksNeeded);

                        try
                        {
                            // Get the inline display sensor
                            ITemperatureSensor inlineDisplaySensor = DisplayConnection.TemperatureSensors[inlineTempSensorIndex];
                            return inlineDisplaySensor.AlarmState == AlarmState.Danger
                                ? CreateResultForRule(ValidationRule.DisplayDangerousTemperatureSensorValue)
                                : inlineDisplaySensor.AlarmState == AlarmState.Warning
                                    ? CreateResultForRule(ValidationRule.DisplayInvalidTemperatureSensorValue)
                                    : CreateResultForRule(ValidationRule.NoChecksNeeded);
                        }
                        catch (Exception ex)
                        {
                            // Hey, this can happen if we disconnected
                            OnConnectionIssue(ex);
                            return CreateResultForRule(ValidationRule.NoChecksNeeded);
                        }
                    });
                    AddToGroup("DisplayConnection", "DisplayInfo_" + displaySensor.Name);
                    _additionalDisplayFields.Add("DisplayInfo_" + displaySensor.Name);
                }
            }
        }

        /// <summary>
        ///     Disconnects the validations for a new display.
        /// </summary>
        private void DisconnectDisplayValidators()
        {
            // The group removed here is the "DisplayConnection" group set up by
            // ConnectDisplayValidators. Removing it along with every field name lets a reconnect
            // rebuild the group without duplicates.
            RemoveValidatable("DisplayConnection");
            RemoveValidatable("DisplayInfoConnectionState");
            RemoveValidatable("DisplayInfo_Manufacturer");
            RemoveValidatable("DisplayInfo_Model");
            RemoveValidatable("DisplayInfo_Serial Number");
            RemoveValidatable("DisplayInfo_Power");
            RemoveValidatable("DisplayInfo_Power Level");
            RemoveValidatable("DisplayInfo_Brightness");
            RemoveValidatable("DisplayInfo_Contrast");
            RemoveValidatable("DisplayInfo_Backlight Brightness");
            RemoveValidatable("DisplayInfo_Display Memory");

            // Remove arbitrary data points
            if (_additionalDisplayFields != null)
            {
                foreach (string additionalDisplayField in _additionalDisplayFields)
                    RemoveValidatable(additionalDisplayField);

                _additionalDisplayFields.Clear();
            }

            RemoveGroup("DisplayConnection");
        }

        /// <summary>
        ///     Executes the specified action on the display.
        /// </summary>
        /// <param name="action">Action to perform</param>
        private void DisplayBackgroundAction(Action action)
        {
            // Lock the access of the background action methods
            lock (_backgroundActionLock)
            {
                // Get a reference the previous background action.
                // We need to add an operation to the task queue from within the main UI thread, thus we ensure
                // that the previous background action is referenced BEFORE the action is submitted.
                Task previousBackgroundAction = _backgroundActionTask;

                // Attach the current background action by creating a new task
                _backgroundActionTask = Task.Run(async () =>
                {
                    // This can happen simultaneously across many threads, therefore
                    // we need to Interlocked this...we can all assume that this is thread safe.
                    Interlocked.Increment(ref _displayBackgroundActionCount);
                    // Busy is raised before the action waits on its predecessor, so
                    // IsDisplayConnectionBusy counts actions that are queued as well as the one
                    // that is running. Property changes are raised on the dispatcher because this
                    // code runs on a pool thread.
                    await Application.Current.Dispatcher.InvokeAsync(
                        () => OnNamedPropertyChanged(nameof(IsDisplayConnectionBusy)));

                    // Perform the action after the previous one has completed
                    try
                    {
                        // A predecessor that failed or threw is awaited inside the try, so its
                        // exception is traced here and the chain carries on instead of stopping.
                        if (previousBackgroundAction != null)
                            await previousBackgroundAction;

                        action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("A problem occurred while performing a background action on a display");
                        Trace.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        // The decrement sits in finally so the busy count goes back down even when
                        // the action throws. Without it IsDisplayConnectionBusy would stay true
                        // and the reconnect timer and sensor validators would stop working.
                        Interlocked.Decrement(ref _displayBackgroundActionCount);
                        await Application.Current.Dispatcher.InvokeAsync(
                            () => OnNamedPropertyChanged(nameof(IsDisplayConnectionBusy)));
                    }
                });
            }
        }

        /// <summary>
        ///     Executes the specified action on the display asynchronously.
        /// </summary>
        /// <param name="action">Action to perform</param>
        private void DisplayBackgroundActionAsync(Func<Task> action)
        {
            // Lock the access of the background action methods
            lock (_backgroundActionLock)
            {
                // Get a reference the previous background action.
                // We need to add an operation to the task queue from within the main UI thread, thus we ensure
                // that the previous background action is referenced BEFORE the action is submitted.
                Task previousBackgroundAction = _backgroundActionTask;

                // Attach the current background action by creating a new task
                _backgroundActionTask = Task.Run(async () =>
                {
                    // This can happen simultaneously across many threads, therefore
                    // we need to Interlocked this...we can all assume that this is thread safe.
                    Interlocked.Increment(ref _displayBackgroundActionCount);
                    await Application.Current.Dispatcher.InvokeAsync(
                        () => OnNamedPropertyChanged(nameof(IsDisplayConnectionBusy)));

                    // Perform the action after the previous one has completed
                    try
                    {
                        if (previousBackgroundAction != null)
                            await previousBackgroundAction;

                        // The delegate's task is awaited so that the slot is held until the whole
                        // connect sequence, including its dispatcher calls, has completed.
                        await action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("A problem occurred while performing a background action on a display");
                        Trace.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _displayBackgroundActionCount);
                        await Application.Current.Dispatcher.InvokeAsync(
                            () => OnNamedPropertyChanged(nameof(IsDisplayConnectionBusy)));
                    }
                });
            }
        }

        /// <summary>
        /// Discovers the display connection.
        /// </summary>
        private void DiscoverDisplayConnection()
        {
            // Now we can try to connect...first of all, do we have an index?
            IsDisplayConnectionPossible = true;

            // Discover a new connection
            DisplayBackgroundActionAsync(ConnectDisplayInternalAsync);
        }

        /// <summary>
        ///     Invoked whenever a connection issue is fired.
        /// </summary>
        /// <param name="ex"></param>
        private void OnConnectionIssue(Exception ex)
        {
            // The exception itself is not inspected. Any read failure leads to a queued
            // disconnect, and that disconnect runs after any actions already waiting.
            DisplayBackgroundAction(DisconnectDisplayInternal);
        }

        /// <summary>
        ///     Connects to the display asynchronously while in an async action on the display.
        /// </summary>
        private async Task ConnectDisplayInternalAsync()
        {
            // Always disconnect the existing display
            try
            {
                // Disconnect the display
                DisconnectDisplayInternal();

                // If the display is not present, return
                if (!ScreenIndex.HasValue)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                        IsDisplayConnectionPossible = false);
                    return;
                }

                // Wrap the connection
                DisplayScreenInfo displayInfo = null;
                try
                {
                    // Try to locate the display device on the device tree
                    displayInfo = await _diagnosticsService.TryGetDisplayByScreenAsync(ScreenIndex.Value);

                    // The communication channel with WMI is clear.
                    _failedToTalkWithManagementApi = false;

                    // If we cannot find the device, inform the display disconnection
                    if (displayInfo == null)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                            IsDisplayConnectionPossible = false);
                    }
                    // Inform that no connection is possible if this is not supported
                    else if (!displayInfo.IsSupported || !displayInfo.IsConfigured)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                            IsDisplayConnectionPossible = false);
                    }
                    // If control cannot be attached at the moment, schedule another connection attempt
                    else if (displayInfo.Display == null)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                            IsDisplayConnectionPossible = true);
                    }
                }
                catch
                {
                    // When the lookup throws, connecting is marked impossible but this flag is
                    // set, so the reconnect timer keeps retrying every 30 s.
                    _failedToTalkWithManagementApi = true;
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                        IsDisplayConnectionPossible = false);
                }

                // Render validators
                await Application.Current.Dispatcher.InvokeAsync(() => _systemDiagnosticsViewModel.WithHaltedValidation(
                    () =>
                    {
                        // Store the display, if we have found one
                        DisplayConnection = displayInfo?.Display;
                        if (DisplayConnection != null)
                        {
                            // Store that we have successfully connected
                            _retryCount = 0;

                            // Try to connect
                            DisplayConnection.ConnectionLost += OnManagementDispayConnectionLost;
                            IsDisplayConnectionPossible = true;
                        }

                        // Setup validations
                        DisconnectDisplayValidators();
                        ConnectDisplayValidators();
                    }));
            }
            finally
            {
                // This is set in finally so that the reconnect timer starts running even when the
                // first attempt threw, and not only after a success.
                _hasPerformedConnect = true;
            }
        }

        /// <summary>
        ///     Disconnects the display.
        /// </summary>
        private void DisconnectDisplayInternal()
        {
            // If the server connection is not present return
            if (DisplayConnection == null)
                return;

            // Try to close the display info connection
            DisplayConnection.ConnectionLost -= OnManagementDispayConnectionLost;
            try
            {
                DisplayConnection.Dispose();
            }
            catch
            {
            }

            // Remove the instance
            Application.Current.Dispatcher.Invoke(() => _systemDiagnosticsViewModel.WithHaltedValidation(() =>
            {
                // Setup the display to null
                DisplayConnection = null;

                // Setup validations
                DisconnectDisplayValidators();
                // Connect is called after disconnect so the connection-state rule comes back. With
                // DisplayConnection now null, it reports a failure whenever connecting is still
                // marked possible.
                ConnectDisplayValidators();
            }));
        }


        /// <summary>
        ///     Executes the reconnect display command.
        /// </summary>
        /// <param name="param">Command parameter</param>
        private void ReconnectDisplayCommandExecute(object param)
        {
            DisplayBackgroundActionAsync(ConnectDisplayInternalAsync);
        }

        /// <summary>
        ///     Method which is invoked when the management display connection is lost
        /// </summary>
        private void OnManagementDispayConnectionLost(object sender, EventArgs e)
        {
            // This may be raised on any thread, so the disconnect goes through the serialized
            // queue and does not touch the connection directly.
            DisplayBackgroundAction(DisconnectDisplayInternal);
        }

        /// <summary>
        ///     Checks whether the refresh properties command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        /// <returns></returns>
        private bool RefreshPropertiesCommandCanExecute(object parameter)
        {
            // Refreshing needs both a property list as the parameter and a live connection.
            return (parameter is DisplayPropertiesList) && (DisplayConnection != null);
        }

        /// <summary>
        ///     Executes the refresh properties command.
        /// </summary>
        /// <param name="parameter">Parameter</param>
        private async void RefreshPropertiesCommandExecute(object parameter)
        {
            var settingList = parameter as DisplayPropertiesList;
            if (settingList != null)
                await settingList.Refresh();
        }

        /// <summary>
        ///     Method that is invoked when the display reconnection timer ticks.
        /// </summary>
        /// <param name="sender">Object sending the tick notification</param>
        /// <param name="e">Event data</param>
        private void OnManagementReconnectTimerTick(object sender, EventArgs e)
        {
            // If we cannot retry, revert the parameters
            if (!_hasPerformedConnect ||
                (!IsDisplayConnectionPossible && !_failedToTalkWithManagementApi) ||
                IsDisplayConnectionBusy || IsDisplayConnectionValid)
            {
                TimeToConnect = null;
                // The last tick time is stamped even while idle, so the first active tick
                // subtracts only about one 50 ms interval and not the whole idle period.
                _lastExecuteTime = DateTime.Now;
                WillRetryDisplayConnection = false;
                return;
            }

            WillRetryDisplayConnection = true;

            // Check if we are disabled before
            if (TimeToConnect == null)
                TimeToConnect = ReconnectTime;

            // Remove the timespan difference from the execution time
            if (_lastExecuteTime != null)
            {
                // The countdown uses wall-clock time measured between ticks and not the timer
                // interval, because DispatcherTimer ticks can be late. For example, a tick
                // arriving 80 ms after the previous one takes 80 ms off the 30 s.
                TimeSpan? elapsedTime = DateTime.Now - _lastExecuteTime;
                TimeToConnect -= elapsedTime;

                // Automatically attempt a reconnect
                if (TimeToConnect?.TotalSeconds <= 0)
                {
                    // Reset the time to connect variable, we want to connect in the background
                    TimeToConnect = null;

                    // Update the number of retries
                    _retryCount++;

                    // Reconnect display
                    DisplayBackgroundActionAsync(ConnectDisplayInternalAsync);
                }
            }

            // Update last execution time
            _lastExecuteTime = DateTime.Now;
        }
        #endregion
    }
}
