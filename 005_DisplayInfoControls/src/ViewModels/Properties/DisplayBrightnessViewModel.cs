using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayLevelViewModel"/> for the brightness of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyBrightness), typeof(IDisplayHasBrightness))]
    public sealed class DisplayBrightnessViewModel : DisplayLevelViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DisplayBrightnessViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayBrightnessViewModel(IDisplayHasBrightness display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("BrightnessPropertyTitle"), nameof(display.Brightness), () => display.Brightness, level => display.Brightness = level, propertyChangedCallback)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayBrightnessViewModel"/> that only reads
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayBrightnessViewModel(IDisplayHasReadOnlyBrightness display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("BrightnessPropertyTitle"), nameof(display.Brightness), () => display.Brightness, null, propertyChangedCallback)
        {
        }
    }
}
