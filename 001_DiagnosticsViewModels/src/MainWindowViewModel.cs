using System;
using System.Collections.ObjectModel;
using System.Linq;
using Diagnostics.Resources;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Services;
using DisplayInfo.Controls.ViewModels;
using Diagnostics.Model.Snapshots;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// A view model for the main window.
    /// </summary>
    public sealed class MainWindowViewModel : ViewModel
    {
        #region Fields

        private readonly IApplicationService _applicationService;
        private readonly IDialogService _dialogService;
        private readonly ISettingsService _settingsService;
        private readonly ISnapshotsService _snapshotsService;

        private INavigatableViewModel _currentView;
        private ErrorViewModel _currentError;
        private SystemDiagnosticsViewModel _currentDiagnostics;
        private SnapshotComparerViewModel _snapshotComparer;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new view model for the main window.
        /// </summary>
        /// <param name="applicationService">The application service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="snapshotService">The snapshot service.</param>
        public MainWindowViewModel(IApplicationService applicationService, IDialogService dialogService, ISettingsService settingsService, ISnapshotsService snapshotService)
        {
            // Make sure valid services were passed in.
            if (applicationService == null)
            {
                throw new ArgumentNullException(nameof(applicationService));
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (settingsService == null)
            {
                throw new ArgumentNullException(nameof(settingsService));
            }

            if (snapshotService == null)
            {
                throw new ArgumentNullException(nameof(snapshotService));
            }

            // Save them off.
            _applicationService = applicationService;
            _dialogService = dialogService;
            _settingsService = settingsService;
            _snapshotsService = snapshotService;

            // Init the breadcrumbs (these are automatically generated when the current view changes).
            NavigationBreadcrumbs = new ObservableCollection<INavigatableViewModel>();

            // Init settings.
            Settings = new SettingsViewModel(this, settingsService);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the heading text contains a proper system tag.
        /// </summary>
        public bool IsOemSystemTagValid
        {
            // The tag counts as invalid when the heading still carries the placeholder token or
            // when the tag is empty, which leaves just " Diagnostics".
            get { return Strings.HeadingText != "OEM_SYSTEM_TAG Diagnostics" && Strings.HeadingText != " Diagnostics"; }
        }

        /// <summary>
        /// Gets or sets whether to enables display management logging.
        /// </summary>
        public bool IsLoggingDisplayManagement
        {
            get { return DisplayInfo.Logger.TraceMessages; }
            set
            {
                // This writes straight to the logger's static flag, so the change takes effect
                // across the whole process and not only for this window.
                DisplayInfo.Logger.TraceMessages = value;
                OnPropertyChanged(nameof(IsLoggingDisplayManagement));
            }
        }

        #region Navigation

        /// <summary>
        /// Gets or sets the currently displayed view in the main window.
        /// </summary>
        /// <remarks>
        /// Setting the current view to null is ignored.
        /// </remarks>
        public INavigatableViewModel CurrentView
        {
            // Null is ignored, not stored, so once a view has been set the main window always
            // keeps one.
            get { return _currentView; }
            set
            {
                // Don't allow the current view to be null.
                if (value == null)
                    return;

                // Backup the existing value.
                INavigatableViewModel previousView = _currentView;

                // Save the new value and raise a notification if it's different.
                if (ChangeAndNotify(ref _currentView, value))
                {
                    // Change the current view.
                    if (previousView != null)
                    {
                        previousView.IsCurrentView = false;
                    }
                    _currentView.IsCurrentView = true;

                    // Update the breadcrumbs.
                    UpdateBreadcrumbs();
                }
            }
        }

        /// <summary>
        /// Gets the navigation breadcrumbs.
        /// </summary>
        /// <remarks>
        /// These are automatically generated when the <see cref="CurrentView"/> changes.
        /// </remarks>
        public ObservableCollection<INavigatableViewModel> NavigationBreadcrumbs { get; }

        #endregion

        /// <summary>
        /// Gets the view model that stores application settings.
        /// </summary>
        public SettingsViewModel Settings { get; }

        /// <summary>
        /// Gets or sets the current error page to be shown. 
        /// </summary>
        public ErrorViewModel CurrentError
        {
            get { return _currentError; }
            set
            {
                // A non-null error clears the diagnostics so the error page replaces them.
                // Clearing the error does not bring the diagnostics back.
                if (ChangeAndNotify(ref _currentError, value))
                {
                    if (value != null)
                    {
                        CurrentDiagnostics = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current diagnostics to display. 
        /// </summary>
        public SystemDiagnosticsViewModel CurrentDiagnostics
        {
            get { return _currentDiagnostics; }
            private set
            {
                // CurrentView ignores null, so clearing the diagnostics leaves the old view in
                // place. Only non-null diagnostics move navigation to their system page.
                if (ChangeAndNotify(ref _currentDiagnostics, value))
                {
                    if (value != null)
                    {
                        CurrentView = value.System;
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the snapshot comparer should be displayed.
        /// </summary>
        public bool ShowSnapshotComparer
        {
            get { return SnapshotComparer != null; }
        }

        /// <summary>
        /// Gets the snapshot comparer tool.
        /// </summary>
        public SnapshotComparerViewModel SnapshotComparer
        {
            get { return _snapshotComparer; }
            private set
            {
                if (ChangeAndNotify(ref _snapshotComparer, value))
                {
                    // ShowSnapshotComparer is derived from this property and has no field of its
                    // own, so it must be raised here for bindings to refresh.
                    OnNamedPropertyChanged("ShowSnapshotComparer");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the navigation breadcrumbs using the current view.
        /// </summary>
        public void UpdateBreadcrumbs()
        {
            if (CurrentView == null)
            {
                NavigationBreadcrumbs.Clear();
                return;
            }

            NavigationBreadcrumbs.Clear();
            // The walk goes from the current view up through its parents, inserting each at the
            // front, so the list runs from the root to the current view. For example System >
            // Graphics Cards > Card 2.
            for (INavigatableViewModel view = CurrentView; view != null; view = view.Parent)
            {
                NavigationBreadcrumbs.Insert(0, view);
            }
        }

        /// <summary>
        /// Sets a new diagnostics instance as the current diagnostics.
        /// </summary>
        /// <param name="newDiagnostics">The new diagnostics instance.</param>
        /// <param name="isRunningLocally">Whether the diagnostics are generatd locally.</param>
        /// <param name="startPage">The name of the view/page to jump to if specified. Null or an empty string will result in the system page being opened.</param>
        public void SetCurrentDiagnostics(SystemDiagnosticsViewModel newDiagnostics, bool isRunningLocally, string startPage)
        {
            // The diagnostics are set first so that FindPage below searches the new instance and
            // not the previous one.
            CurrentDiagnostics = newDiagnostics;

            // Snapshot comparison is offered only for local diagnostics, and a remote session
            // drops any earlier comparer.
            if (isRunningLocally)
            {
                SnapshotComparer = new SnapshotComparerViewModel(_applicationService, _snapshotsService, _dialogService, _settingsService, newDiagnostics);
            }
            else
            {
                SnapshotComparer = null;
            }

            // Jump to a specific page if requested.
            if (!String.IsNullOrWhiteSpace(startPage))
            {
                AlarmSource alarmSource = AlarmSource.Parse(startPage);
                INavigatableViewModel startPageViewModel = FindPage(alarmSource);
                if (startPageViewModel != null)
                {
                    // The jump is marshalled to the UI dispatcher because CurrentView changes
                    // bound collections and raises notifications that WPF expects on its own
                    // thread.
                    _applicationService.Dispatcher.Invoke(() =>
                    {
                        CurrentView = startPageViewModel;
                    });
                }
            }
        }

        /// <summary>
        /// Finds the page that displays the specified alarm source.
        /// </summary>
        /// <param name="alarmSource">The alarm source.</param>
        /// <returns>The page, or null if no such page exists in the diagnostics.</returns>
        public INavigatableViewModel FindPage(AlarmSource alarmSource)
        {
            if (alarmSource == null)
            {
                throw new ArgumentNullException(nameof(alarmSource));
            }

            // The field is read once into a local so every check below works on the same instance,
            // even if the diagnostics are replaced meanwhile.
            SystemDiagnosticsViewModel diagnostics = _currentDiagnostics;
            if (diagnostics == null)
            {
                return null;
            }

            switch (alarmSource.SourceType)
            {
                case AlarmSourceType.OverviewReport:
                    // For overview reports the index selects a fixed top-level page: 0 system, 1
                    // host machine, 2 graphics cards, 3 SQX cards, 4 alarms. Any other index
                    // returns null.
                    switch (alarmSource.Index)
                    {
                        case 0:
                            if (diagnostics.System.HasValidInformation)
                            {
                                return diagnostics.System;
                            }
                            break;
                        case 1:
                            if (diagnostics.HostMachine.HasValidInformation)
                            {
                                return diagnostics.HostMachine;
                            }
                            break;
                        case 2:
                            if (diagnostics.GraphicsCards.HasValidInformation)
                            {
                                return diagnostics.GraphicsCards;
                            }
                            break;
                        case 3:
                            if (diagnostics.SqxCards.HasValidInformation)
                            {
                                return diagnostics.SqxCards;
                            }
                            break;
                        case 4:
                            if (diagnostics.Alarms.HasValidInformation)
                            {
                                return diagnostics.Alarms;
                            }
                            break;
                    }
                    break;
                case AlarmSourceType.ChassisDetails:
                    // The index is checked against the count before indexing, so an alarm that
                    // refers to hardware no longer present returns null and does not throw.
                    if (alarmSource.Index < diagnostics.Chassis.AllChassis.Count && diagnostics.Chassis.AllChassis[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.Chassis.AllChassis[alarmSource.Index];
                    }
                    break;
                case AlarmSourceType.CaptureCard:
                    if (alarmSource.Index < diagnostics.CaptureCards.AllCaptureCards.Count && diagnostics.CaptureCards.AllCaptureCards[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.CaptureCards.AllCaptureCards[alarmSource.Index];
                    }
                    break;
                case AlarmSourceType.CaptureInput:
                    if (alarmSource.Index < diagnostics.CaptureCards.AllInputs.Count && diagnostics.CaptureCards.AllInputs[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.CaptureCards.AllInputs[alarmSource.Index];
                    }
                    break;
                case AlarmSourceType.InputChannel:
                    // Channels have no page of their own, so a channel alarm opens the page of its
                    // parent capture input.
                    AlarmSource inputAlarmSource = alarmSource.Parent;
                    if (inputAlarmSource.Index < diagnostics.CaptureCards.AllInputs.Count && diagnostics.CaptureCards.AllInputs[inputAlarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.CaptureCards.AllInputs[inputAlarmSource.Index];
                    }
                    break;
                case AlarmSourceType.GraphicsCard:
                    if (alarmSource.Index < diagnostics.GraphicsCards.AllGraphicsCards.Count && diagnostics.GraphicsCards.AllGraphicsCards[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.GraphicsCards.AllGraphicsCards[alarmSource.Index];
                    }
                    break;
                case AlarmSourceType.GraphicsOutput:
                    if (alarmSource.Index < diagnostics.GraphicsCards.AllOutputs.Count && diagnostics.GraphicsCards.AllOutputs[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.GraphicsCards.AllOutputs[alarmSource.Index];
                    }
                    break;
                case AlarmSourceType.SqxCard:
                    if (alarmSource.Index < diagnostics.SqxCards.AllSqxCards.Count && diagnostics.SqxCards.AllSqxCards[alarmSource.Index].HasValidInformation)
                    {
                        return diagnostics.SqxCards.AllSqxCards[alarmSource.Index];
                    }
                    break;
            }
            // Pages without valid information are never returned, so the caller simply does not
            // navigate.
            return null;
        }

        #endregion
    }
}
