namespace Diagnostics.Inspectors.GraphicsCards
{
    /// <summary>
    /// The genlock state of one screen.
    /// </summary>
    public sealed class GenlockEntry
    {
        public int ScreenIndex { get; set; }

        public bool IsMaster { get; set; }

        public float PixelClock { get; set; }

        public float RefreshRate { get; set; }

        public int ScanLine { get; set; }

        /// <summary>
        /// Scan lines away from the master.
        /// </summary>
        public int Deviation { get; set; }
    }

    /// <summary>
    /// One wall of screens as the graphics driver joins them.
    /// </summary>
    public sealed class VirtualView
    {
        public int PhysicalViewCount { get; set; }
    }
}
