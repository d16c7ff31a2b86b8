using System;
using System.Linq;
using SDK.HWMonitorManaged;

namespace SDK.HWMonitorEasy.Example
{
    /// <summary>
    /// Finds the monitored devices and prints each sensor they have, in the device's raw units, each card's PCI location and
    /// each chassis' power-supply readings, as the Diagnostics program reads them:
    ///     SDK.HWMonitorEasy.Example
    /// The device SDK's simulated devices come from the file named by the app setting HWMonitorSimulationFile.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            try
            {
                using (var monitor = new HardwareMonitor())
                {
                    monitor.Initialize();
                    Console.WriteLine($"Platform {monitor.Platform}: {monitor.CPUs.Count} CPUs, {monitor.GPUs.Count} GPUs, " +
                        $"{monitor.SQX.Count} SQX cards, {monitor.Vision.Count} Vision cards, {monitor.Chassis.Count} chassis");

                    foreach (var cpu in monitor.CPUs)
                        Print<CpuParameter>($"CPU {cpu.Index}", cpu, null);
                    foreach (var gpu in monitor.GPUs)
                        Print<GpuParameter>($"GPU {gpu.Index}", gpu, gpu.GetLocation());
                    foreach (var sqx in monitor.SQX)
                        Print<SqxParameter>($"SQX {sqx.Index}", sqx, sqx.GetLocation());
                    foreach (var vision in monitor.Vision)
                        Print<VisionParameter>($"Vision {vision.Index}", vision, vision.GetLocation());
                    foreach (var chassis in monitor.Chassis)
                    {
                        Print<ChassisParameter>($"Chassis {chassis.Index}", chassis, null);
                        var psu = Read(() => chassis.PSUInformation);
                        Console.WriteLine("  PSU: " + (psu is ChassisPsuInformation readings
                            ? string.Join(", ", typeof(ChassisPsuInformation).GetProperties().Select(p => $"{p.Name} {p.GetValue(readings)}"))
                            : psu));
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Prints a device, its PCI location when it is a card, and each sensor it has (a sensor it lacks is null).
        /// </summary>
        private static void Print<TParam>(string name, object device, HardwareMonitorPCILocation location)
        {
            Console.WriteLine(location == null ? name : $"{name}: PCI bus {location.Bus}, device {location.Device}, function {location.Function}");
            foreach (var property in device.GetType().GetProperties().Where(p => p.PropertyType == typeof(IHardwareMonitorParameter<TParam>)))
            {
                if (property.GetValue(device) is IHardwareMonitorParameter<TParam> sensor)
                    Console.WriteLine($"  {property.Name}: {Read(() => sensor.Current)} (minimum {sensor.Minimum}, maximum {sensor.Maximum})");
            }
        }

        /// <summary>
        /// A reading, or the device error that failed it.
        /// </summary>
        private static object Read(Func<object> read)
        {
            try
            {
                return read();
            }
            catch (HardwareMonitorException ex)
            {
                return "(" + ex.Message + ")";
            }
        }
    }
}
