using DisplayInfo.Utilities;
using Microsoft.Win32;
using static Diagnostics.Model.SystemSoftwareDiagnostics;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the OEM that set up the machine; the card driver versions are filled in from the
    /// device tree by the live diagnostics.
    /// </summary>
    public sealed class DriverVersionsProvider : BaseDisposable
    {
        public DriverDiagnostics ProvideDiagnostics()
        {
            ThrowIfDisposed();

            return new DriverDiagnostics()
            {
                // Null when no OEM has recorded its name.
                Oem = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", "Manufacturer", null) as string
            };
        }
    }
}
