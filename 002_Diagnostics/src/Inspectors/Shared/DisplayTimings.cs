namespace Diagnostics.Inspectors.Shared
{
    /// <summary>
    /// The timings of a video signal; frequencies in kHz (horizontal) and Hz (vertical), the pixel
    /// clock in MHz and the rest in pixels or lines.
    /// </summary>
    public sealed class DisplayTimings
    {
        public float PixelClock { get; set; }
        public float HorizontalFrequency { get; set; }
        public int HorizontalActive { get; set; }
        public int HorizontalRightBorder { get; set; }
        public int HorizontalFrontPorch { get; set; }
        public int HorizontalSyncTime { get; set; }
        public int HorizontalBackPorch { get; set; }
        public int HorizontalLeftBorder { get; set; }
        public float VerticalFrequency { get; set; }
        public int VerticalActive { get; set; }
        public int VerticalBottomBorder { get; set; }
        public int VerticalFrontPorch { get; set; }
        public int VerticalSyncTime { get; set; }
        public int VerticalBackPorch { get; set; }
        public int VerticalTopBorder { get; set; }
    }
}
