using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayLevelViewModel"/> for the contrast of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyContrast), typeof(IDisplayHasContrast))]
    public sealed class DisplayContrastViewModel : DisplayLevelViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DisplayContrastViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayContrastViewModel(IDisplayHasContrast display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("ContrastPropertyTitle"), nameof(display.Contrast), () => display.Contrast, level => display.Contrast = level, propertyChangedCallback)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayContrastViewModel"/> that only reads
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayContrastViewModel(IDisplayHasReadOnlyContrast display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("ContrastPropertyTitle"), nameof(display.Contrast), () => display.Contrast, null, propertyChangedCallback)
        {
        }
    }
}
