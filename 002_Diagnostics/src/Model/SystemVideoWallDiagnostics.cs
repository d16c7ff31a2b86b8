using System.Collections.Generic;
using System.Drawing;
using Diagnostics.Inspectors.GraphicsCards;
using DisplayInfo.Wcf;

namespace Diagnostics.Model
{
    public sealed class SystemVideoWallDiagnostics
    {
        public SystemVideoWallDiagnostics()
        {
            DisplayDetails = new Dictionary<int, SavedDisplay>();
        }

        /// <summary>
        /// An image of the whole desktop; empty when none was taken.
        /// </summary>
        public byte[] DesktopSnapshot { get; set; }

        public Rectangle VideoWallSize { get; set; }

        public int HeadsPerGpu { get; set; }

        public List<VirtualView> VirtualViews { get; set; }

        public List<GenlockEntry> GenlockEntries { get; set; }

        /// <summary>
        /// The display on each screen, by screen index; null in files that have none.
        /// </summary>
        public Dictionary<int, SavedDisplay> DisplayDetails { get; set; }
    }
}
