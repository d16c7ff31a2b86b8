using System;
using DisplayInfo.Utilities;
using Microsoft.Win32;
using static Diagnostics.Model.SystemSoftwareDiagnostics;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the name, version and architecture of the operating system.
    /// </summary>
    public sealed class OperatingSystemDiagnosticsProvider : BaseDisposable
    {
        public OperatingSystemDiagnostics ProvideDiagnostics()
        {
            ThrowIfDisposed();

            return new OperatingSystemDiagnostics()
            {
                // The product name ("Windows 10 Enterprise") where Windows records it.
                Name = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string
                    ?? Environment.OSVersion.VersionString,
                Version = Environment.OSVersion.Version,
                Architecture = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"
            };
        }
    }
}
