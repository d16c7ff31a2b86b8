// Stand-in for the device SDK's data types (SDK.HWMonitorManaged): the error the native calls raise, the device
// handles, and the chassis power-supply and EEPROM records.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using SDK.HWMonitorManaged.Native;

namespace SDK.HWMonitorManaged
{
	/// <summary>
	/// A native call failed with <see cref="ErrorCode"/>.
	/// </summary>
	public class HardwareMonitorException : Exception
	{
		public HardwareMonitorException(int errorCode) : base($"HWMonitor error {errorCode}")
		{
			ErrorCode = errorCode;
		}

		public int ErrorCode { get; }
	}

	/// <summary>
	/// An open device; releasing it closes the device.
	/// </summary>
	public abstract class DeviceSafeHandle : SafeHandle
	{
		protected DeviceSafeHandle(SimulatedDevice device) : base(IntPtr.Zero, true)
		{
			Device = device;
			SetHandle(new IntPtr(1));
		}

		internal SimulatedDevice Device { get; }

		public override bool IsInvalid => handle == IntPtr.Zero;

		protected override bool ReleaseHandle()
		{
			Interlocked.Decrement(ref Device.OpenHandles);
			return true;
		}
	}

	public sealed class CpuSafeHandle : DeviceSafeHandle
	{
		internal CpuSafeHandle(SimulatedDevice device) : base(device) { }
	}

	public sealed class GpuSafeHandle : DeviceSafeHandle
	{
		internal GpuSafeHandle(SimulatedDevice device) : base(device) { }
	}

	public sealed class SqxSafeHandle : DeviceSafeHandle
	{
		internal SqxSafeHandle(SimulatedDevice device) : base(device) { }
	}

	public sealed class VisionSafeHandle : DeviceSafeHandle
	{
		internal VisionSafeHandle(SimulatedDevice device) : base(device) { }
	}

	public sealed class ChassisSafeHandle : DeviceSafeHandle
	{
		internal ChassisSafeHandle(SimulatedDevice device) : base(device) { }
	}

	/// <summary>
	/// The chassis power-supply readings, raw units (0 = no reading).
	/// </summary>
	public class ChassisPsuInformation
	{
		public int Temperature { get; set; }
		public int VoltagePlus12 { get; set; }
		public int VoltagePlus3_3 { get; set; }
		public int Voltage5VSB { get; set; }
		public int VoltagePlus5 { get; set; }
		public int VoltagePlus1_8 { get; set; }
	}

	/// <summary>
	/// The chassis EEPROM record; the suite reads none of its fields.
	/// </summary>
	public class ChassisEPROMInformation
	{
	}
}
