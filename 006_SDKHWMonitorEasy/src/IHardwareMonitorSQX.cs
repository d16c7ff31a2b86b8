using SDK.HWMonitorManaged;
using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A monitored SQX (decode) card; a parameter is null when the device does not support it.
	/// </summary>
	public interface IHardwareMonitorSQX : IDisposable
	{
		int Index { get; }

		IHardwareMonitorParameter<SqxParameter> BoardTemperature { get; }

		IHardwareMonitorParameter<SqxParameter> Cpu1Temperature { get; }

		IHardwareMonitorParameter<SqxParameter> Cpu2Temperature { get; }

		IHardwareMonitorParameter<SqxParameter> Cpu3Temperature { get; }

		IHardwareMonitorParameter<SqxParameter> Cpu4Temperature { get; }

		IHardwareMonitorParameter<SqxParameter> CardHandle { get; }

		/// <summary>
		/// The card's PCI location, from its card handle.
		/// </summary>
		HardwareMonitorPCILocation GetLocation();
	}
}
