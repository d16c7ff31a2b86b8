// Stand-in for the device SDK's managed wrapper (SDK.HWMonitorManaged.HardwareMonitorManaged): the members the hardware
// monitor calls, each answered by the stand-in native library (NativeWrapper) and its simulated devices.
using System;
using SDK.HWMonitorManaged.Native;

namespace SDK.HWMonitorManaged
{
	public class HardwareMonitorManaged : IDisposable
	{
		readonly NativeWrapper native;

		public HardwareMonitorManaged(NativeWrapper wrapper)
		{
			native = wrapper;
		}

		public void Load() => native.Load();

		public SupportedPlatform GetPlatformType() => native.Platform;

		public int GetCpuCount() => native.Count(DeviceKind.Cpu);
		public int GetGpuCount() => native.Count(DeviceKind.Gpu);
		public int GetSqxCount() => native.Count(DeviceKind.Sqx);
		public int GetVisionCount() => native.Count(DeviceKind.Vision);
		public int GetChassisCount() => native.Count(DeviceKind.Chassis);

		public CpuSafeHandle OpenCpu(int cpuId) => new CpuSafeHandle(native.Open(DeviceKind.Cpu, cpuId));
		public GpuSafeHandle OpenGpu(int gpuId) => new GpuSafeHandle(native.Open(DeviceKind.Gpu, gpuId));
		public SqxSafeHandle OpenSqx(int sqxId) => new SqxSafeHandle(native.Open(DeviceKind.Sqx, sqxId));
		public VisionSafeHandle OpenVision(int visionId) => new VisionSafeHandle(native.Open(DeviceKind.Vision, visionId));
		public ChassisSafeHandle OpenChassis(int chassisId, SupportedPlatform platform) => new ChassisSafeHandle(native.Open(DeviceKind.Chassis, chassisId));

		public bool IsCpuParameterSupported(CpuSafeHandle handle, CpuParameter param) => handle.Device.IsSupported(param.ToString());
		public int GetCpuParameter(CpuSafeHandle handle, CpuParameter param) => handle.Device.Read(param.ToString());
		public int GetCpuParameterMaximum(CpuSafeHandle handle, CpuParameter param) => handle.Device.ReadMaximum(param.ToString());
		public int GetCpuParameterMinimum(CpuSafeHandle handle, CpuParameter param) => handle.Device.ReadMinimum(param.ToString());

		public bool IsGpuParameterSupported(GpuSafeHandle handle, GpuParameter param) => handle.Device.IsSupported(param.ToString());
		public int GetGpuParameter(GpuSafeHandle handle, GpuParameter param) => handle.Device.Read(param.ToString());
		public int GetGpuParameterMaximum(GpuSafeHandle handle, GpuParameter param) => handle.Device.ReadMaximum(param.ToString());
		public int GetGpuParameterMinimum(GpuSafeHandle handle, GpuParameter param) => handle.Device.ReadMinimum(param.ToString());

		public bool IsSqxParameterSupported(SqxSafeHandle handle, SqxParameter param) => handle.Device.IsSupported(param.ToString());
		public int GetSqxParameter(SqxSafeHandle handle, SqxParameter param) => handle.Device.Read(param.ToString());
		public int GetSqxParameterMaximum(SqxSafeHandle handle, SqxParameter param) => handle.Device.ReadMaximum(param.ToString());
		public int GetSqxParameterMinimum(SqxSafeHandle handle, SqxParameter param) => handle.Device.ReadMinimum(param.ToString());

		public bool IsVisionParameterSupported(VisionSafeHandle handle, VisionParameter param) => handle.Device.IsSupported(param.ToString());
		public int GetVisionParameter(VisionSafeHandle handle, VisionParameter param) => handle.Device.Read(param.ToString());
		public int GetVisionParameterMaximum(VisionSafeHandle handle, VisionParameter param) => handle.Device.ReadMaximum(param.ToString());
		public int GetVisionParameterMinimum(VisionSafeHandle handle, VisionParameter param) => handle.Device.ReadMinimum(param.ToString());

		public bool IsChassisParameterSupported(ChassisSafeHandle handle, ChassisParameter param) => handle.Device.IsSupported(param.ToString());
		public int GetChassisParameter(ChassisSafeHandle handle, ChassisParameter param) => handle.Device.Read(param.ToString());
		public int GetChassisParameterMaximum(ChassisSafeHandle handle, ChassisParameter param) => handle.Device.ReadMaximum(param.ToString());
		public int GetChassisParameterMinimum(ChassisSafeHandle handle, ChassisParameter param) => handle.Device.ReadMinimum(param.ToString());

		/// <summary>
		/// Reads the power supply now; each field is the "Psu" sensor of the same name.
		/// </summary>
		public ChassisPsuInformation GetChassisPsuInformation(ChassisSafeHandle handle) => new ChassisPsuInformation
		{
			Temperature = handle.Device.Read("PsuTemperature"),
			VoltagePlus12 = handle.Device.Read("PsuVoltagePlus12"),
			VoltagePlus3_3 = handle.Device.Read("PsuVoltagePlus3_3"),
			Voltage5VSB = handle.Device.Read("PsuVoltage5VSB"),
			VoltagePlus5 = handle.Device.Read("PsuVoltagePlus5"),
			VoltagePlus1_8 = handle.Device.Read("PsuVoltagePlus1_8")
		};

		public ChassisEPROMInformation GetChassisEEPROMInformation(ChassisSafeHandle handle) => new ChassisEPROMInformation();

		/// <summary>
		/// Releases the native library.
		/// </summary>
		public void Dispose() => native.Unload();
	}
}
