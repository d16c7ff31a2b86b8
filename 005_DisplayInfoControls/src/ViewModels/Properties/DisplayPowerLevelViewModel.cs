using System;
using System.Collections.Generic;
using System.Linq;
using DisplayInfo.Controls.Converters;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the power level (e.g. eco modes) of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasPowerLevel), typeof(IDisplayHasPowerLevel))]
    public sealed class DisplayPowerLevelViewModel : DisplaySelectablePropertyViewModel<DisplayPowerLevel>
    {
        private readonly IDisplayHasPowerLevel _displayHasPowerLevel;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPowerLevelViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayPowerLevelViewModel(IDisplayHasPowerLevel display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("PowerLevelPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasPowerLevel = display;
        }

        public override bool IsReadOnly => false;

        ///<inheritdoc cref="DisplaySelectablePropertyViewModel{T}"/>
        public override IReadOnlyList<DisplayPowerLevel> AvailableValues => _displayHasPowerLevel.DefinedPowerLevels;

        /// <summary>
        /// Gets <see cref="AvailableValues"/> with their text in the current culture
        /// </summary>
        public IReadOnlyList<TranslatedEnumValue> TranslatedValues =>
            AvailableValues.Select(level => new TranslatedEnumValue(TranslationManager.Instance.GetString(level), level)).ToList();

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                if (propertyName == null || propertyName == nameof(_displayHasPowerLevel.PowerLevel))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasPowerLevel.PowerLevel);
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            if (_displayHasPowerLevel.PowerLevel != Value)
                _displayHasPowerLevel.PowerLevel = Value;
        }
    }
}
