using System;
using System.IO;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Model;
using SDK.HWMonitorEasy;
using SDK.HWMonitorManaged;
using SDK.HWMonitorManaged.Native;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class HardwareInformationTests
    {
        [Fact]
        public void CatalogueIdentifiesCardsAndBackplanesAndGivesTheirLimits()
        {
            var service = EmbeddedXmlHardwareInformationService.Create();

            Assert.Equal("Graphics card", service.GetDisplayCardByDeviceIds(new[] { 99, 4660 }).Name);
            Assert.Null(service.GetDisplayCardByDeviceIds(new[] { 99 }));
            Assert.Equal("Capture card", service.GetCaptureCardByDeviceIds(new[] { 41729 }).Name);
            Assert.Equal("SQX card", service.GetSQXCardBySubsystemDeviceIds(new[] { 1281 }).Name);
            Assert.Null(service.GetBackplaneByDeviceId(34340, 6));

            var backplane = service.GetBackplaneByDeviceId(34340, 8);
            var motherboard = new MotherboardInformation { Manufacturer = "ASRock", Product = "IMB-194-D" };
            Assert.Equal(50f, service.FindParameterRange(ChassisParameter.TemperatureLeft, service.DetermineBackpanelName(backplane)).Maximum);
            Assert.Equal(70f, service.FindParameterRange(ChassisParameter.SbcTemperature, service.DetermineMotherboardType(motherboard)).Maximum);
            Assert.Equal(11.4f, service.FindParameterRange(ChassisPsuParameter.VoltagePlus12, service.DeterminePsuType(motherboard)).Minimum);
            Assert.Equal(5000f, service.FindParameterRange(GpuParameter.FanSpeed, "Graphics card").Maximum);
            Assert.Equal(85f, service.FindParameterRange(SqxParameter.Cpu4, "SQX card").Maximum);
            Assert.Equal(85f, service.FindParameterRange(VisionParameter.Temperature, "Capture card").Maximum);

            service.HardwareScanComplete(true);
            Assert.NotNull(service.FindParameterRange(ChassisParameter.FanSpeedRight, service.DetermineBackpanelName(null)));
            Assert.NotNull(service.FindParameterRange(ChassisPsuParameter.Temperature, service.DeterminePsuType(null)));
        }

        [Fact]
        public void OverrideFileReplacesTheLimits()
        {
            var rangesFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(rangesFile,
                    "<HardwareMonitorConfig><GraphicsCardDevices><HardwareMonitorDeviceConfig Name=\"Graphics card\"><Parameters>" +
                    "<HardwareMonitorRangeConfig NodeName=\"Temperature\" Minimum=\"5\" Maximum=\"80\" />" +
                    "</Parameters></HardwareMonitorDeviceConfig></GraphicsCardDevices></HardwareMonitorConfig>");

                var service = new EmbeddedXmlHardwareInformationService(rangesFile + ".missing", rangesFile);

                Assert.Equal(80f, service.FindParameterRange(GpuParameter.Temperature, "Graphics card").Maximum);
                Assert.Null(service.FindParameterRange(GpuParameter.FanSpeed, "Graphics card"));
                Assert.Null(service.FindParameterRange(ChassisParameter.TemperatureLeft, "EX6"));
                Assert.Null(service.GetDisplayCardByDeviceIds(new[] { 4660 }));
            }
            finally
            {
                File.Delete(rangesFile);
            }
        }

        [Fact]
        public void ReadingsComeFromTheMonitorUnlessItIsMissingOrFails()
        {
            var failingFan = new SimulatedSensor { Name = "FanSpeedMiddle", Values = new[] { 900 } };
            NativeWrapper.Simulation = new SimulatedHardware
            {
                Platform = SupportedPlatform.Simulated,
                Devices =
                {
                    new SimulatedDevice { Kind = DeviceKind.Gpu, Sensors = { new SimulatedSensor { Name = "Temperature", Values = new[] { 41500 } } } },
                    new SimulatedDevice { Kind = DeviceKind.Chassis, Sensors = { new SimulatedSensor { Name = "FanSpeedLeft", Values = new[] { 1200 } }, failingFan, new SimulatedSensor { Name = "PsuVoltagePlus12", Values = new[] { 12100 } } } }
                }
            };
            using (var monitor = new HardwareMonitor())
            {
                monitor.Initialize();
                failingFan.Error = 19988484;
                var gpu = new GraphicsCardDiagnostics();
                var chassis = new ChassisDiagnostics();

                gpu.ReadHardwareInformation(monitor.GPUs.Single());
                chassis.ReadHardwareInformation(monitor.Chassis.Single());

                Assert.Equal(41.5f, gpu.Temperature);
                Assert.Null(gpu.FanSpeed);
                Assert.Equal(1200f, chassis.LeftFanSpeed);
                Assert.Null(chassis.MiddleFanSpeed);
                Assert.Equal(12.1f, chassis.PowerSupply.VoltagePlus12);

                chassis.ReadHardwareInformation(null);
                Assert.Null(chassis.LeftFanSpeed);
                Assert.Null(chassis.PowerSupply);
            }
            NativeWrapper.Simulation = null;
        }
    }
}
