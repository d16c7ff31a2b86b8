using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the read-only serial number of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasSerialNumber))]
    public sealed class DisplaySerialNumberViewModel : DisplayPropertyViewModel<string>
    {
        private readonly IDisplayHasSerialNumber _displayHasSerialNumber;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplaySerialNumberViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplaySerialNumberViewModel(IDisplayHasSerialNumber display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("SerialNumberPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasSerialNumber = display;
        }

        /// <summary>
        /// The serial number can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasSerialNumber.SerialNumber);
        }
    }
}
