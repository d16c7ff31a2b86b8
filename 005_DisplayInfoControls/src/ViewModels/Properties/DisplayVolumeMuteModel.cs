using System;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for controlling whether or not a display is muted (i.e. its audio has been turned off)
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyVolumeMute), typeof(IDisplayHasVolumeMute))]
    public sealed class DisplayVolumeMuteModel : DisplayPropertyViewModel<bool>
    {
        private readonly IDisplayHasVolumeMute _displayHasVolumeMute;
        private readonly IDisplayHasReadOnlyVolumeMute _displayHasReadOnlyVolumeMute;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayVolumeMuteModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayVolumeMuteModel(IDisplayHasVolumeMute display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("VolumeMutePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            // Both fields point to the same display; reads go through the read-only one and writes
            // through the writable one.
            _displayHasVolumeMute = display;
            _displayHasReadOnlyVolumeMute = display;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayVolumeMuteModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayVolumeMuteModel(IDisplayHasReadOnlyVolumeMute display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("VolumeMutePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            // _displayHasVolumeMute stays null here, so IsReadOnly is true.
            _displayHasReadOnlyVolumeMute = display;
        }

        public override bool IsReadOnly => _displayHasVolumeMute == null;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                // The name is taken from _displayHasVolumeMute only for nameof, which is evaluated at
                // compile time, so it works even when that field is null.
                if (propertyName == null || propertyName == nameof(_displayHasVolumeMute.IsVolumeMuted))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            // Reads always use the read-only interface, which is set by both constructors.
            SetValue(_displayHasReadOnlyVolumeMute.IsVolumeMuted);
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            // The display is written only when its mute state differs, so no redundant command is
            // sent.
            if (_displayHasVolumeMute.IsVolumeMuted != Value)
                _displayHasVolumeMute.IsVolumeMuted = Value;
        }
    }
}
