using SDK.HWMonitorManaged;
using SDK.Shared;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Represents a specific Vision (capture card) monitoring device
	/// </summary>
	public class HardwareMonitorVision : BaseHardwareMonitorComponent<VisionParameter>, IHardwareMonitorVision
	{
		readonly VisionSafeHandle visionHandle;

		public HardwareMonitorVision(IHardwareMonitor hardwareMonitor, HardwareMonitorManaged hwmonitorApi, int visionId, IHardwareMonitorParameterFactory factory) : base(hardwareMonitor)
		{
			ValueGuards.ThrowIfNull(hwmonitorApi, "HWMonitorAPI");
			ValueGuards.ThrowIfNull(factory, "factory");

			HWMonitorAPI = hwmonitorApi;
			visionHandle = hwmonitorApi.OpenVision(visionId);
			Index = visionId;

			Temperature = factory.CreateParameter<VisionParameter>(this, VisionParameter.Temperature);
			CardHandle = factory.CreateParameter<VisionParameter>(this, VisionParameter.CardHandle);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public int Index
		{
			get;
		}

		public IHardwareMonitorParameter<VisionParameter> Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<VisionParameter> CardHandle
		{
			get;
		}

		public HardwareMonitorPCILocation GetLocation()
		{
			return HardwareMonitorPCILocation.FromCardHandle(CardHandle);
		}

		public override bool IsParameterSupported(VisionParameter param)
		{
			try
			{
				// A nonzero reading counts as supported and skips the native query.
				return (GetParameterValue(param) != 0) || HWMonitorAPI.IsVisionParameterSupported(visionHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorVision)}::{nameof(IsParameterSupported)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterValue(VisionParameter param)
		{
			try
			{
				return HWMonitorAPI.GetVisionParameter(visionHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorVision)}::{nameof(GetParameterValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterMaxValue(VisionParameter param)
		{
			try
			{
				return HWMonitorAPI.GetVisionParameterMaximum(visionHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorVision)}::{nameof(GetParameterMaxValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MaxValue;
			}
		}

		public override int GetParameterMinValue(VisionParameter param)
		{
			try
			{
				return HWMonitorAPI.GetVisionParameterMinimum(visionHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorVision)}::{nameof(GetParameterMinValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MinValue;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (visionHandle != null && !visionHandle.IsInvalid)
			{
				visionHandle.Dispose();
				visionHandle.SetHandleAsInvalid();
			}

			base.Dispose(isDisposing);
		}
	}
}
