using System.Linq;
using SDK.HWMonitorManaged;
using SDK.HWMonitorManaged.Native;
using Xunit;

namespace SDK.HWMonitorEasy.Tests
{
	/// <summary>
	/// The monitor as the Diagnostics program uses it: new HardwareMonitor(), Initialize(), read, Dispose().
	/// The stand-in device layer is global, so these tests run one after another in this class.
	/// </summary>
	public class HardwareMonitorTests
	{
		static SimulatedSensor Sensor(string name, params int[] values) => new SimulatedSensor { Name = name, Values = values };

		static SimulatedDevice Device(DeviceKind kind, params SimulatedSensor[] sensors) => new SimulatedDevice { Kind = kind, Sensors = sensors.ToList() };

		static HardwareMonitor Start(params SimulatedDevice[] devices)
		{
			NativeWrapper.Simulation = new SimulatedHardware { Platform = SupportedPlatform.Simulated, Devices = devices.ToList() };
			var monitor = new HardwareMonitor();
			monitor.Initialize();
			return monitor;
		}

		[Fact]
		public void Initialize_FindsEachDeviceWithItsComponents()
		{
			using (HardwareMonitor monitor = Start(
				Device(DeviceKind.Cpu, Sensor("Temperature", 45000)),
				Device(DeviceKind.Gpu, Sensor("Temperature", 60000)),
				Device(DeviceKind.Sqx, Sensor("Board", 50000), Sensor("Cpu4", 52000)),
				Device(DeviceKind.Vision),
				Device(DeviceKind.Chassis, Sensor("FanSpeedLeft", 1200)),
				Device(DeviceKind.Chassis, Sensor("TemperatureRight", 31000))))
			{
				Assert.True(monitor.IsInitialised);
				Assert.Equal(SupportedPlatform.Simulated, monitor.Platform);
				Assert.Equal(45000, monitor.CPUs.Single().Temperature.Current);
				Assert.Equal(60000, monitor.GPUs.Single().Temperature.Current);
				Assert.Equal(52000, monitor.SQX.Single().Cpu4Temperature.Current);
				Assert.Null(monitor.SQX.Single().Cpu1Temperature);
				Assert.Single(monitor.Vision);
				Assert.Equal(new[] { 0, 1 }, monitor.Chassis.Select(c => c.Index));
				Assert.Equal(1200, monitor.Chassis[0].FanspeedLeft.Current);
				Assert.Equal(31000, monitor.Chassis[1].TemperatureRight.Current);
			}
		}

		[Fact]
		public void Initialize_WithoutDevices_FindsNone()
		{
			NativeWrapper.Simulation = null;
			using (var monitor = new HardwareMonitor())
			{
				monitor.Initialize();

				Assert.True(monitor.IsInitialised);
				Assert.Empty(monitor.CPUs.Concat<object>(monitor.GPUs).Concat(monitor.SQX).Concat(monitor.Vision).Concat(monitor.Chassis));
			}
		}

		[Fact]
		public void Current_ReadsEveryTime_WhileMinimumAndMaximumAreReadOnce()
		{
			SimulatedSensor temperature = Sensor("Temperature", 41000, 43000);
			temperature.Minimum = 5000;
			temperature.Maximum = 95000;
			using (HardwareMonitor monitor = Start(Device(DeviceKind.Cpu, temperature)))
			{
				IHardwareMonitorParameter<CpuParameter> parameter = monitor.CPUs[0].Temperature;
				temperature.Maximum = 1;

				Assert.NotEqual(parameter.Current, parameter.Current);
				Assert.Equal(5000, parameter.Minimum);
				Assert.Equal(95000, parameter.Maximum);
			}
		}

		[Fact]
		public void Factory_GivesNoParameter_ForUnsupportedSensorOrDeviceError()
		{
			SimulatedDevice gpuWithFailingSupportQuery = Device(DeviceKind.Gpu, Sensor("Temperature"));
			gpuWithFailingSupportQuery.SupportError = 19988484;
			SimulatedDevice gpuWithOtherError = Device(DeviceKind.Gpu, Sensor("CardIndex"));
			gpuWithOtherError.SupportError = 7;
			SimulatedSensor failingFan = Sensor("FanSpeedMiddle", 900);
			failingFan.Error = 42;

			using (HardwareMonitor monitor = Start(
				Device(DeviceKind.Cpu, Sensor("Temperature", 40000)),
				gpuWithFailingSupportQuery,
				gpuWithOtherError,
				Device(DeviceKind.Chassis, failingFan, Sensor("FanSpeedLeft", 1000))))
			{
				Assert.NotNull(monitor.CPUs[0].Temperature);
				Assert.Null(monitor.CPUs[0].FanSpeed);
				Assert.Null(monitor.Chassis[0].FanspeedMiddle);
				Assert.NotNull(monitor.Chassis[0].FanspeedLeft);

				// The GPU error code 19988484 leaves only the card index and handle supported.
				Assert.Null(monitor.GPUs[0].Temperature);
				Assert.NotNull(monitor.GPUs[0].CardIndex);
				Assert.NotNull(monitor.GPUs[0].CardHandle);
				Assert.Null(monitor.GPUs[1].CardIndex);
			}
		}

		[Fact]
		public void GetLocation_DecodesTheCardHandle_AndMatchesNoBusWithoutOne()
		{
			using (HardwareMonitor monitor = Start(
				Device(DeviceKind.Gpu, Sensor("Temperature", 50000)),
				Device(DeviceKind.Gpu, Sensor("CardHandle", 0x0A1B)),
				Device(DeviceKind.Sqx, Sensor("CardHandle", 0x0300)),
				Device(DeviceKind.Vision, Sensor("CardHandle", 0x0508))))
			{
				// As LiveDiagnosticsService pairs a card with the PCI device on the same bus.
				IHardwareMonitorGPU gpu = monitor.GPUs.FirstOrDefault(h => h.GetLocation().Bus == 10);
				HardwareMonitorPCILocation location = gpu.GetLocation();

				Assert.Same(monitor.GPUs[1], gpu);
				Assert.Equal(new[] { 10, 3, 3 }, new[] { location.Bus, location.Device, location.Function });
				Assert.Equal(-1, monitor.GPUs[0].GetLocation().Bus);
				Assert.Equal(3, monitor.SQX[0].GetLocation().Bus);
				Assert.Equal(new[] { 5, 1, 0 }, new[] { monitor.Vision[0].GetLocation().Bus, monitor.Vision[0].GetLocation().Device, monitor.Vision[0].GetLocation().Function });
			}
		}

		[Fact]
		public void PSUInformation_IsReadOnEachAccess()
		{
			using (HardwareMonitor monitor = Start(Device(DeviceKind.Chassis, Sensor("PsuTemperature", 35000), Sensor("PsuVoltagePlus12", 12050, 11980))))
			{
				ChassisPsuInformation first = monitor.Chassis[0].PSUInformation;
				ChassisPsuInformation second = monitor.Chassis[0].PSUInformation;

				Assert.Equal(35000, first.Temperature);
				Assert.Equal(new[] { 12050, 11980 }, new[] { first.VoltagePlus12, second.VoltagePlus12 });
				Assert.Equal(0, second.VoltagePlus1_8);
				Assert.NotNull(monitor.Chassis[0].EPROMInformation);
			}
		}

		[Fact]
		public void Dispose_ReleasesEveryHandleAndTheLibrary()
		{
			HardwareMonitor monitor = Start(Device(DeviceKind.Cpu), Device(DeviceKind.Gpu), Device(DeviceKind.Sqx), Device(DeviceKind.Vision), Device(DeviceKind.Chassis));
			SimulatedHardware hardware = NativeWrapper.Simulation;
			Assert.All(hardware.Devices, d => Assert.Equal(1, d.OpenHandles));

			monitor.Dispose();

			Assert.All(hardware.Devices, d => Assert.Equal(0, d.OpenHandles));
			Assert.False(hardware.Loaded);
		}
	}
}
