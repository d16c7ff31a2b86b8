using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayLevelViewModel"/> for the sound volume of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasVolume), typeof(IDisplayHasVolume))]
    public sealed class DisplayVolumeViewModel : DisplayLevelViewModel
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DisplayVolumeViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayVolumeViewModel(IDisplayHasVolume display, Action<DisplayPropertyViewModel> propertyChangedCallback)
            : base(TranslationManager.Instance.GetString("VolumePropertyTitle"), nameof(display.Volume), () => display.Volume, level => display.Volume = level, propertyChangedCallback)
        {
        }
    }
}
