using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using Diagnostics.Model.Exporter;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Services;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Services;
using Diagnostics.ViewModels;
using Diagnostics.ViewModels.Pages;
using Forms = System.Windows.Forms;

namespace Diagnostics.Views
{
    /// <summary>
    /// The main window: the pages of the diagnostics that its service gives, refreshed every refresh delay.
    /// </summary>
    public partial class MainWindow : IApplicationService
    {
        #region Fields

        /// <summary>
        /// How long an output is identified on its screens.
        /// </summary>
        private static readonly TimeSpan HighlightDuration = TimeSpan.FromSeconds(5);

        private readonly string _page;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly IHardwareInformationService _hardwareInformationService;
        private readonly IAlarmsService _alarmsService;
        private readonly ServiceMode _serviceMode;
        private readonly MainWindowViewModel _viewModel;
        private readonly Forms.NotifyIcon _notifyIcon;
        private bool _isQuitConfirmed;
        private bool _isClosed;

        #endregion

        #region Constructor

        public MainWindow(string page, ISettingsService settingsService, ISnapshotsService snapshotsService, IDiagnosticsService diagnosticsService, IDialogService dialogService, IHardwareInformationService hardwareInformationService, IAlarmsService alarmsService)
        {
            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            InitializeComponent();

            _page = page;
            _settingsService = settingsService;
            _dialogService = dialogService;
            _hardwareInformationService = hardwareInformationService;
            _alarmsService = alarmsService;
            DiagnosticsService = diagnosticsService;
            _serviceMode = diagnosticsService.GetServiceMode();

            _viewModel = new MainWindowViewModel(this, dialogService, settingsService, snapshotsService);
            DataContext = _viewModel;
            dialogService.RegisterContext(this);

            // A client or a server goes to the system tray when minimised, as the quit prompts tell.
            if (_serviceMode == ServiceMode.RemoteClient || _serviceMode == ServiceMode.Server)
            {
                _notifyIcon = new Forms.NotifyIcon { Icon = SystemIcons.Application, Text = Title, Visible = true };
                _notifyIcon.DoubleClick += (sender, e) =>
                {
                    Show();
                    WindowState = WindowState.Normal;
                    Activate();
                };
                StateChanged += (sender, e) =>
                {
                    if (WindowState == WindowState.Minimized)
                        Hide();
                };
            }

            Loaded += OnLoaded;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the service that the diagnostics come from.
        /// </summary>
        public IDiagnosticsService DiagnosticsService { get; }

        /// <summary>
        /// Gets whether the system blueprint (the desktop and its outputs' previews) can be seen.
        /// </summary>
        public bool IsSystemBlueprintVisible
        {
            get { return Blueprint.IsExpanded && IsVisible && WindowState != WindowState.Minimized; }
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Initialises the service, shows its diagnostics and, unless they are a snapshot, refreshes them every
        /// refresh delay. A failure shows the error page.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var culture = await Task.Run(() =>
                {
                    DiagnosticsService.Initialise();
                    return DiagnosticsService.GetCulture();
                });
                Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);

                SystemDiagnosticsViewModel diagnostics;
                if (_serviceMode == ServiceMode.Snapshot)
                {
                    var snapshot = await Task.Run(() => DiagnosticsService.GetDiagnosticsSnapshot());
                    diagnostics = new SystemDiagnosticsViewModel(_viewModel, DiagnosticsService, _settingsService, _hardwareInformationService, this, _alarmsService, snapshot);
                }
                else
                {
                    var current = await Task.Run(() => DiagnosticsService.GetDiagnostics());
                    diagnostics = new SystemDiagnosticsViewModel(_viewModel, DiagnosticsService, _settingsService, _hardwareInformationService, this, _alarmsService, current);
                }

                _viewModel.SetCurrentDiagnostics(diagnostics, _serviceMode == ServiceMode.Live || _serviceMode == ServiceMode.Server, _page);

                while (_serviceMode != ServiceMode.Snapshot && !_isClosed)
                {
                    await Task.Delay(_settingsService.GetRefreshDelay());
                    var current = await Task.Run(() => DiagnosticsService.GetDiagnostics());
                    if (!_isClosed)
                        diagnostics.OnDiagnosticsUpdated(current);
                }
            }
            catch (Exception ex)
            {
                if (!_isClosed)
                    _viewModel.CurrentError = new ErrorViewModel(ex);
            }
        }

        /// <summary>
        /// Asks before leaving a live, client or server window; a snapshot window closes at once.
        /// </summary>
        private async void OnClosing(object sender, CancelEventArgs e)
        {
            if (_isQuitConfirmed || _serviceMode == ServiceMode.Snapshot)
            {
                _isClosed = true;
                _notifyIcon?.Dispose();
                DiagnosticsService.Dispose();
                return;
            }

            e.Cancel = true;
            bool stay;
            switch (_serviceMode)
            {
                case ServiceMode.RemoteClient:
                    stay = await _dialogService.PromptToQuitAsClient();
                    break;
                case ServiceMode.Server:
                    stay = await _dialogService.PromptToQuitAsServer();
                    break;
                default:
                    stay = await _dialogService.PromptToQuit();
                    break;
            }

            if (!stay)
            {
                _isQuitConfirmed = true;
                Close();
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Navigation and alarms

        private void OnNavigate(object sender, RoutedEventArgs e)
        {
            _viewModel.CurrentView = ((FrameworkElement)sender).DataContext as INavigatableViewModel;
        }

        private void OnPageSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _viewModel.CurrentView = e.NewValue as INavigatableViewModel;
        }

        private void OnShowAlarmSource(object sender, RoutedEventArgs e)
        {
            _viewModel.CurrentView = _viewModel.FindPage(((Alarm)((FrameworkElement)sender).DataContext).Source);
        }

        private async void OnDisableRule(object sender, RoutedEventArgs e)
        {
            var alarm = (Alarm)((FrameworkElement)sender).DataContext;
            if (await _dialogService.PromptToDisableRule())
                _viewModel.Settings.DisableRuleAndSave(alarm.ValidationRule);
        }

        private void OnShowErrorText(object sender, RoutedEventArgs e)
        {
            var error = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            error.ErrorText = error.Exception.Message;
        }

        private void OnShowStackTrace(object sender, RoutedEventArgs e)
        {
            var error = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            error.ErrorText = error.Exception.ToString();
        }

        /// <summary>
        /// Identifies the output on its screens for a while.
        /// </summary>
        private async void OnHighlightOutput(object sender, RoutedEventArgs e)
        {
            var output = (GraphicsCardOutputInformationPageViewModel)((FrameworkElement)sender).DataContext;
            output.IsHighlighted = true;
            try
            {
                await Task.Run(() => DiagnosticsService.HighlightOutput(output.Index, HighlightDuration));
                await Task.Delay(HighlightDuration);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to highlight output due to exception:");
                Trace.WriteLine(ex);
            }
            output.IsHighlighted = false;
        }

        #endregion

        #region Dumps

        /// <summary>
        /// Saves a full diagnostic snapshot, with recent memory dumps if asked for, to a file the user picks.
        /// </summary>
        private async void OnCreateFullSnapshot(object sender, RoutedEventArgs e)
        {
            var answer = await _dialogService.PromptToSaveDiagnosticSnapshot();
            if (!answer.Item1)
                return;

            var saveSnapshotDialog = new Forms.SaveFileDialog
            {
                Filter = "Snapshot Files (*.snpx)|*.snpx|All Files (*.*)|*.*",
                FilterIndex = 1
            };
            if (saveSnapshotDialog.ShowDialog() != Forms.DialogResult.OK)
                return;

            try
            {
                await _dialogService.SavingSnapshotProgressDialog(() =>
                    new SnapshotExporter().ExportFile(DiagnosticsService.GetFullDiagnosticSnapshot(answer.Item2, answer.Item2), saveSnapshotDialog.FileName));
            }
            catch (Exception ex)
            {
                await FailedToSave(saveSnapshotDialog.FileName, ex);
            }
        }

        /// <summary>
        /// Saves a memory dump of this program to a file the user picks.
        /// </summary>
        private async void OnSaveMemoryDump(object sender, RoutedEventArgs e)
        {
            if (!_dialogService.SaveMemoryDump(out var fileName))
                return;

            try
            {
                await Task.Run(() =>
                {
                    using (var process = Process.GetCurrentProcess())
                    using (var file = new FileStream(fileName, FileMode.Create))
                    {
                        if (!MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                });
            }
            catch (Exception ex)
            {
                await FailedToSave(fileName, ex);
            }
        }

        private async Task FailedToSave(string fileName, Exception ex)
        {
            Trace.WriteLine("Failed to save a diagnostic dump due to exception:");
            Trace.WriteLine(ex);
            try
            {
                File.Delete(fileName);
            }
            catch (IOException)
            {
            }
            await _dialogService.PromptFailedToCreateMemoryDump();
        }

        private const int MiniDumpWithFullMemory = 2;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr process, int processId, SafeHandle file, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        #endregion
    }
}
