using SDK.HWMonitorManaged;
using SDK.Shared;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Represents a specific SQX (decode card) monitoring device
	/// </summary>
	public class HardwareMonitorSQX : BaseHardwareMonitorComponent<SqxParameter>, IHardwareMonitorSQX
	{
		readonly SqxSafeHandle sqxHandle;

		public HardwareMonitorSQX(IHardwareMonitor hardwareMonitor, HardwareMonitorManaged hwmonitorApi, int sqxId, IHardwareMonitorParameterFactory factory) : base(hardwareMonitor)
		{
			ValueGuards.ThrowIfNull(hwmonitorApi, "HWMonitorAPI");
			ValueGuards.ThrowIfNull(factory, "factory");

			HWMonitorAPI = hwmonitorApi;
			sqxHandle = hwmonitorApi.OpenSqx(sqxId);
			Index = sqxId;

			BoardTemperature = factory.CreateParameter<SqxParameter>(this, SqxParameter.Board);
			Cpu1Temperature = factory.CreateParameter<SqxParameter>(this, SqxParameter.Cpu1);
			Cpu2Temperature = factory.CreateParameter<SqxParameter>(this, SqxParameter.Cpu2);
			Cpu3Temperature = factory.CreateParameter<SqxParameter>(this, SqxParameter.Cpu3);
			Cpu4Temperature = factory.CreateParameter<SqxParameter>(this, SqxParameter.Cpu4);
			CardHandle = factory.CreateParameter<SqxParameter>(this, SqxParameter.CardHandle);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public int Index
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> BoardTemperature
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> Cpu1Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> Cpu2Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> Cpu3Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> Cpu4Temperature
		{
			get;
		}

		public IHardwareMonitorParameter<SqxParameter> CardHandle
		{
			get;
		}

		public HardwareMonitorPCILocation GetLocation()
		{
			return HardwareMonitorPCILocation.FromCardHandle(CardHandle);
		}

		public override bool IsParameterSupported(SqxParameter param)
		{
			try
			{
				// A nonzero reading counts as supported and skips the native query.
				return (GetParameterValue(param) != 0) || HWMonitorAPI.IsSqxParameterSupported(sqxHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorSQX)}::{nameof(IsParameterSupported)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterValue(SqxParameter param)
		{
			try
			{
				return HWMonitorAPI.GetSqxParameter(sqxHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorSQX)}::{nameof(GetParameterValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				throw;
			}
		}

		public override int GetParameterMaxValue(SqxParameter param)
		{
			try
			{
				return HWMonitorAPI.GetSqxParameterMaximum(sqxHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorSQX)}::{nameof(GetParameterMaxValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MaxValue;
			}
		}

		public override int GetParameterMinValue(SqxParameter param)
		{
			try
			{
				return HWMonitorAPI.GetSqxParameterMinimum(sqxHandle, param);
			}
			catch (HardwareMonitorException hmEx)
			{
				WriteLine($"{nameof(HardwareMonitorSQX)}::{nameof(GetParameterMinValue)}({param}) - HWMonitor returned error: {hmEx.ErrorCode}");
				return int.MinValue;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (sqxHandle != null && !sqxHandle.IsInvalid)
			{
				sqxHandle.Dispose();
				sqxHandle.SetHandleAsInvalid();
			}

			base.Dispose(isDisposing);
		}
	}
}
