using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the read-only manufacturer of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasManufacturer))]
    public sealed class DisplayManufacturerViewModel : DisplayPropertyViewModel<string>
    {
        private readonly IDisplayHasManufacturer _displayHasManufacturer;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayManufacturerViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayManufacturerViewModel(IDisplayHasManufacturer display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("ManufacturerPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasManufacturer = display;
        }

        /// <summary>
        /// The manufacturer can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasManufacturer.Manufacturer);
        }
    }
}
