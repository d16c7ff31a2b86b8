using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Diagnostics.Shared.Model;
using DisplayInfo.Utilities;
using SDK.HWMonitorEasy;
using static Diagnostics.Model.SystemHardwareDiagnostics;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the machine's name, memory, processors, serial numbers and motherboard, as
    /// Windows Management Instrumentation reports them.
    /// </summary>
    public sealed class MachineDiagnosticsProvider : BaseDisposable
    {
        /// <param name="hardwareMonitor">The hardware monitor, or null when it failed to start; none
        /// of the machine's figures is a sensor reading, so it is not read.</param>
        public MachineDiagnosticsProvider(IHardwareMonitor hardwareMonitor)
        {
        }

        public MachineDiagnostics ProvideDiagnostics()
        {
            ThrowIfDisposed();

            var baseBoard = Query("Win32_BaseBoard", "Manufacturer", "Product", "SerialNumber").FirstOrDefault();
            return new MachineDiagnostics()
            {
                ComputerName = Environment.MachineName,
                MemoryInBytes = Query("Win32_ComputerSystem", "TotalPhysicalMemory").Select(system => Convert.ToInt64(system["TotalPhysicalMemory"])).FirstOrDefault(),
                Processors = Query("Win32_Processor", "Name").Select(processor => ((string)processor["Name"])?.Trim()).ToArray(),
                SystemSerialNumber = Query("Win32_BIOS", "SerialNumber").Select(bios => bios["SerialNumber"] as string).FirstOrDefault(),
                MotherboardSerialNumber = baseBoard?["SerialNumber"] as string,
                Motherboard = baseBoard == null ? null : new MotherboardInformation()
                {
                    Manufacturer = baseBoard["Manufacturer"] as string,
                    Product = baseBoard["Product"] as string
                }
            };
        }

        /// <summary>
        /// The properties of each instance of a class; none when the class cannot be queried.
        /// </summary>
        private static List<Dictionary<string, object>> Query(string className, params string[] properties)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT {string.Join(", ", properties)} FROM {className}"))
                using (var results = searcher.Get())
                {
                    return results.Cast<ManagementBaseObject>().Select(result => properties.ToDictionary(property => property, property => result[property])).ToList();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{className} could not be queried: {ex.Message}");
                return new List<Dictionary<string, object>>();
            }
        }
    }
}
