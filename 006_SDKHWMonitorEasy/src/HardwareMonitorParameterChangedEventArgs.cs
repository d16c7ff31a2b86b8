using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// <inheritdoc cref="EventArgs"/>
	/// </summary>
	public class HardwareMonitorParameterChangedEventArgs<ParamT> : EventArgs
	{
		public HardwareMonitorParameterChangedEventArgs(ParamT param, int newValue)
		{
			// Both values are fixed at construction because the setters are private, so handlers
			// cannot change them.
			Parameter = param;
			NewValue = newValue;
		}

		/// <summary>
		/// The parameter that changed
		/// </summary>
		public ParamT Parameter
		{
			get;
			private set;
		}

		/// <summary>
		/// The new value of the parameter
		/// </summary>
		public int NewValue
		{
			get;
			private set;
		}
	}
}
