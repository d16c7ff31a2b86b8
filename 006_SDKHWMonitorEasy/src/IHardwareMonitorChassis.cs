using SDK.HWMonitorManaged;
using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// A monitored chassis; a parameter is null when the device does not support it.
	/// </summary>
	public interface IHardwareMonitorChassis : IDisposable
	{
		int Index { get; }

		/// <summary>
		/// Read from the device on each access; device errors are not caught.
		/// </summary>
		ChassisPsuInformation PSUInformation { get; }

		/// <summary>
		/// Read once, when the chassis is opened; null after a device error.
		/// </summary>
		ChassisEPROMInformation EPROMInformation { get; }

		IHardwareMonitorParameter<ChassisParameter> FanspeedLeft { get; }

		IHardwareMonitorParameter<ChassisParameter> FanspeedMiddle { get; }

		IHardwareMonitorParameter<ChassisParameter> FanspeedRight { get; }

		IHardwareMonitorParameter<ChassisParameter> TemperatureLeft { get; }

		IHardwareMonitorParameter<ChassisParameter> TemperatureMiddle { get; }

		IHardwareMonitorParameter<ChassisParameter> TemperatureRight { get; }

		IHardwareMonitorParameter<ChassisParameter> SBCTemperature { get; }

		IHardwareMonitorParameter<ChassisParameter> Voltage3VSB { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageAVCC { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageBattery { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageCore1 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageCore2 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageMinus12 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageMinus5 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltagePlus12 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltagePlus3_3 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltagePlus5 { get; }

		IHardwareMonitorParameter<ChassisParameter> VoltageVTT { get; }
	}
}
