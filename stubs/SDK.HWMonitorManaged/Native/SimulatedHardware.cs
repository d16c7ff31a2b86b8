// Part of the stand-in for the hardware monitor's native library (SDK.HWMonitorManaged.Native): the simulated devices it
// serves, as a test builds them or as the simulation file holds them, e.g.
//   <HardwareSimulation Platform="Simulated">
//     <Device Kind="Gpu" SupportError="19988484">
//       <Sensor Name="Temperature" Values="41000 42500" Minimum="0" Maximum="105000" />
//       <Sensor Name="CardHandle" Values="2587" />
//     </Device>
//   </HardwareSimulation>
// A sensor is named after its parameter value (chassis power-supply readings: "Psu" + the ChassisPsuParameter name).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SDK.HWMonitorManaged.Native
{
	public enum DeviceKind
	{
		Cpu,
		Gpu,
		Sqx,
		Vision,
		Chassis
	}

	[XmlRoot("HardwareSimulation")]
	public class SimulatedHardware
	{
		[XmlAttribute]
		public SupportedPlatform Platform { get; set; }

		[XmlElement("Device")]
		public List<SimulatedDevice> Devices { get; set; } = new List<SimulatedDevice>();

		/// <summary>
		/// True between the library's load and its release.
		/// </summary>
		[XmlIgnore]
		public bool Loaded { get; set; }
	}

	public class SimulatedDevice
	{
		[XmlAttribute]
		public DeviceKind Kind { get; set; }

		/// <summary>
		/// When not 0, every "is parameter supported" query on this device fails with this error code.
		/// </summary>
		[XmlAttribute]
		public int SupportError { get; set; }

		[XmlElement("Sensor")]
		public List<SimulatedSensor> Sensors { get; set; } = new List<SimulatedSensor>();

		/// <summary>
		/// Handles open on this device.
		/// </summary>
		[XmlIgnore]
		public int OpenHandles;

		/// <summary>
		/// A sensor that is not described is unsupported and reads 0.
		/// </summary>
		public bool IsSupported(string name)
		{
			if (SupportError != 0)
				throw new HardwareMonitorException(SupportError);

			return Find(name) != null;
		}

		public int Read(string name) => Find(name)?.Read() ?? 0;

		public int ReadMinimum(string name) => Find(name)?.Checked().Minimum ?? 0;

		public int ReadMaximum(string name) => Find(name)?.Checked().Maximum ?? 0;

		SimulatedSensor Find(string name) => Sensors.FirstOrDefault(s => s.Name == name);
	}

	public class SimulatedSensor
	{
		int reads;

		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// The readings, returned one per read in turn.
		/// </summary>
		[XmlAttribute]
		public int[] Values { get; set; } = new int[0];

		[XmlAttribute]
		public int Minimum { get; set; }

		[XmlAttribute]
		public int Maximum { get; set; }

		/// <summary>
		/// When not 0, every read of this sensor fails with this error code.
		/// </summary>
		[XmlAttribute]
		public int Error { get; set; }

		internal SimulatedSensor Checked()
		{
			if (Error != 0)
				throw new HardwareMonitorException(Error);

			return this;
		}

		internal int Read() => Checked().Values.Length == 0 ? 0 : Values[reads++ % Values.Length];
	}
}
