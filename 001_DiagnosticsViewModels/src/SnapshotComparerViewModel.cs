using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Diagnostics.Model.Exporter;
using Diagnostics.Model.Snapshots;
using Diagnostics.Sdk.Validation;
using DisplayInfo.Controls.Commands;
using Diagnostics.Shared.Model.SnapshotComparison;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Utilities;
using Diagnostics.Shared.Validation;
using Diagnostics.Shared.ViewModels.Pages;
using Diagnostics.Model;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// The view model that allows the user to compare the hardware configuration found in a snapshot with the current hardware configuration of the machine.
    /// </summary>
    public sealed class SnapshotComparerViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Used both to marshal property changes onto the UI thread and to refresh the snapshot
        /// list after background deletes and creations.
        /// </summary>
        private readonly IApplicationService _applicationService;
        private readonly ISnapshotsService _snapshotsService;
        private readonly IDialogService _dialogService;
        private readonly SystemDiagnosticsViewModel _currentDiagnostics;

        /// <summary>
        /// Read directly by the CanExecute handlers, so the setter must raise UpdateCommands
        /// whenever this changes.
        /// </summary>
        private SnapshotDescriptor _selectedDescriptor;
        private SnapshotComparisonReport _comparisonResult;
        /// <summary>
        /// Counts queued background tasks; every command except Open is disabled while it is
        /// non-zero, and IsPerformingComparison is derived from it.
        /// </summary>
        private int _backgroundOperationCount;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SnapshotComparerViewModel"/> class.
        /// </summary>
        /// <param name="applicationService">
        ///     The application service instance that will allow us to synchronize with the main application's thread (e.g. by marshalling calls).
        /// </param>
        /// <param name="snapshotsService">
        ///     The snapshots service instance exposing methods to list, load, store and delete snapshot files.
        /// </param>
        /// <param name="dialogService">
        ///     The <see cref="IDialogService"/> instance that exposes methods to prompt for input and confirmation from the user.
        /// </param>
        /// <param name="settingsService">
        ///     The <see cref="ISettingsService"/> instance that exposes access to application setting.
        /// </param>
        /// <param name="currentDiagnostics">
        ///     The current <see cref="SystemDiagnosticsViewModel"/> containing the current snapshot info.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any argument is null.
        /// </exception>
        public SnapshotComparerViewModel(IApplicationService applicationService, ISnapshotsService snapshotsService, IDialogService dialogService, ISettingsService settingsService, SystemDiagnosticsViewModel currentDiagnostics)
        {
            if (applicationService == null)
                throw new ArgumentNullException(nameof(applicationService));

            if (snapshotsService == null)
                throw new ArgumentNullException(nameof(snapshotsService));

            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));

            if (settingsService == null)
                throw new ArgumentNullException(nameof(settingsService));
            
            if (currentDiagnostics == null)
                throw new ArgumentNullException(nameof(currentDiagnostics));

            _applicationService = applicationService;
            _snapshotsService = snapshotsService;
            _dialogService = dialogService;
            _currentDiagnostics = currentDiagnostics;

            DeleteSnapshotCommand = new RelayCommand(DeleteSnapshotExecuted, DeleteSnapshotCanExecute);
            OpenSnapshotCommand = new RelayCommand(OpenSnapshotExecuted, OpenSnapshotCanExecute);
            SaveSnapshotCommand = new RelayCommand(SaveSnaphotExecuted, SaveSnaphotCanExecute);
            CreateSnapshotCommand = new RelayCommand(CreateSnapshotExecuted, CreateSnapshotCanExecute);

            // The rule database must be set before Revalidate, because the validation result is
            // built from its rules.
            SetRuleDatabase(settingsService.GetValidationRuleBase());
            // Runs before any comparison exists, so the first validation result is
            // SnapshotComparisonNotPerformed.
            Revalidate();

            // The collection must exist before UpdateDescriptorsList, which clears and refills it
            // and then selects the newest entry.
            Snapshots = new ObservableCollection<SnapshotDescriptor>();
            UpdateDescriptorsList();
        }

        /// <summary>
        ///     Gets the command that allows the user to delete a snapshot.
        /// </summary>
        public RelayCommand DeleteSnapshotCommand { get; }

        /// <summary>
        ///     Gets the command that allows the user to open a snapshot in another process of the Diagnostic Suite.
        /// </summary>
        public RelayCommand OpenSnapshotCommand { get; }

        /// <summary>
        ///     Gets the command that allows the user to save a snapshot to a custom location (e.g. to a network location or an external drive.)
        /// </summary>
        public RelayCommand SaveSnapshotCommand { get; }

        /// <summary>
        ///     Gets the command that allows the user to create a new snapshot.
        /// </summary>
        public RelayCommand CreateSnapshotCommand { get; }

        /// <summary>
        ///     Gets the list of snapshots known to the snapshots service.
        /// </summary>
        public ObservableCollection<SnapshotDescriptor> Snapshots { get; }

        /// <summary>
        ///     Gets or sets the <see cref="SnapshotDescriptor"/> instance of the snapshot that was selected by the user to compare, delete, open or save.
        /// </summary>
        public SnapshotDescriptor SelectedSnapshot
        {
            get
            {
                return _selectedDescriptor;
            }
            set
            {
                // Also re-runs when the same descriptor is selected again while no comparison
                // result exists, so a refresh that keeps the selection still starts a comparison.
                if (ChangeAndNotify(ref _selectedDescriptor, value) || ComparisonResult == null)
                {
                    PerformComparison(value);
                    UpdateCommands();
                }
            }
        }

        /// <summary>
        ///     Gets the number of operations that have been queued up to run in a background thread.
        /// </summary>
        public int BackgroundOperationCount
        {
            get
            {
                return _backgroundOperationCount;
            }
            private set
            {
                if (ChangeAndNotify(ref _backgroundOperationCount, value))
                {
                    OnNamedPropertyChanged(nameof(IsPerformingComparison));
                    UpdateCommands();
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether at least one background operation is currently running.
        /// </summary>
        public bool IsPerformingComparison
        {
            get
            {
                return BackgroundOperationCount != 0;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the comparison result received are valid.
        /// </summary>
        public bool IsComparisonValid
        {
            get
            {
                return ComparisonResult != null;
            }
        }

        /// <summary>
        ///     Gets the result of the last performed comparison.
        /// </summary>
        public SnapshotComparisonReport ComparisonResult
        {
            get
            {
                return _comparisonResult;
            }
            private set
            {
                if (ChangeAndNotify(ref _comparisonResult, value))
                    OnNamedPropertyChanged(nameof(IsComparisonValid));
            }
        }

        /// <summary>
        /// Clears the previous result first so the view never shows a report for a different
        /// snapshot while the new one runs; a null descriptor leaves the result null and validates
        /// as not performed.
        /// </summary>
        private void PerformComparison(SnapshotDescriptor descriptor)
        {
            // reset
            _applicationService.Dispatcher.Invoke(() => ComparisonResult = null);

            // check descriptor
            if (descriptor == null)
            {
                PerformValidation();
                return;
            }

            // compare
            PerformBackgroundOperation(() =>
            {
                try
                {
                    var comparer = new SnapshotComparer();
                    var currentDiagnostics = _currentDiagnostics.CurrentDiagnostics;
                    // Loads the snapshot on the background thread; a load failure is caught below
                    // and reported as a failed comparison instead of leaving the result null.
                    var comparisonSnapshot = _snapshotsService.GetSnapshot(descriptor);

                    var comparisonResult = comparer.CompareSnapshots(currentDiagnostics, comparisonSnapshot.Snapshot);

                    _applicationService.Dispatcher.Invoke(() => ComparisonResult = comparisonResult);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Failed to perform snapshot comparison");
                    Trace.WriteLine(ex.ToString());

                    // An empty change list keeps the report usable by bindings, while Failure
                    // makes PerformValidation report SnapshotComparisonFailed.
                    var comparisonResult = new SnapshotComparisonReport
                    {
                        HardwareChanges = new System.Collections.Generic.List<SnapshotHardwareChange>(),
                        Failure = ex
                    };

                    _applicationService.Dispatcher.Invoke(() => ComparisonResult = comparisonResult);
                }
                finally
                {
                    // Validation runs in finally on the UI thread, so it always sees whichever
                    // result, success or failure, was just assigned.
                    _applicationService.Dispatcher.Invoke(PerformValidation);
                }
            });

        }

        /// <summary>
        /// The counter is raised synchronously on the UI thread before the task starts and lowered
        /// in finally, so it drops back even when the action throws.
        /// </summary>
        private void PerformBackgroundOperation(Action action)
        {
            // notify
            _applicationService.Dispatcher.Invoke(() => BackgroundOperationCount++);

            // perform operation
            Task.Run(() =>
            {
                try
                {
                    action.Invoke();
                }
                finally
                {
                    // notify
                    _applicationService.Dispatcher.Invoke(() => BackgroundOperationCount--);
                }
            });
        }

        /// <summary>
        /// Selects the most recent snapshot by CreationDate, or null when the list is empty, which
        /// in turn triggers a new comparison through the setter.
        /// </summary>
        private void UpdateDescriptorsList()
        {
            // update descriptors
            Snapshots.Clear();

            // fill list
            foreach (var descriptor in _snapshotsService.GetSnapshotDescriptions())
                Snapshots.Add(descriptor);

            // update selected snapshot
            SelectedSnapshot = Snapshots.OrderByDescending(descriptor => descriptor.CreationDate).FirstOrDefault();
        }

        private void UpdateCommands()
        {
            OpenSnapshotCommand.RaiseCanExecuteChangedEvent();
            DeleteSnapshotCommand.RaiseCanExecuteChangedEvent();
            SaveSnapshotCommand.RaiseCanExecuteChangedEvent();
            CreateSnapshotCommand.RaiseCanExecuteChangedEvent();
        }       

        private void PerformValidation()
        {
            if (ComparisonResult == null)
            {
                ValidationResult = CreateResultForRule(ValidationRule.SnapshotComparisonNotPerformed);
            }
            else if (ComparisonResult.Failure != null)
            {
                ValidationResult = CreateResultForRule(ValidationRule.SnapshotComparisonFailed);
            }
            else if (ComparisonResult.HasDifferences)
            {
                ValidationResult = CreateResultForRule(ValidationRule.SnapshotHardwareMismatch);
            }
            else
            {
                ValidationResult = CreateResultForRule(ValidationRule.SnapshotHardwareUnchanged);
            }
        }

        /// <summary>
        /// The selection is stored before the confirmation prompt, so the snapshot that was
        /// confirmed is the one deleted, whatever is selected afterwards.
        /// </summary>
        private async void DeleteSnapshotExecuted(object param)
        {
            // store descriptor
            var descriptor = _selectedDescriptor;

            // check state
            if (descriptor == null || !await _dialogService.PromptToDeleteSnapshot())
                return;

            // delete
            PerformBackgroundOperation(() =>
            {
                // delete
                _snapshotsService.DeleteSnapshot(descriptor);

                // refresh
                _applicationService.Dispatcher.Invoke(UpdateDescriptorsList);
            });
        }

        private bool DeleteSnapshotCanExecute(object param)
        {
            return _backgroundOperationCount == 0 && _selectedDescriptor != null;
        }

        /// <summary>
        /// Open starts no background operation, so it does not change BackgroundOperationCount.
        /// </summary>
        private void OpenSnapshotExecuted(object param)
        {
            // check state
            if (_selectedDescriptor == null)
                return;

            // perform action
            DiagnosticSuiteLauncher.LaunchSnapshot(_selectedDescriptor.FileName);
        }

        private bool OpenSnapshotCanExecute(object param)
        {
            return _backgroundOperationCount == 0 && _selectedDescriptor != null;
        }
       
        private void SaveSnaphotExecuted(object param)
        {
            // check state
            if (_selectedDescriptor == null)
                return;

            // store descriptor
            var descriptor = _selectedDescriptor;

            // display dialog to prompt file path
            var saveSnapshotDialog = new SaveFileDialog
            {
                Filter = "Snapshot Files (*.snpx)|*.snpx|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            // handle confirmed
            if (saveSnapshotDialog.ShowDialog()  == DialogResult.OK)
            {
                // perform export
                PerformBackgroundOperation(() =>
                {
                    try
                    {
                        var snapshot = _snapshotsService.GetSnapshot(descriptor);
                        var exporter = new SnapshotExporter();
                        exporter.ExportFile(snapshot, saveSnapshotDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Failed to save snapshot");
                        Trace.WriteLine(ex.ToString());

                        _applicationService.Dispatcher.Invoke(() => _dialogService.PromptFailedToCreateMemoryDump());
                    }
                });
            }
        }

        private bool SaveSnaphotCanExecute(object param)
        {
            return _backgroundOperationCount == 0 && _selectedDescriptor != null;
        }

        /// <summary>
        /// After the snapshot is stored the list is reloaded, which selects the newest snapshot
        /// (normally the one just created) and compares against it.
        /// </summary>
        private async void CreateSnapshotExecuted(object param)
        {
            // ask confirmation
            if (!await _dialogService.PromptToCreateSnapshot())
                return;

            // perform creation
            PerformBackgroundOperation(() =>
            {
                // perform snapshot
                try
                {
                    _snapshotsService.StoreCurrentSnapshot();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Failed to create snapshot");
                    Trace.WriteLine(ex.ToString());

                    _applicationService.Dispatcher.Invoke(() => _dialogService.PromptFailedToCreateMemoryDump());
                }

                // refresh
                _applicationService.Dispatcher.Invoke(UpdateDescriptorsList);
            });
        }

        private bool CreateSnapshotCanExecute(object param)
        {
            return _backgroundOperationCount == 0;
        }
    }
}
