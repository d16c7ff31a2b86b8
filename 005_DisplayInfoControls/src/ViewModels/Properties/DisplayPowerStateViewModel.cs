using System;
using System.Collections.Generic;
using System.Linq;
using DisplayInfo.Controls.Converters;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the power state of a display; each newly read
    /// state is reported to the owner, which enables its commands only while the display is on.
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyPowerState), typeof(IDisplayHasPowerState))]
    public sealed class DisplayPowerStateViewModel : DisplaySelectablePropertyViewModel<PowerState>
    {
        private readonly IDisplayHasPowerState _displayHasPowerState;
        private readonly IDisplayHasReadOnlyPowerState _displayHasReadOnlyPowerState;
        private readonly Action<PowerState> _powerStateChangedCallback;
        private PowerState? _reportedPowerState;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPowerStateViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        /// <param name="powerStateChangedCallback">The callback invoked when the display reports a new power state</param>
        public DisplayPowerStateViewModel(IDisplayHasPowerState display, Action<DisplayPropertyViewModel> propertyChangedCallback, Action<PowerState> powerStateChangedCallback)
            : this((IDisplayHasReadOnlyPowerState)display, propertyChangedCallback, powerStateChangedCallback)
        {
            _displayHasPowerState = display;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPowerStateViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        /// <param name="powerStateChangedCallback">The callback invoked when the display reports a new power state</param>
        public DisplayPowerStateViewModel(IDisplayHasReadOnlyPowerState display, Action<DisplayPropertyViewModel> propertyChangedCallback, Action<PowerState> powerStateChangedCallback)
            : base(TranslationManager.Instance.GetString("PowerStatePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasReadOnlyPowerState = display;
            _powerStateChangedCallback = powerStateChangedCallback;
        }

        public override bool IsReadOnly => _displayHasPowerState == null;

        /// <summary>
        /// The states the display can be set to; a read-only display lists every state.
        /// </summary>
        public override IReadOnlyList<PowerState> AvailableValues =>
            _displayHasPowerState?.ValidPowerStates ?? Enum.GetValues(typeof(PowerState)).Cast<PowerState>().ToList();

        /// <summary>
        /// Gets <see cref="AvailableValues"/> with their text in the current culture
        /// </summary>
        public IReadOnlyList<TranslatedEnumValue> TranslatedValues =>
            AvailableValues.Select(state => new TranslatedEnumValue(TranslationManager.Instance.GetString(state), state)).ToList();

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                if (propertyName == null || propertyName == nameof(_displayHasReadOnlyPowerState.PowerState))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            PowerState powerState = _displayHasReadOnlyPowerState.PowerState;
            SetValue(powerState);

            if (_reportedPowerState != powerState)
            {
                _reportedPowerState = powerState;
                _powerStateChangedCallback?.Invoke(powerState);
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            if (_displayHasPowerState.PowerState != Value)
                _displayHasPowerState.PowerState = Value;
        }
    }
}
