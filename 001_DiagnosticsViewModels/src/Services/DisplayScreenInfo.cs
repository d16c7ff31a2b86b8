using DisplayInfo;

namespace Diagnostics.ViewModels.Services
{
    /// <summary>
    /// What a diagnostics service knows of the display on one screen.
    /// </summary>
    public sealed class DisplayScreenInfo
    {
        /// <summary>
        /// The display, or null when none could be reached.
        /// </summary>
        public IDisplay Display { get; set; }

        public bool IsSupported { get; set; }

        public bool IsConfigured { get; set; }
    }
}
