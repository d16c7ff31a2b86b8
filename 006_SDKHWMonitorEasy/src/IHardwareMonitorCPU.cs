using SDK.HWMonitorManaged;
using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A monitored CPU; a parameter is null when the device does not support it.
	/// </summary>
	public interface IHardwareMonitorCPU : IDisposable
	{
		int Index { get; }

		IHardwareMonitorParameter<CpuParameter> Temperature { get; }

		IHardwareMonitorParameter<CpuParameter> FanSpeed { get; }

		IHardwareMonitorParameter<CpuParameter> CoreVoltage { get; }
	}
}
