using System;
using System.IO;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// Files the program reads from fixed places.
    /// </summary>
    public static class FilePaths
    {
        /// <summary>
        /// Gets the path of the hardware limits file that, where it exists, replaces the built-in limits.
        /// </summary>
        public static string HardwareParamsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DiagnosticSuite", "HardwareParams.xml");
    }
}
