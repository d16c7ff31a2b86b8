/*
 * Wraps one parameter of a component: the limits are read once at construction, while the current
 * value is read live from the source on each access.
 */
using SDK.Shared;
using System.ComponentModel;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// <inheritdoc cref="IHardwareMonitorParameter{ParamT}"/>
	/// </summary>
	public class HardwareMonitorParameter<ParamT> : IHardwareMonitorParameter<ParamT>, INotifyPropertyChanged
	{
		readonly IHardwareMonitorParameterSource<ParamT> source;

		public HardwareMonitorParameter(IHardwareMonitorParameterSource<ParamT> source, ParamT param)
		{
			this.source = source;
			Parameter = param;

			// Force sync
			source.GetParameterValue(Parameter);

			// Set once
			try
			{
				// Any exception, not just library errors, falls back to the int extremes for the
				// limits.
				Minimum = source.GetParameterMinValue(param);
			}
			catch
			{
				Minimum = int.MinValue;
			}

			try
			{
				Maximum = source.GetParameterMaxValue(param);
			}
			catch
			{
				Maximum = int.MaxValue;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ParamT Parameter
		{
			get;
		}

		public int Current
		{
			get
			{
				// No caching: each read is a fresh query, and a query error propagates to the
				// caller.
				return source.GetParameterValue(Parameter);
			}
		}

		public int Minimum
		{
			get;
		}

		public int Maximum
		{
			get;
		}
	}
}
