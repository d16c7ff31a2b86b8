/*
 * Exposes one CPU as three monitored parameters read through a native handle opened in the
 * constructor. The parameter factory asks this class whether each parameter is supported, and the
 * resulting parameters call back into it for current, minimum and maximum values. Value and
 * support errors are logged and rethrown, while limit errors fall back to the int extremes.
 */
using SDK.HWMonitorManaged;
using SDK.Shared;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Represents a specific CPU monitoring device
	/// </summary>
	public class HardwareMonitorCPU : BaseHardwareMonitorComponent<CpuParameter>, IHardwareMonitorCPU
	{
		readonly CpuSafeHandle cpuHandle;

		public HardwareMonitorCPU(IHardwareMonitor hardwareMonitor, HardwareMonitorManaged hwmonitorApi, int cpuId, IHardwareMonitorParameterFactory factory) : base(hardwareMonitor)
		{
			ValueGuards.ThrowIfNull(hwmonitorApi, "HWMonitorAPI");
			ValueGuards.ThrowIfNull(factory, "factory");

			HWMonitorAPI = hwmonitorApi;
			// The handle must be open before the parameters are created, because the factory's
			// support check uses it.
			cpuHandle = hwmonitorApi.OpenCpu(cpuId);
			Index = cpuId;

			// The factory returns null when a parameter is unsupported or errors, so any of these
			// three properties can be null.
			Temperature = factory.CreateParameter<CpuParameter>(this, CpuParameter.Temperature);
			FanSpeed = factory.CreateParameter<CpuParameter>(this, CpuParameter.FanSpeed);
			CoreVoltage = factory.CreateParameter<CpuParameter>(this, CpuParameter.CoreVoltage);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public int Index
		{
			get;
		}

		public IHardwareMonitorParameter<CpuParameter> Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<CpuParameter> FanSpeed
		{
			get;
		}

		public IHardwareMonitorParameter<CpuParameter> CoreVoltage
		{
			get;
		}

		public override bool IsParameterSupported(CpuParameter param)
		{
			try
			{
				// The library's support flag is the only test here; the GPU and chassis classes
				// check for a nonzero value first.
				return HWMonitorAPI.IsCpuParameterSupported(cpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorCPU)}::{nameof(IsParameterSupported)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				// Rethrown so that the factory catches it and leaves the parameter null.
				throw;
			}
		}

		public override int GetParameterValue(CpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetCpuParameter(cpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorCPU)}::{nameof(GetParameterValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterMaxValue(CpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetCpuParameterMaximum(cpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorCPU)}::{nameof(GetParameterMaxValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				// int.MaxValue stands for "no known upper limit"; GetParameterMinValue uses
				// int.MinValue the same way.
				return int.MaxValue;
			}
		}

		public override int GetParameterMinValue(CpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetCpuParameterMinimum(cpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorCPU)}::{nameof(GetParameterMinValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MinValue;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
			{
				return;
			}

			// The handle is released once and then marked invalid, so a later check sees it as
			// closed.
			if (!cpuHandle.IsInvalid)
			{
				cpuHandle.Dispose();
				cpuHandle.SetHandleAsInvalid();
			}

			base.Dispose(isDisposing);
		}
	}
}
