using System;

namespace Diagnostics.Inspectors.Shared
{
    /// <summary>
    /// A video mode: its active size, refresh rate and scan type.
    /// </summary>
    public sealed class DisplayMode
    {
        public int HorizontalActive { get; set; }

        public int VerticalActive { get; set; }

        public float RefreshRate { get; set; }

        public bool IsInterlaced { get; set; }

        /// <summary>
        /// Same size and scan type, with refresh rates no more than <paramref name="tolerance"/> apart.
        /// </summary>
        public bool Equals(DisplayMode other, float tolerance)
        {
            return other != null &&
                   HorizontalActive == other.HorizontalActive &&
                   VerticalActive == other.VerticalActive &&
                   IsInterlaced == other.IsInterlaced &&
                   Math.Abs(RefreshRate - other.RefreshRate) <= tolerance;
        }
    }
}
