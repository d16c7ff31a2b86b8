using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Diagnostics.Inspectors.GraphicsCards;
using DisplayInfo.Utilities;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides an image of the whole desktop, over every screen, and the desktop's rectangle.
    /// </summary>
    public sealed class DesktopCaptureProvider : BaseDisposable
    {
        /// <param name="graphicsCardInspector">The graphics card inspector; the desktop is read from
        /// Windows itself, so it is not read.</param>
        public DesktopCaptureProvider(GraphicsCardInspector graphicsCardInspector)
        {
        }

        /// <summary>
        /// Gets a PNG image of the desktop; empty when the desktop cannot be copied (no interactive
        /// session).
        /// </summary>
        public byte[] ProvideDiagnostics()
        {
            ThrowIfDisposed();

            try
            {
                var desktop = SystemInformation.VirtualScreen;
                using (var image = new Bitmap(desktop.Width, desktop.Height))
                using (var stream = new MemoryStream())
                {
                    using (var graphics = Graphics.FromImage(image))
                    {
                        graphics.CopyFromScreen(desktop.Location, Point.Empty, desktop.Size);
                    }

                    image.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"The desktop could not be copied: {ex.Message}");
                return new byte[0];
            }
        }

        /// <summary>
        /// Gets the rectangle of the desktop over every screen; empty when there is none.
        /// </summary>
        public Rectangle GetDesktopRectangle()
        {
            ThrowIfDisposed();

            try
            {
                return SystemInformation.VirtualScreen;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"The desktop could not be measured: {ex.Message}");
                return Rectangle.Empty;
            }
        }
    }
}
