using System;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Model.HardwareParameters;
using Diagnostics.Shared.Services;
using SDK.HWMonitorManaged;

namespace Diagnostics.Shared.Validation
{
    /// <summary>
    /// The hardware fields of <see cref="ValidatableViewModel"/>: readings checked against the
    /// limits that the hardware information gives for the device they come from.
    /// </summary>
    public abstract partial class ValidatableViewModel
    {
        #region Fields

        private IHardwareInformationService _hardwareInformationService;

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers the validated fields, children and groups of this view model and its children.
        /// </summary>
        /// <param name="hardwareInformationService">Gives the limits of hardware readings.</param>
        public void SetupValidationRules(IHardwareInformationService hardwareInformationService)
        {
            _hardwareInformationService = hardwareInformationService;
            SetupValidationRulesCore();
        }

        #endregion

        #region Protected Methods

        protected void AddValidatedHardwareField(string name, ChassisParameter parameter, BackplaneInformationModel backplane, MotherboardInformation motherboard, Func<float?> value)
        {
            // SBC readings are limited per motherboard, the others per back panel.
            var rule = parameter.ToString().StartsWith("FanSpeed") ? ValidationRule.ChassisFansRule : ValidationRule.ChassisTemperatureRule;
            AddValidatedRangeField(name, rule, value, () => HardwareMonitorConfig.IsSbcParameter(parameter)
                ? _hardwareInformationService.FindParameterRange(parameter, _hardwareInformationService.DetermineMotherboardType(motherboard))
                : _hardwareInformationService.FindParameterRange(parameter, _hardwareInformationService.DetermineBackpanelName(backplane)));
        }

        protected void AddValidatedHardwareField(string name, ChassisPsuParameter parameter, MotherboardInformation motherboard, Func<float?> value)
        {
            var rule = parameter == ChassisPsuParameter.Temperature ? ValidationRule.PsuOutputTemperatureRule : ValidationRule.PsuOutputPowerRule;
            AddValidatedRangeField(name, rule, value, () => _hardwareInformationService.FindParameterRange(parameter, _hardwareInformationService.DeterminePsuType(motherboard)));
        }

        protected void AddValidatedHardwareField(string name, GpuParameter parameter, DisplayCardInformationModel card, Func<float?> value)
        {
            AddValidatedRangeField(name, ValidationRule.TemperatureRule, value, () => _hardwareInformationService.FindParameterRange(parameter, card?.Name));
        }

        protected void AddValidatedHardwareField(string name, VisionParameter parameter, CaptureCardInformationModel card, Func<float?> value)
        {
            AddValidatedRangeField(name, ValidationRule.TemperatureRule, value, () => _hardwareInformationService.FindParameterRange(parameter, card?.Name));
        }

        protected void AddValidatedHardwareField(string name, SqxParameter parameter, SQXCardInformationModel card, Func<float?> value)
        {
            AddValidatedRangeField(name, ValidationRule.SqxTemperatureRule, value, () => _hardwareInformationService.FindParameterRange(parameter, card?.Name));
        }

        #endregion

        #region Private Methods

        partial void InheritValidationServices(ValidatableViewModel child)
        {
            child._hardwareInformationService = _hardwareInformationService;
        }

        /// <summary>
        /// A missing reading, or a device without limits, passes.
        /// </summary>
        private void AddValidatedRangeField(string name, ValidationRule rule, Func<float?> value, Func<HardwareMonitorRangeConfig> range)
        {
            AddValidatedField(name, () =>
            {
                var reading = value();
                var limits = reading == null || _hardwareInformationService == null ? null : range();
                return CreateResultForRule(limits != null && IsOutOfRange(limits, reading.Value) ? rule : ValidationRule.Okay);
            });
        }

        private static bool IsOutOfRange(HardwareMonitorRangeConfig limits, float reading)
        {
            return reading < limits.Minimum || reading > limits.Maximum;
        }

        #endregion
    }
}
