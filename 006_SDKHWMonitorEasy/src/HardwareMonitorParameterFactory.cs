/*
 * Builds a parameter only when its source reports it supported, and returns null otherwise.
 */
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// <inheritdoc cref="IHardwareMonitorParameterFactory"/>
	/// </summary>
	public class HardwareMonitorParameterFactory : IHardwareMonitorParameterFactory
	{
		public IHardwareMonitorParameter<ParamT> CreateParameter<ParamT>(IHardwareMonitorParameterSource<ParamT> source, ParamT param)
		{
			try
			{
				// The parameter constructor also runs inside this try, so a library error from its
				// first value read yields null as well.
				if (source.IsParameterSupported(param))
				{
					return new HardwareMonitorParameter<ParamT>(source, param);
				}

				WriteLine($"HardwareMonitorParameterFactory::CreateParameter<{typeof(ParamT).Name}>(source, {param}) - HWMonitor declared parameter as unsupported");
			}
			catch (SDK.HWMonitorManaged.HardwareMonitorException hmEx)
			{
				WriteLine($"HardwareMonitorParameterFactory::CreateParameter<{typeof(ParamT).Name}>(source, {param}) - HWMonitor returned error: {hmEx.ErrorCode}");
			}

			// Reached when a parameter is unsupported or a library error occurred; other exception
			// types are not caught and propagate.
			return null;
		}
	}
}
