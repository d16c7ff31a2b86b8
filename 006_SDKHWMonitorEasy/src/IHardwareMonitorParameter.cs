namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// One monitored value of a device, in the device's raw units.
	/// </summary>
	public interface IHardwareMonitorParameter<ParamT>
	{
		ParamT Parameter { get; }

		/// <summary>
		/// Read from the device on each access.
		/// </summary>
		int Current { get; }

		int Minimum { get; }

		int Maximum { get; }
	}
}
