using System.Diagnostics;
using System.Reflection;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// Starts this program again in another mode.
    /// </summary>
    public static class DiagnosticSuiteLauncher
    {
        /// <summary>
        /// Opens a snapshot file in a new window of the program.
        /// </summary>
        public static void LaunchSnapshot(string fileName)
        {
            Process.Start(Assembly.GetEntryAssembly().Location, "\"" + fileName + "\"");
        }
    }
}
