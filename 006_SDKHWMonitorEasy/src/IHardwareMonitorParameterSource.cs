using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A device whose parameters can be queried.
	/// </summary>
	public interface IHardwareMonitorParameterSource<ParamT>
	{
		event EventHandler<HardwareMonitorParameterChangedEventArgs<ParamT>> ParameterChanged;

		bool IsParameterSupported( ParamT param );

		/// <summary>
		/// Reads the current value from the device.
		/// </summary>
		int GetParameterValue( ParamT param );

		int GetParameterMaxValue( ParamT param );

		int GetParameterMinValue( ParamT param );
	}
}
