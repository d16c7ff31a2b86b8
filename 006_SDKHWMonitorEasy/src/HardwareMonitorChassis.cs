/*
 * Exposes one chassis as eighteen monitored parameters plus PSU and EEPROM information, all read
 * through a native handle opened for the given platform. The EEPROM data is read once at
 * construction, while the PSU data is fetched again on every read. Support is judged first from a
 * nonzero value and only then from the library's flag. Errors from limit queries fall back to the
 * int extremes.
 */
using SDK.HWMonitorManaged;
using SDK.Shared;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Represents a specific hardware chassis monitoring device
	/// </summary>
	public class HardwareMonitorChassis : BaseHardwareMonitorComponent<ChassisParameter>, IHardwareMonitorChassis
	{
		readonly ChassisSafeHandle chassisHandle;

		public HardwareMonitorChassis(IHardwareMonitor hardwareMonitor, HardwareMonitorManaged hwmonitorApi, SupportedPlatform platform, int chassisId, IHardwareMonitorParameterFactory factory) : base(hardwareMonitor)
		{
			ValueGuards.ThrowIfNull(hwmonitorApi, "HWMonitorAPI");
			ValueGuards.ThrowIfNull(factory, "factory");

			HWMonitorAPI = hwmonitorApi;
			// Opening needs the platform as well as the id, unlike the CPU and GPU opens.
			chassisHandle = hwmonitorApi.OpenChassis(chassisId, platform);
			Index = chassisId;

			try
			{
				// Read only once; on error the failure is logged and construction goes on with
				// EPROMInformation left at its default value.
				EPROMInformation = hwmonitorApi.GetChassisEEPROMInformation(chassisHandle);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(hwmonitorApi)}::{nameof(hwmonitorApi.GetChassisEEPROMInformation)} - HWMonitor returned error: {hmEx.ErrorCode}");
			}

			// Created after the handle is opened because each support check queries it; a property
			// is null when the factory rejected its parameter.
			FanspeedLeft = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.FanSpeedLeft);
			FanspeedMiddle = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.FanSpeedMiddle);
			FanspeedRight = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.FanSpeedRight);
			TemperatureLeft = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.TemperatureLeft);
			TemperatureMiddle = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.TemperatureMiddle);
			TemperatureRight = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.TemperatureRight);
			SBCTemperature = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.SbcTemperature);
			Voltage3VSB = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.Voltage3Vsb);
			VoltageAVCC = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageAvcc);
			VoltageBattery = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageBattery);
			VoltageCore1 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageCore1);
			VoltageCore2 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageCore2);
			VoltageMinus12 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageMinus12);
			VoltageMinus5 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageMinus5);
			VoltagePlus12 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltagePlus12);
			VoltagePlus3_3 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltagePlus3_3);
			VoltagePlus5 = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltagePlus5);
			VoltageVTT = factory.CreateParameter<ChassisParameter>(this, ChassisParameter.VoltageVtt);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public int Index
		{
			get;
		}

		public ChassisPsuInformation PSUInformation
		{
			get
			{
				// Calls the library on every read, and errors are not caught here, so they reach
				// the caller.
				return HWMonitorAPI.GetChassisPsuInformation(chassisHandle);
			}
		}

		public ChassisEPROMInformation EPROMInformation
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> FanspeedLeft
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> FanspeedMiddle
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> FanspeedRight
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> TemperatureLeft
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> TemperatureMiddle
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> TemperatureRight
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> SBCTemperature
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> Voltage3VSB
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageAVCC
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageBattery
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageCore1
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageCore2
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageMinus12
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageMinus5
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltagePlus12
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltagePlus3_3
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltagePlus5
		{
			get;
		}

		public IHardwareMonitorParameter<ChassisParameter> VoltageVTT
		{
			get;
		}

		public override bool IsParameterSupported(ChassisParameter param)
		{
			try
			{
				// A nonzero reading counts as supported without asking the library, because ||
				// stops early. For example, a value of 1200 returns true, while 0 falls through to
				// IsChassisParameterSupported.
				return (GetParameterValue(param) != 0) || HWMonitorAPI.IsChassisParameterSupported(chassisHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorChassis)}::{nameof(HWMonitorAPI.IsChassisParameterSupported)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				// The catch also covers errors from the value query above, which are then logged
				// twice before the rethrow.
				throw;
			}
		}

		public override int GetParameterValue(ChassisParameter param)
		{
			try
			{
				return HWMonitorAPI.GetChassisParameter(chassisHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorChassis)}::{nameof(GetParameterValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterMaxValue(ChassisParameter param)
		{
			try
			{
				return HWMonitorAPI.GetChassisParameterMaximum(chassisHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorChassis)}::{nameof(GetParameterMaxValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				// Falls back to int.MaxValue as "no known upper limit", matching int.MinValue in
				// GetParameterMinValue.
				return int.MaxValue;
			}
		}

		public override int GetParameterMinValue(ChassisParameter param)
		{
			try
			{
				return HWMonitorAPI.GetChassisParameterMinimum(chassisHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorChassis)}::{nameof(GetParameterMinValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MinValue;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
			{
				return;
			}

			// The handle is released once and marked invalid so that a repeated check skips it.
			if (chassisHandle != null && !chassisHandle.IsInvalid)
			{
				chassisHandle.Dispose();
				chassisHandle.SetHandleAsInvalid();
			}

			base.Dispose(isDisposing);
		}
	}
}
