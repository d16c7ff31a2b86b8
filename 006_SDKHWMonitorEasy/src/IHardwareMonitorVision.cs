using SDK.HWMonitorManaged;
using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A monitored Vision (capture) card; a parameter is null when the device does not support it.
	/// </summary>
	public interface IHardwareMonitorVision : IDisposable
	{
		int Index { get; }

		IHardwareMonitorParameter<VisionParameter> Temperature { get; }

		IHardwareMonitorParameter<VisionParameter> CardHandle { get; }

		/// <summary>
		/// The card's PCI location, from its card handle.
		/// </summary>
		HardwareMonitorPCILocation GetLocation();
	}
}
