using System.Collections.Generic;
using Diagnostics.Inspectors.Shared;

namespace Diagnostics.Inspectors.Edid
{
    /// <summary>
    /// What a display reports about itself in its EDID.
    /// </summary>
    public sealed class DisplayEdid
    {
        public string DisplayName { get; set; }

        public string DisplaySerial { get; set; }

        public DisplayMode RecommendedMode { get; set; }

        public List<DisplayMode> SupportedModes { get; set; }
    }
}
