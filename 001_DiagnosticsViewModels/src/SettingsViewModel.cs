/*
 * Lets the user edit the auto-refresh delay and every validation rule's options, starting from the
 * values the settings service holds. At construction it builds one nested option view model per
 * rule in the stored rule base and groups them by a display category. Any edit, whether made here
 * or in a nested option, goes through ChangesMade, which sets a dirty flag that enables the save
 * command. Saving writes the values back to the service and rebuilds a rule base from the options.
 * That rule base is pushed to the main window's current diagnostics and snapshot comparer, which
 * are then revalidated. Restoring defaults only changes the options in memory and marks them
 * dirty, so the user still has to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Sdk.Validation;
using DisplayInfo.Controls.Commands;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Validation.Rules;
using DisplayInfo.Controls.ViewModels;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// A view model that allows the user to edit application settings.
    /// </summary>
    public sealed class SettingsViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// Read only when saving, to reach CurrentDiagnostics and SnapshotComparer; either of them
        /// may be null at that point.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Dirty flag read by SaveSettingsCanExecute. ChangesMade sets it and only a completed save
        /// clears it.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// The constructor loads this field directly rather than through RefreshDelay, so loading
        /// does not mark the settings as changed.
        /// </summary>
        private TimeSpan _refreshDelay;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new <see cref="SettingsViewModel"/> instance.
        /// </summary>
        /// <param name="mainWindowViewModel">The main window view model that this view belongs to.</param>
        /// <param name="settingsService">The settings service.</param>
        public SettingsViewModel(MainWindowViewModel mainWindowViewModel, ISettingsService settingsService)
        {
            // Ensure settings service is valid.
            if (mainWindowViewModel == null)
            {
                // Both dependencies are stored and used later without further null checks, so they
                // are rejected here.
                throw new ArgumentNullException(nameof(mainWindowViewModel));
            }

            if (settingsService == null)
            {
                throw new ArgumentNullException(nameof(settingsService));
            }

            // Save the dependencies.
            _mainWindowViewModel = mainWindowViewModel;
            _settingsService = settingsService;

            // Commands.
            SaveSettingsCommand = new RelayCommand(SaveSettingsCommandExecute, SaveSettingsCanExecute);
            // No can-execute predicate is given, so restoring defaults stays available whether or
            // not there are unsaved changes.
            RestoreDefaultsCommand = new RelayCommand(RestoreDefaultsCommandExecute);

            // Load values.
            _refreshDelay = settingsService.GetRefreshDelay();

            // Init the validation options.
            ValidationOptions = new Dictionary<string, List<ValidationOptionViewModel>>();
            // Builds one option per rule in the stored map. Rules with the same category share one
            // list, so ChassisFansRule and PsuTypeRule both land in the "Chassis" list, in the
            // order the map enumerates them.
            foreach (var rule in settingsService.GetValidationRuleBase().ValidationResultsMap)
            {
                // Okay is never offered as an option, so it also never reaches the database
                // rebuilt on save.
                if (rule.Key == ValidationRule.Okay)
                { 
                    continue; // Skip the okay result as the user can't modify it directly.
                }

                // The option's constructor sets its fields directly instead of through its
                // setters, so building the options does not call back into ChangesMade.
                var option = new ValidationOptionViewModel(this, rule.Key, rule.Value);
                // The first option in a category creates that category's list and later ones are
                // appended to it.
                if (ValidationOptions.ContainsKey(option.RuleCategory))
                {
                    ValidationOptions[option.RuleCategory].Add(option);
                }
                else
                {
                    ValidationOptions.Add(option.RuleCategory, new List<ValidationOptionViewModel>() { option});
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the command to save the settings.
        /// </summary>
        public RelayCommand SaveSettingsCommand { get; }

        /// <summary>
        /// Gets the command to restore the default settings.
        /// </summary>
        public RelayCommand RestoreDefaultsCommand { get; }

        /// <summary>
        /// Gets or sets the refresh delay (i.e. the period of time between auto refreshes).
        /// </summary>
        public TimeSpan RefreshDelay
        {
            get { return _refreshDelay; }
            set
            {
                // As with the other ChangeAndNotify setters in this code, the branch runs only
                // when the value differs, so assigning the same delay does not mark the settings
                // dirty.
                if (ChangeAndNotify(ref _refreshDelay, value))
                {
                    ChangesMade();
                    // RefreshDelaySeconds is derived from this value and has no field of its own,
                    // so the binding to it must be notified here as well.
                    OnNamedPropertyChanged(nameof(RefreshDelaySeconds));
                }
            }
        }

        /// <summary>
        /// Gets the options for all validation rules, grouped by category.
        /// </summary>
        public Dictionary<string, List<ValidationOptionViewModel>> ValidationOptions { get; }

        /// <summary>
        /// Gets or sets the refresh delay in seconds.
        /// </summary>
        public double RefreshDelaySeconds
        {
            get { return RefreshDelay.TotalSeconds; }
            // Goes through RefreshDelay, so it gets the same change check, dirty marking and
            // notifications. Setting 2.5 stores a TimeSpan of 2.5 seconds, and reading it back
            // returns 2.5.
            set { RefreshDelay = TimeSpan.FromSeconds(value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Indicates that the settings have been changed, and requre saving.
        /// </summary>
        public void ChangesMade()
        {
            // Sets the flag first so that, when the command re-queries SaveSettingsCanExecute, the
            // save command reports it can run.
            _hasChanges = true;
            SaveSettingsCommand.RaiseCanExecuteChangedEvent();
        }

        /// <summary>
        /// Disables a validation rule and saves the settings.
        /// </summary>
        /// <param name="ruleToDisable">The rule to disable.</param>
        public void DisableRuleAndSave(ValidationRule ruleToDisable)
        {
            // Flattens every category and takes the first option for this rule. The result is null
            // for a rule that was absent from the stored map or was Okay, and the method then does
            // nothing.
            var setting = ValidationOptions.SelectMany(@set => @set.Value).FirstOrDefault(r => r.Rule == ruleToDisable);
            if (setting == null)
            {
                return;
            }

            // The IsEnabled setter already marks the settings dirty. The save that follows then
            // clears the flag.
            setting.IsEnabled = false;
            // Runs the whole save, so any other unsaved edits are persisted along with this rule.
            SaveSettingsCommandExecute(null);
        }

        #endregion

        #region Command Handlers

        private void SaveSettingsCommandExecute(object param)
        {
            // Saved from the field, which RefreshDelay and RefreshDelaySeconds both keep current.
            _settingsService.SetRefreshDelay(_refreshDelay);

            var database = new ValidationRuleDatabase();
            // Creates one template per option, holding its current status, message and enabled
            // flag. The rule base is therefore rebuilt entirely from what the user sees.
            database.Rules.AddRange(from kv in ValidationOptions from option in kv.Value select new ValidationResultTemplate(option.Rule, option.Status, option.Message, option.IsEnabled));
            var validationResults = new ValidationRuleBase(database);
            // The service stores this instance, and the same instance is then handed to the
            // diagnostics and the comparer.
            _settingsService.SetValidationRuleBase(validationResults);

            // Null-conditional calls, because no diagnostics may be loaded yet. The comparer is
            // null whenever the diagnostics are not running locally.
            _mainWindowViewModel.CurrentDiagnostics?.SetRuleDatabase(validationResults);
            // Rules are swapped in before Revalidate runs, so revalidation uses the new settings.
            _mainWindowViewModel.CurrentDiagnostics?.Revalidate();
            _mainWindowViewModel.SnapshotComparer?.SetRuleDatabase(validationResults);
            _mainWindowViewModel.SnapshotComparer?.Revalidate();

            // Cleared only after persisting and revalidating. Re-raising CanExecuteChanged then
            // disables the save command.
            _hasChanges = false;
            SaveSettingsCommand.RaiseCanExecuteChangedEvent();

            SystemDiagnosticsViewModel currentSystemDiagnostics = _mainWindowViewModel.CurrentDiagnostics;
            // Snapshot diagnostics additionally get RevalidateAndGenerateAlarms after the
            // Revalidate call made above.
            if (currentSystemDiagnostics != null && currentSystemDiagnostics.IsSnapshot)
            {
                currentSystemDiagnostics.RevalidateAndGenerateAlarms();
            }
        }

        private bool SaveSettingsCanExecute(object param)
        {
            return _hasChanges;
        }

        private void RestoreDefaultsCommandExecute(object o)
        {
            // Each rule is matched by its Rule value against the existing options. Only the
            // enabled flag and the status are copied back, because Message is read-only. Defaults
            // for rules with no option are skipped.
            foreach (var kv in ValidationRuleBase.CreateDefaults().ValidationResultsMap)
            {
                var match = ValidationOptions.SelectMany(options => options.Value).FirstOrDefault(option => option.Rule == kv.Key);
                if (match != null)
                {
                    // IsEnabled is set before Status, so the Status setter rebuilds the demo using
                    // the restored enabled flag.
                    match.IsEnabled = kv.Value.IsEnabled;
                    match.Status = kv.Value.Status;
                }
            }
            // Called even when no option matched, so the save command is enabled after any
            // restore.
            ChangesMade();
        }

        #endregion

        /// <summary>
        /// A view model for the options of a validation rule.
        /// </summary>
        public sealed class ValidationOptionViewModel : ViewModel
        {
            #region Fields

            /// <summary>
            /// Used to report every IsEnabled or Status edit through ChangesMade.
            /// </summary>
            private readonly SettingsViewModel _parent;

            private ValidationStatus _status;
            private bool _isEnabled;
            /// <summary>
            /// A preview result shown for the rule. It is replaced whenever IsEnabled or Status
            /// changes.
            /// </summary>
            private ValidationResult _resultDemo;

            #endregion

            #region Constructor

            /// <summary>
            /// The parent is not null-checked and is used by every IsEnabled and Status edit.
            /// </summary>
            public ValidationOptionViewModel(SettingsViewModel parent, ValidationRule rule, ValidationResultTemplate template)
            {
                _parent = parent;

                Rule = rule;
                // Computed once, and used by the parent as the key of its grouping dictionary.
                RuleCategory = DetermineCategory();

                // The initial preview comes from the template itself. Later previews are built
                // from Status and Message, or are an Okay result while the rule is disabled.
                _resultDemo = template.CreateValidationResult();
                // Offers every value of ValidationStatus, Okay included, as a choice of status.
                ValidStatuses = Enum.GetValues(typeof(ValidationStatus)).OfType<ValidationStatus>().ToList();

                Message = template.Message;
                // Set through the fields so that construction neither calls the parent's
                // ChangesMade nor replaces the preview.
                _status = template.Status;
                _isEnabled = template.IsEnabled;
            }

            /// <summary>
            /// Maps each rule to the heading it is grouped under in the settings. Any rule not
            /// listed falls to "Other", so new rules still appear in the settings.
            /// </summary>
            private string DetermineCategory()
            {
                switch (Rule)
                {
                    case ValidationRule.SystemOverviewRule:
                        return "System";
                    case ValidationRule.VideoWallRule:
                        return "Video Wall";
                    case ValidationRule.CssComplianceRule:
                    case ValidationRule.ServerNameRule:
                    case ValidationRule.HostMachineRule:
                    case ValidationRule.SdiToIpCrosspointRule:
                        return "Snapshot Comparison";
                    case ValidationRule.ChassisRule:
                    case ValidationRule.ChassisMemoryRule:
                    case ValidationRule.ChassisSlotRule:
                    case ValidationRule.ChassisFansRule:
                    case ValidationRule.ChassisTemperatureRule:
                    case ValidationRule.PsuTypeRule:
                    case ValidationRule.PsuInstallationRule:
                    case ValidationRule.PsuOutputTemperatureRule:
                    case ValidationRule.PsuFanSpeedRule:
                    case ValidationRule.PsuInputPowerRule:
                        return "Chassis";
                    case ValidationRule.PsuOutputPowerRule:
                    case ValidationRule.PsuTotalPowerUsageRule:
                    case ValidationRule.TemperatureRule:
                    case ValidationRule.OutputRule:
                    case ValidationRule.OutputStartupTimeRule:
                    case ValidationRule.OutputFriendlyNameMatchRule:
                        return "Chassis PSU";
                    case ValidationRule.OutputSdiToIpMatchRule:
                    case ValidationRule.OutputCardRule:
                        return "Output Overview";
                    case ValidationRule.OutputSaneEdidRule:
                    case ValidationRule.OutputDisplayIdRule:
                    case ValidationRule.OutputPixelClockRule:
                        return "Output Device";
                    case ValidationRule.OutputHdmiStreamTypeRule:
                    case ValidationRule.OutputInvalidPixelClockRule:
                    case ValidationRule.OutputInvalidBitsPerPixelRule:
                    case ValidationRule.OutputDisplayNameRule:
                    case ValidationRule.OutputEdidChecksumRule:
                    case ValidationRule.OutputDigitalDeviceMismatchRule:
                        return "Display Management";
                    case ValidationRule.OutputEdidAnalogSignalRule:
                    case ValidationRule.OutputOverlappingScreenRule:
                    case ValidationRule.OutputCutOffScreenRule:
                    case ValidationRule.OutputPrimaryScreenRule:
                    case ValidationRule.OutputScreenRatioRule:
                    case ValidationRule.OutputHorizontalResolutionRule:
                    case ValidationRule.OutputVerticalResolutionRule:
                    case ValidationRule.OutputDesktopResolutionRule:
                    case ValidationRule.OutputActiveConnectorRule:
                    case ValidationRule.OutputInvalidRefreshRateRule:
                    case ValidationRule.OutputInactiveScreenRule:
                    case ValidationRule.OutputRedundantInactiveScreenRule:
                    case ValidationRule.OutputHiddenModeRule:
                    case ValidationRule.OutputDisplayDriversRule:
                    case ValidationRule.OutputEdidV2Rule:
                    case ValidationRule.OutputUpgradeRequiredMonitorDriversRule:
                    case ValidationRule.OutputStaleModeRule:
                    case ValidationRule.OutputDehuTimeRule:
                        return "Output Screen";
                    case ValidationRule.InputDeviceRule:
                    case ValidationRule.InputConnectorRule:
                    case ValidationRule.InputFriendlyNameMatchRule:
                    case ValidationRule.InputSdiToIpMatchRule:
                    case ValidationRule.InputSignalsStatusChecksumRule:
                        return "Input Device";
                    case ValidationRule.InputNoSignalRule:
                    case ValidationRule.InputCodecMismatchRule:
                    case ValidationRule.InputFileFormatMismatchRule:
                    case ValidationRule.InputCodecMismatchRule2:
                    case ValidationRule.InputBlackFramesRule:
                    case ValidationRule.InputDroppedFramesRule:
                    case ValidationRule.InputProcessingErrorsRule:
                    case ValidationRule.InputBufferingErrorsRule:
                    case ValidationRule.InputLatencyRule:
                    case ValidationRule.InputClockLockRule:
                    case ValidationRule.InputLinkLockRule:
                    case ValidationRule.InputDriftErrorsRule:
                        return "Input Capture";
                    case ValidationRule.InputChannelNotEnoughAudioRule:
                    case ValidationRule.InputChannelLowAudioRule:
                    case ValidationRule.InputChannelDigitalSilenceRule:
                    case ValidationRule.InputChannelHighAudioRule:
                        return "Input Channel";
                    case ValidationRule.SqxDeviceConnectionsRule:
                    case ValidationRule.SqxTemperatureRule:
                    case ValidationRule.SqxCardMemoryRule:
                    case ValidationRule.SqxDriverRule:
                    case ValidationRule.SqxGpsStatusRule:
                    case ValidationRule.SqxGpsSignalRule:
                        return "SQX Device";
                    case ValidationRule.ProcessorUsageRule:
                    case ValidationRule.MemoryUsageRule:
                        return "Processor";
                    default:
                        return "Other";
                }
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the valid validation status values.
            /// </summary>
            public List<ValidationStatus> ValidStatuses { get; }

            /// <summary>
            /// Gets the validation rule being edited.
            /// </summary>
            public ValidationRule Rule { get; }

            /// <summary>
            /// Gets the category of this validation rule.
            /// </summary>
            public string RuleCategory { get; }

            /// <summary>
            /// Gets or sets whether this rule is enabeld.
            /// </summary>
            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    // No equality check is made, so even assigning the current value notifies,
                    // marks the parent dirty and rebuilds the preview.
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                    _parent.ChangesMade();
                    
                    // An enabled rule previews its configured status and message. A disabled rule
                    // previews a plain Okay result.
                    if (_isEnabled)
                    {
                        ResultDemo = new ValidationResult(Status, Message);
                    }
                    else
                    {
                        ResultDemo = new ValidationResult(ValidationStatus.Okay);
                    }
                }
            }

            /// <summary>
            /// Gets the message to show when validation fails.
            /// </summary>
            public string Message { get; }

            /// <summary>
            /// Gets or sets the validation status to use when validation fails.
            /// </summary>
            public ValidationStatus Status
            {
                get { return _status; }
                set
                {
                    // As in IsEnabled, there is no equality check, so assigning the same status
                    // still marks the parent dirty.
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                    // As in IsEnabled, a disabled rule keeps showing an Okay result.
                    ResultDemo = _isEnabled ? new ValidationResult(Status, Message) : new ValidationResult(ValidationStatus.Okay);

                    _parent.ChangesMade();
                }
            }

            /// <summary>
            /// Gets a demo of this rule's validation result.
            /// </summary>
            public ValidationResult ResultDemo
            {
                get { return _resultDemo; }
                // The setter is public, but the code here only assigns it from the IsEnabled and
                // Status setters.
                set { ChangeAndNotify(ref _resultDemo, value); }
            }

            #endregion
        }
    }
}
