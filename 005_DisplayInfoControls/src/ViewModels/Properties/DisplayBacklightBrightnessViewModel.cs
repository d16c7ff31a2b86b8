using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayLevelViewModel"/> for the backlight brightness of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyBacklightBrightness), typeof(IDisplayHasBacklightBrightness))]
    public sealed class DisplayBacklightBrightnessViewModel : DisplayLevelViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DisplayBacklightBrightnessViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayBacklightBrightnessViewModel(IDisplayHasBacklightBrightness display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("BacklightBrightnessPropertyTitle"), nameof(display.BacklightBrightness), () => display.BacklightBrightness, level => display.BacklightBrightness = level, propertyChangedCallback)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayBacklightBrightnessViewModel"/> that only reads
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayBacklightBrightnessViewModel(IDisplayHasReadOnlyBacklightBrightness display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("BacklightBrightnessPropertyTitle"), nameof(display.BacklightBrightness), () => display.BacklightBrightness, null, propertyChangedCallback)
        {
        }
    }
}
