using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the read-only model of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasModel))]
    public sealed class DisplayModelViewModel : DisplayPropertyViewModel<string>
    {
        private readonly IDisplayHasModel _displayHasModel;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayModelViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayModelViewModel(IDisplayHasModel display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("ModelPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasModel = display;
        }

        /// <summary>
        /// The model can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasModel.Model);
        }
    }
}
