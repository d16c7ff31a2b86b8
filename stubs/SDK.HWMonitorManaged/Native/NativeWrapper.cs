// Stand-in for the hardware monitor's native library (SDK.HWMonitorManaged.Native). No device driver can be had here, so
// it serves simulated devices: the ones a test puts in Simulation, else the ones the XML file named by the app setting
// "HWMonitorSimulationFile" describes; with neither it reports no devices.
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SDK.HWMonitorManaged.Native
{
	public class NativeWrapper
	{
		public const string SimulationFileSetting = "HWMonitorSimulationFile";

		/// <summary>
		/// Error raised when a device index is out of range.
		/// </summary>
		public const int NoSuchDevice = 1;

		SimulatedHardware hardware = new SimulatedHardware();

		/// <summary>
		/// Hardware described by a test; when null, <see cref="Load"/> reads the settings file.
		/// </summary>
		public static SimulatedHardware Simulation { get; set; }

		public void Load()
		{
			hardware = Simulation ?? ReadSimulationFile(ConfigurationManager.AppSettings[SimulationFileSetting]);
			hardware.Loaded = true;
		}

		public void Unload() => hardware.Loaded = false;

		public SupportedPlatform Platform => hardware.Platform;

		public int Count(DeviceKind kind) => hardware.Devices.Count(d => d.Kind == kind);

		public SimulatedDevice Open(DeviceKind kind, int index)
		{
			SimulatedDevice device = hardware.Devices.Where(d => d.Kind == kind).ElementAtOrDefault(index) ?? throw new HardwareMonitorException(NoSuchDevice);
			device.OpenHandles++;
			return device;
		}

		static SimulatedHardware ReadSimulationFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return new SimulatedHardware();

			using (FileStream stream = File.OpenRead(path))
				return (SimulatedHardware)new XmlSerializer(typeof(SimulatedHardware)).Deserialize(stream);
		}
	}
}
