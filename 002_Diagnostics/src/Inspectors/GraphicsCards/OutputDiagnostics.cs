using System.Collections.Generic;
using System.Drawing;
using Diagnostics.Inspectors.Edid;
using Diagnostics.Inspectors.Shared;

namespace Diagnostics.Inspectors.GraphicsCards
{
    /// <summary>
    /// One output of a graphics card. <see cref="Index"/> counts over all graphics cards.
    /// </summary>
    public sealed class OutputDiagnostics
    {
        public string PortName { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// The screen this output shows, if any.
        /// </summary>
        public int? ScreenIndex { get; set; }

        public bool IsActive { get; set; }

        public Rectangle? DesktopRectangle { get; set; }

        public Rectangle? VisibleRectangle { get; set; }

        /// <summary>
        /// Every desktop region the output shows; null when only <see cref="DesktopRectangle"/> is known.
        /// </summary>
        public List<Rectangle> AllDesktopRectangles { get; set; }

        /// <summary>
        /// Every visible region of the output; null when only <see cref="VisibleRectangle"/> is known.
        /// </summary>
        public List<Rectangle> AllVisibleRectangles { get; set; }

        public bool IsConnected { get; set; }

        public bool? IsHdcpSupported { get; set; }

        public bool IsHdcpEnabled { get; set; }

        public HdcpAuthResultCode HdcpStatus { get; set; }

        public TwinErrorCode? TwinStatusCode { get; set; }

        public OutputPixelFormat? PixelFormat { get; set; }

        public DisplayTimings ActiveTimings { get; set; }

        public DisplayEdid Edid { get; set; }

        /// <summary>
        /// Diagnostics of the port's own kind, or null.
        /// </summary>
        public OutputPortDiagnostics Diagnostics { get; set; }
    }
}
