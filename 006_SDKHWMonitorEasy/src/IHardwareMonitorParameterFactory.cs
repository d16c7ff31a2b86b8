namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Creates the parameters of a device.
	/// </summary>
	public interface IHardwareMonitorParameterFactory
	{
		/// <summary>
		/// Returns the parameter, or null when the device does not support it.
		/// </summary>
		IHardwareMonitorParameter<ParamT> CreateParameter<ParamT>(IHardwareMonitorParameterSource<ParamT> source, ParamT param);
	}
}
