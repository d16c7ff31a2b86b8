using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DisplayInfo.Utilities;
using Microsoft.Win32;
using static Diagnostics.Model.SystemSoftwareDiagnostics;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the applications listed in the machine's Uninstall keys, 64- and 32-bit.
    /// </summary>
    public sealed class InstalledSoftwareProvider : BaseDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public List<InstalledApplicationInformation> ProvideDiagnostics()
        {
            ThrowIfDisposed();

            var applications = new List<InstalledApplicationInformation>();
            var views = Environment.Is64BitOperatingSystem ? new[] { RegistryView.Registry64, RegistryView.Registry32 } : new[] { RegistryView.Default };
            foreach (var view in views)
            {
                using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var uninstall = machine.OpenSubKey(UninstallKey))
                {
                    if (uninstall == null)
                        continue;

                    foreach (var name in uninstall.GetSubKeyNames())
                    {
                        using (var entry = uninstall.OpenSubKey(name))
                        {
                            // Entries without a display name are updates and components, not applications.
                            if (!(entry?.GetValue("DisplayName") is string displayName))
                                continue;

                            DateTime installDate;
                            applications.Add(new InstalledApplicationInformation()
                            {
                                Name = displayName,
                                Publisher = entry.GetValue("Publisher") as string,
                                Version = entry.GetValue("DisplayVersion") as string,
                                InstallDate = DateTime.TryParseExact(entry.GetValue("InstallDate") as string, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate)
                                    ? installDate
                                    : (DateTime?)null
                            });
                        }
                    }
                }
            }

            return applications.OrderBy(application => application.Name).ToList();
        }
    }
}
