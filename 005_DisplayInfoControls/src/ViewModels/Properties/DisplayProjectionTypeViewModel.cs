using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for the read-only projection type (light source) of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasProjectionType))]
    public sealed class DisplayProjectionTypeViewModel : DisplayPropertyViewModel<ProjectionType>
    {
        private readonly IDisplayHasProjectionType _displayHasProjectionType;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayProjectionTypeViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayProjectionTypeViewModel(IDisplayHasProjectionType display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("ProjectionTypePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            _displayHasProjectionType = display;
        }

        /// <summary>
        /// The projection type can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        /// <summary>
        /// Gets the projection type as text of the current culture
        /// </summary>
        public string TranslatedValue => TranslationManager.Instance.GetString(Value);

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasProjectionType.ProjectionType);
            OnNamedPropertyChanged(nameof(TranslatedValue));
        }
    }
}
