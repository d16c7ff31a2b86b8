using SDK.HWMonitorManaged;
using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A monitored graphics card; a parameter is null when the device does not support it.
	/// </summary>
	public interface IHardwareMonitorGPU : IDisposable
	{
		int Index { get; }

		IHardwareMonitorParameter<GpuParameter> Temperature { get; }

		IHardwareMonitorParameter<GpuParameter> FanSpeed { get; }

		IHardwareMonitorParameter<GpuParameter> CoreVoltage { get; }

		IHardwareMonitorParameter<GpuParameter> CardIndex { get; }

		IHardwareMonitorParameter<GpuParameter> CardHandle { get; }

		IHardwareMonitorParameter<GpuParameter> CardModel { get; }

		/// <summary>
		/// The card's PCI location, from its card handle.
		/// </summary>
		HardwareMonitorPCILocation GetLocation();
	}
}
