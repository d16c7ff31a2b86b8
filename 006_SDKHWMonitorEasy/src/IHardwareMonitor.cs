using System;
using System.Collections.Generic;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// The hardware monitor: finds the monitored devices and holds one component for each.
	/// </summary>
	public interface IHardwareMonitor : IDisposable
	{
		/// <summary>
		/// Loads the native library and creates a component for each device it reports.
		/// </summary>
		void Initialize();

		List<IHardwareMonitorCPU> CPUs { get; }

		List<IHardwareMonitorGPU> GPUs { get; }

		List<IHardwareMonitorSQX> SQX { get; }

		List<IHardwareMonitorVision> Vision { get; }

		List<IHardwareMonitorChassis> Chassis { get; }
	}
}
