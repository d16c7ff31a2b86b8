// Stand-in for the vendor's graphics-card inspector, which reads the vendor's graphics driver and
// cannot be had here. Compiled into Diagnostics.exe, since it hands on the model's own output
// records. It reports what a machine without the vendor's graphics cards reports: no watermark,
// outputs, virtual views, genlock entries or raw diagnostics for any device, and a WDDM driver.
using System.Collections.Generic;
using System.Linq;

namespace Diagnostics.Inspectors.GraphicsCards
{
    public sealed class GraphicsCardInspector
    {
        /// <summary>
        /// Rereads the driver's state.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Files of raw driver diagnostics, by file name.
        /// </summary>
        public IEnumerable<KeyValuePair<string, byte[]>> GetRawDiagnostics()
        {
            return Enumerable.Empty<KeyValuePair<string, byte[]>>();
        }

        /// <summary>
        /// The watermark of the graphics card on the PCI bus, or null.
        /// </summary>
        public GraphicsCardWatermark GetWatermarkForDevice(int bus)
        {
            return null;
        }

        public IEnumerable<OutputDiagnostics> GetOutputsForDevice(int bus)
        {
            return Enumerable.Empty<OutputDiagnostics>();
        }

        public bool GetIsWddm()
        {
            return true;
        }

        public int GetHeadsPerGpu()
        {
            return 0;
        }

        public List<VirtualView> GetVirtualViews()
        {
            return new List<VirtualView>();
        }

        public List<GenlockEntry> GetGenlockEntries()
        {
            return new List<GenlockEntry>();
        }
    }

    /// <summary>
    /// What a graphics card's watermark tells of it.
    /// </summary>
    public sealed class GraphicsCardWatermark
    {
        public string Serial { get; set; }

        public string VideoBiosVersion { get; set; }
    }
}
