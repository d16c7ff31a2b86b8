// Stand-in for the device SDK's parameter and platform enumerations (SDK.HWMonitorManaged): the values the suite names,
// plus the card handle (PCI address) of SQX and Vision cards, which the GPU already has.
namespace SDK.HWMonitorManaged
{
	public enum SupportedPlatform
	{
		Unknown,
		Simulated
	}

	public enum CpuParameter
	{
		Temperature,
		FanSpeed,
		CoreVoltage
	}

	public enum GpuParameter
	{
		Temperature,
		FanSpeed,
		CoreVoltage,
		CardIndex,
		CardHandle,
		CardModel
	}

	public enum SqxParameter
	{
		Board,
		Cpu1,
		Cpu2,
		Cpu3,
		Cpu4,
		CardHandle
	}

	public enum VisionParameter
	{
		Temperature,
		CardHandle
	}

	public enum ChassisParameter
	{
		FanSpeedLeft,
		FanSpeedMiddle,
		FanSpeedRight,
		TemperatureLeft,
		TemperatureMiddle,
		TemperatureRight,
		SbcTemperature,
		Voltage3Vsb,
		VoltageAvcc,
		VoltageBattery,
		VoltageCore1,
		VoltageCore2,
		VoltageMinus12,
		VoltageMinus5,
		VoltagePlus12,
		VoltagePlus3_3,
		VoltagePlus5,
		VoltageVtt
	}

	public enum ChassisPsuParameter
	{
		Temperature,
		VoltagePlus12,
		VoltagePlus3_3,
		Voltage5VSB,
		VoltagePlus5,
		VoltagePlus1_8
	}
}
