using System;
using System.Collections.Generic;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// A <see cref="DisplayPropertyViewModel"/> for choosing the display memory slot of a Mitsubishi display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasMitsubishiDisplayMemory), typeof(IDisplayHasMitsubishiDisplayMemory))]
    public sealed class DisplayMemoryViewModel : DisplaySelectablePropertyViewModel<string>
    {
        private readonly IDisplayHasMitsubishiDisplayMemory _displayHasDisplayMemory;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayMemoryViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayMemoryViewModel(IDisplayHasMitsubishiDisplayMemory display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("DisplayMemoryPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            _displayHasDisplayMemory = display;
        }

        public override bool IsReadOnly => false;

        ///<inheritdoc cref="DisplaySelectablePropertyViewModel{T}"/>
        public override IReadOnlyList<string> AvailableValues => _displayHasDisplayMemory.AvailableDisplayMemorySlots;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                if (propertyName == null || propertyName == nameof(_displayHasDisplayMemory.DisplayMemory))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasDisplayMemory.DisplayMemory);
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            if (!object.Equals(_displayHasDisplayMemory.DisplayMemory, Value))
                _displayHasDisplayMemory.DisplayMemory = Value;
        }
    }
}
