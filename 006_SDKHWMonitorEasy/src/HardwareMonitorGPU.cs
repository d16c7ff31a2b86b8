/*
 * Exposes one GPU as six monitored parameters read through a native handle opened in the
 * constructor. Support is judged first from a nonzero value and then from the library's flag. For
 * one library error code, support falls back to a fixed answer for the card index and card handle
 * parameters. Limit errors fall back to the int extremes, and GetLocation derives a PCI location
 * from the CardHandle parameter.
 */
using SDK.HWMonitorManaged;
using SDK.Shared;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Represents a specific GPU monitoring device
	/// </summary>
	public class HardwareMonitorGPU : BaseHardwareMonitorComponent<GpuParameter>, IHardwareMonitorGPU
	{
		readonly GpuSafeHandle gpuHandle;

		public HardwareMonitorGPU(IHardwareMonitor hardwareMonitor, HardwareMonitorManaged hwmonitorApi, int gpuId, IHardwareMonitorParameterFactory factory) : base(hardwareMonitor)
		{
			ValueGuards.ThrowIfNull(hwmonitorApi, "HWMonitorAPI");
			ValueGuards.ThrowIfNull(factory, "factory");

			HWMonitorAPI = hwmonitorApi;
			// Opened before the parameters, because the factory's support checks go through this
			// handle.
			gpuHandle = hwmonitorApi.OpenGpu(gpuId);
			Index = gpuId;

			// Each of these six properties is null when the factory found its parameter
			// unsupported or got an error.
			Temperature = factory.CreateParameter<GpuParameter>(this, GpuParameter.Temperature);
			FanSpeed = factory.CreateParameter<GpuParameter>(this, GpuParameter.FanSpeed);
			CoreVoltage = factory.CreateParameter<GpuParameter>(this, GpuParameter.CoreVoltage);
			CardIndex = factory.CreateParameter<GpuParameter>(this, GpuParameter.CardIndex);
			CardHandle = factory.CreateParameter<GpuParameter>(this, GpuParameter.CardHandle);
			CardModel = factory.CreateParameter<GpuParameter>(this, GpuParameter.CardModel);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public int Index
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> FanSpeed
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> CoreVoltage
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> CardIndex
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> CardHandle
		{
			get;
		}

		public IHardwareMonitorParameter<GpuParameter> CardModel
		{
			get;
		}

		public HardwareMonitorPCILocation GetLocation()
		{
			// CardHandle is null when the card handle parameter is unsupported; the location then
			// matches no PCI bus.
			return HardwareMonitorPCILocation.FromCardHandle(CardHandle);
		}

		public override bool IsParameterSupported(GpuParameter param)
		{
			try
			{
				// A nonzero value counts as supported without a library call; only a value of 0
				// asks IsGpuParameterSupported.
				return (GetParameterValue(param) != 0) || HWMonitorAPI.IsGpuParameterSupported(gpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorGPU)}::{nameof(IsParameterSupported)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");

				// HM returns error here on certain types of systems - revert to value queries for these ones
				if (hmEx.ErrorCode == 19988484)
				{
					// Under that code only CardIndex and CardHandle report supported, so the
					// factory builds those two and returns null for the other four. This also
					// applies when the error came from the value query above.
					return param == GpuParameter.CardIndex || param == GpuParameter.CardHandle;
				}

				// Every other error code is rethrown for the factory to turn into a null
				// parameter.
				throw;
			}
		}

		public override int GetParameterValue(GpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetGpuParameter(gpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorGPU)}::{nameof(GetParameterValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterMaxValue(GpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetGpuParameterMaximum(gpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorGPU)}::{nameof(GetParameterMaxValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				// int.MaxValue means "no known upper limit"; GetParameterMinValue returns
				// int.MinValue the same way.
				return int.MaxValue;
			}
		}

		public override int GetParameterMinValue(GpuParameter param)
		{
			try
			{
				return HWMonitorAPI.GetGpuParameterMinimum(gpuHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorGPU)}::{nameof(GetParameterMinValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MinValue;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
			{
				return;
			}

			// The handle is released once and marked invalid, so a repeated dispose skips it.
			if (!gpuHandle.IsInvalid)
			{
				gpuHandle.Dispose();
				gpuHandle.SetHandleAsInvalid();
			}

			base.Dispose(isDisposing);
		}
	}
}
