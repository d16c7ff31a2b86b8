using System.Diagnostics;
using System.Linq;

namespace DisplayInfo
{
    /// <summary>
    /// Process-wide switch for tracing what the display connections send and receive.
    /// </summary>
    public static class Logger
    {
        public static bool TraceMessages { get; set; }

        /// <summary>
        /// Traces the bytes as hex, e.g. "192.168.0.10:1515 sent AA 11 01 00 12", when
        /// <see cref="TraceMessages"/> is set.
        /// </summary>
        internal static void TraceBytes(string link, string direction, byte[] data, int index, int length)
        {
            if (TraceMessages)
            {
                Trace.WriteLine($"{link} {direction} {string.Join(" ", data.Skip(index).Take(length).Select(b => b.ToString("X2")))}");
            }
        }
    }
}
