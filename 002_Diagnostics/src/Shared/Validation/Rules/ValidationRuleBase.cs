using System.Collections.Generic;
using System.Linq;
using Diagnostics.Sdk.Validation;

namespace Diagnostics.Shared.Validation.Rules
{
    /// <summary>
    /// The validation rules in force: for each rule, the result it gives when it fails and whether
    /// it is enabled.
    /// </summary>
    public sealed class ValidationRuleBase
    {
        #region Fields

        private readonly Dictionary<ValidationRule, ValidationResultTemplate> _templates;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs the rules from a database; a rule the database does not hold keeps its default.
        /// </summary>
        public ValidationRuleBase(ValidationRuleDatabase database)
        {
            _templates = CreateDefaultTemplates().ToDictionary(template => template.Rule);
            foreach (var template in database.Rules.Where(template => template.Rule != ValidationRule.Okay))
            {
                _templates[template.Rule] = template;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the template of every rule, in the order of <see cref="ValidationRule"/>.
        /// </summary>
        public IReadOnlyDictionary<ValidationRule, ValidationResultTemplate> ValidationResultsMap => _templates;

        #endregion

        #region Methods

        /// <summary>
        /// Creates the default rules.
        /// </summary>
        public static ValidationRuleBase CreateDefaults()
        {
            return new ValidationRuleBase(new ValidationRuleDatabase());
        }

        /// <summary>
        /// Creates the database to save. The Okay result cannot be edited and is left out.
        /// </summary>
        public ValidationRuleDatabase CreateDatabase()
        {
            var database = new ValidationRuleDatabase();
            database.Rules.AddRange(_templates.Values
                .Where(template => template.Rule != ValidationRule.Okay)
                .Select(template => new ValidationResultTemplate(template.Rule, template.Status, template.Message, template.IsEnabled)));
            return database;
        }

        /// <summary>
        /// Creates the result of a rule; a disabled rule gives an Okay result.
        /// </summary>
        public ValidationResult CreateResult(ValidationRule rule)
        {
            return _templates[rule].CreateValidationResult();
        }

        private static IEnumerable<ValidationResultTemplate> CreateDefaultTemplates()
        {
            var okay = ValidationStatus.Okay;
            var information = ValidationStatus.Information;
            var warning = ValidationStatus.Warning;
            var error = ValidationStatus.Error;
            var defaults = new List<ValidationResultTemplate>();
            void Add(ValidationRule rule, ValidationStatus status, string message) => defaults.Add(new ValidationResultTemplate(rule, status, message, true));

            Add(ValidationRule.Okay, okay, "No problems found.");

            // Capture cards.
            Add(ValidationRule.CaptureChannelsMissing, warning, "The capture input reports no capture channels.");
            Add(ValidationRule.CaptureFirmwareStateNot5, error, "The capture input firmware is not in its running state.");
            Add(ValidationRule.CaptureIsFirmwareRunningFalse, error, "The capture input firmware is not running.");
            Add(ValidationRule.CaptureIsFirmwareRunningMissing, information, "The capture input does not report whether its firmware is running.");
            Add(ValidationRule.CaptureIsHdcpEnabledMissing, information, "The capture input does not report whether HDCP is enabled.");
            Add(ValidationRule.CaptureIsHdcpSupportedMissing, information, "The capture input does not report whether HDCP is supported.");
            Add(ValidationRule.CaptureIsRunningMissing, information, "The capture channel does not report whether it is running.");
            Add(ValidationRule.CaptureNotSecure, warning, "The capture channel is not a secure target for protected content.");
            Add(ValidationRule.CaptureSignalEdidMismatch, warning, "The capture input signal does not match its EDID.");
            Add(ValidationRule.CaptureSignalEdidMissing, warning, "The capture input has no EDID.");
            Add(ValidationRule.CaptureSignalHistoryMissing, information, "The capture input has no signal history.");
            Add(ValidationRule.CaptureSignalHistoryReportsNoSignal, warning, "The capture input signal history reports no signal.");
            Add(ValidationRule.CaptureSignalTypeUnsupported, warning, "The capture input signal type is not supported.");
            Add(ValidationRule.CaptureTimeOutMissing, information, "The capture channel does not report whether it timed out.");
            Add(ValidationRule.CaptureTimeOutPresent, error, "The capture channel has timed out.");

            // Displays and outputs.
            Add(ValidationRule.DisplayDangerousSensorValue, error, "A display sensor reports a dangerous value.");
            Add(ValidationRule.DisplayDangerousTemperatureSensorValue, error, "A display temperature sensor reports a dangerous value.");
            Add(ValidationRule.DisplayInvalidSensorValue, warning, "A display sensor reports an invalid value.");
            Add(ValidationRule.DisplayInvalidTemperatureSensorValue, warning, "A display temperature sensor reports an invalid value.");
            Add(ValidationRule.DisplayPortLinkNotTrained, error, "The DisplayPort link has devices but was never trained.");
            Add(ValidationRule.DisplayPortLinkRetrained, warning, "The DisplayPort link has been retrained.");
            Add(ValidationRule.DisplayPortOutputDevicesMissing, warning, "The DisplayPort output reports no devices.");
            Add(ValidationRule.DisplayPortOutputDriveSwingInvalid, warning, "The DisplayPort drive swing is invalid.");
            Add(ValidationRule.DisplayPortOutputLaneStatusInvalid, warning, "A DisplayPort lane status is invalid.");
            Add(ValidationRule.DisplayPortOutputLanesMissing, warning, "The DisplayPort output reports no lanes.");
            Add(ValidationRule.DisplayPortOutputLinkRateInvalid, warning, "The DisplayPort link rate is invalid.");
            Add(ValidationRule.DisplayPortOutputPreEmphasisInvalid, warning, "The DisplayPort pre-emphasis level is invalid.");
            Add(ValidationRule.DisplayPortOutputTrainingCycleInvalid, error, "The DisplayPort link has been trained too many times.");
            Add(ValidationRule.DisplayPortTrainingGenericCounterNonZero, warning, "A DisplayPort AUX write counter is not zero.");
            Add(ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero, warning, "A DisplayPort AUX read counter is not zero.");
            Add(ValidationRule.EdidDataMissing, warning, "The connected monitor has no valid EDID.");
            Add(ValidationRule.ErrorStatusDescription, error, "The device reports an error status.");
            Add(ValidationRule.GenlockDeviationFromMaster, error, "The genlock chain deviates from its master.");
            Add(ValidationRule.GraphicsCardNoHdcp, warning, "HDCP is needed on this output but the graphics card does not support it.");
            Add(ValidationRule.GraphicsCardOutputConnectionFailed, warning, "No connection could be made to the display of this output.");
            Add(ValidationRule.GraphicsCardOutputDoesNotHaveAviMonitorAttached, warning, "The active output has no monitor attached.");
            Add(ValidationRule.GraphicsCardOutputFailedToReconnect, error, "The connection to the display of this output was lost and could not be made again.");
            Add(ValidationRule.HdcpIssueRaisedOnOutput, warning, "HDCP authentication failed on the output.");
            Add(ValidationRule.TwinStatusIsInvalid, warning, "The output does not report a twin status.");
            Add(ValidationRule.TwinStatusRaisedIssue, error, "The output twin status reports a problem.");
            Add(ValidationRule.NoDesktopSnapshot, information, "No desktop snapshot is available.");
            Add(ValidationRule.PopulatedCollection, warning, "The list is empty.");

            // Network, software and SQX cards.
            Add(ValidationRule.InvalidIp, warning, "The network port has an invalid IP configuration.");
            Add(ValidationRule.NoIpConfigurationOnCard, warning, "The card has no IP configuration.");
            Add(ValidationRule.OemNameMissing, warning, "The OEM name is missing.");
            Add(ValidationRule.SqxImpossibleLoad, warning, "The SQX card reports an impossible load.");
            Add(ValidationRule.SqxInvalidDriverStatus, error, "The SQX card driver reports a problem.");

            // Snapshot comparison.
            Add(ValidationRule.SnapshotComparisonFailed, warning, "The snapshot comparison failed.");
            Add(ValidationRule.SnapshotComparisonNotPerformed, information, "No snapshot comparison has been performed.");
            Add(ValidationRule.SnapshotHardwareMismatch, warning, "The hardware differs from the stored snapshot.");
            Add(ValidationRule.SnapshotHardwareUnchanged, okay, "The hardware matches the stored snapshot.");

            // System, chassis and power supply rules.
            Add(ValidationRule.SystemOverviewRule, warning, "The system overview reports a problem.");
            Add(ValidationRule.VideoWallRule, warning, "The video wall configuration reports a problem.");
            Add(ValidationRule.CssComplianceRule, warning, "The system is not CSS compliant.");
            Add(ValidationRule.ServerNameRule, warning, "The server name differs.");
            Add(ValidationRule.HostMachineRule, warning, "The host machine differs.");
            Add(ValidationRule.SdiToIpCrosspointRule, warning, "The SDI to IP crosspoint differs.");
            Add(ValidationRule.ChassisRule, warning, "The chassis reports a problem.");
            Add(ValidationRule.ChassisMemoryRule, warning, "The chassis memory is out of range.");
            Add(ValidationRule.ChassisSlotRule, warning, "A chassis slot reports a problem.");
            Add(ValidationRule.ChassisFansRule, error, "A chassis fan speed is out of range.");
            Add(ValidationRule.ChassisTemperatureRule, error, "A chassis temperature is out of range.");
            Add(ValidationRule.PsuTypeRule, warning, "The power supply type is unknown.");
            Add(ValidationRule.PsuInstallationRule, error, "The power supply is not installed correctly.");
            Add(ValidationRule.PsuOutputTemperatureRule, error, "The power supply temperature is out of range.");
            Add(ValidationRule.PsuFanSpeedRule, error, "The power supply fan speed is out of range.");
            Add(ValidationRule.PsuInputPowerRule, error, "The power supply input power is out of range.");
            Add(ValidationRule.PsuOutputPowerRule, error, "A power supply output voltage is out of range.");
            Add(ValidationRule.PsuTotalPowerUsageRule, warning, "The total power usage is out of range.");
            Add(ValidationRule.TemperatureRule, error, "A temperature is out of range.");
            Add(ValidationRule.ProcessorUsageRule, warning, "The processor usage is out of range.");
            Add(ValidationRule.MemoryUsageRule, warning, "The memory usage is out of range.");

            // Output checks.
            Add(ValidationRule.OutputRule, warning, "The output reports a problem.");
            Add(ValidationRule.OutputStartupTimeRule, warning, "The output took too long to start.");
            Add(ValidationRule.OutputFriendlyNameMatchRule, warning, "The output name does not match.");
            Add(ValidationRule.OutputSdiToIpMatchRule, warning, "The output SDI to IP configuration does not match.");
            Add(ValidationRule.OutputCardRule, warning, "The output card reports a problem.");
            Add(ValidationRule.OutputSaneEdidRule, warning, "The output EDID is not sane.");
            Add(ValidationRule.OutputDisplayIdRule, warning, "The output display id is invalid.");
            Add(ValidationRule.OutputPixelClockRule, warning, "The output pixel clock is out of range.");
            Add(ValidationRule.OutputHdmiStreamTypeRule, warning, "The output HDMI stream type is invalid.");
            Add(ValidationRule.OutputInvalidPixelClockRule, warning, "The output pixel clock is invalid.");
            Add(ValidationRule.OutputInvalidBitsPerPixelRule, warning, "The output bits per pixel are invalid.");
            Add(ValidationRule.OutputDisplayNameRule, warning, "The output display name is invalid.");
            Add(ValidationRule.OutputEdidChecksumRule, warning, "The output EDID checksum is wrong.");
            Add(ValidationRule.OutputDigitalDeviceMismatchRule, warning, "The output digital device does not match.");
            Add(ValidationRule.OutputEdidAnalogSignalRule, warning, "The output EDID reports an analog signal.");
            Add(ValidationRule.OutputOverlappingScreenRule, warning, "The output screen overlaps another screen.");
            Add(ValidationRule.OutputCutOffScreenRule, warning, "The output screen is cut off.");
            Add(ValidationRule.OutputPrimaryScreenRule, warning, "The output primary screen is wrong.");
            Add(ValidationRule.OutputScreenRatioRule, warning, "The output screen ratio is wrong.");
            Add(ValidationRule.OutputHorizontalResolutionRule, warning, "The output horizontal resolution is wrong.");
            Add(ValidationRule.OutputVerticalResolutionRule, warning, "The output vertical resolution is wrong.");
            Add(ValidationRule.OutputDesktopResolutionRule, warning, "The desktop resolution is wrong.");
            Add(ValidationRule.OutputActiveConnectorRule, warning, "The output connector is not active.");
            Add(ValidationRule.OutputInvalidRefreshRateRule, warning, "The output refresh rate is invalid.");
            Add(ValidationRule.OutputInactiveScreenRule, warning, "The output screen is inactive.");
            Add(ValidationRule.OutputRedundantInactiveScreenRule, warning, "The output has a redundant inactive screen.");
            Add(ValidationRule.OutputHiddenModeRule, warning, "The output uses a hidden mode.");
            Add(ValidationRule.OutputDisplayDriversRule, warning, "The output display drivers report a problem.");
            Add(ValidationRule.OutputEdidV2Rule, warning, "The output EDID version is not supported.");
            Add(ValidationRule.OutputUpgradeRequiredMonitorDriversRule, warning, "The monitor drivers need an upgrade.");
            Add(ValidationRule.OutputStaleModeRule, warning, "The output mode is stale.");
            Add(ValidationRule.OutputDehuTimeRule, warning, "The output DEHU time is out of range.");

            // Input checks.
            Add(ValidationRule.InputDeviceRule, warning, "The input device reports a problem.");
            Add(ValidationRule.InputConnectorRule, warning, "The input connector reports a problem.");
            Add(ValidationRule.InputFriendlyNameMatchRule, warning, "The input name does not match.");
            Add(ValidationRule.InputSdiToIpMatchRule, warning, "The input SDI to IP configuration does not match.");
            Add(ValidationRule.InputSignalsStatusChecksumRule, warning, "The input signal status checksum is wrong.");
            Add(ValidationRule.InputNoSignalRule, warning, "The input has no signal.");
            Add(ValidationRule.InputCodecMismatchRule, warning, "The input codec does not match.");
            Add(ValidationRule.InputFileFormatMismatchRule, warning, "The input file format does not match.");
            Add(ValidationRule.InputCodecMismatchRule2, warning, "The input codec does not match.");
            Add(ValidationRule.InputBlackFramesRule, warning, "The input shows black frames.");
            Add(ValidationRule.InputDroppedFramesRule, warning, "The input drops frames.");
            Add(ValidationRule.InputProcessingErrorsRule, warning, "The input reports processing errors.");
            Add(ValidationRule.InputBufferingErrorsRule, warning, "The input reports buffering errors.");
            Add(ValidationRule.InputLatencyRule, warning, "The input latency is out of range.");
            Add(ValidationRule.InputClockLockRule, warning, "The input clock is not locked.");
            Add(ValidationRule.InputLinkLockRule, warning, "The input link is not locked.");
            Add(ValidationRule.InputDriftErrorsRule, warning, "The input reports drift errors.");
            Add(ValidationRule.InputChannelNotEnoughAudioRule, warning, "The input channel has not enough audio.");
            Add(ValidationRule.InputChannelLowAudioRule, warning, "The input channel audio is low.");
            Add(ValidationRule.InputChannelDigitalSilenceRule, warning, "The input channel is digitally silent.");
            Add(ValidationRule.InputChannelHighAudioRule, warning, "The input channel audio is high.");

            // SQX device rules.
            Add(ValidationRule.SqxDeviceConnectionsRule, warning, "The SQX device connections report a problem.");
            Add(ValidationRule.SqxTemperatureRule, error, "An SQX card temperature is out of range.");
            Add(ValidationRule.SqxCardMemoryRule, warning, "The SQX card memory is out of range.");
            Add(ValidationRule.SqxDriverRule, warning, "The SQX driver reports a problem.");
            Add(ValidationRule.SqxGpsStatusRule, warning, "The SQX GPS status reports a problem.");
            Add(ValidationRule.SqxGpsSignalRule, warning, "The SQX GPS signal is missing.");

            return defaults.OrderBy(template => template.Rule);
        }

        #endregion
    }
}
