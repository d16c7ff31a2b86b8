using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DisplayInfo.Protocols;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Utilities;
using DisplayInfo.Wcf;
using DisplayStandIn;
using Xunit;

namespace DisplayInfo.Tests
{
    /// <summary>
    /// Samsung MDC through the connection manager against the stand-in display. Magic packets go
    /// to the stand-in's local UDP port.
    /// </summary>
    public sealed class SamsungMdcTests : IDisposable
    {
        private readonly StandInDisplay _standIn;
        private readonly DisplayConnectionManager _manager = new DisplayConnectionManager();

        public SamsungMdcTests()
        {
            _standIn = new StandInDisplay(0, new[] { 1, 2 }, 0, NetworkUtilities.GetMacAddress(IPAddress.Loopback));
            _standIn.Start();
            Environment.SetEnvironmentVariable(NetworkUtilities.WakeOnLanEndPointVariable, $"127.0.0.1:{_standIn.WakeOnLanPort}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(NetworkUtilities.WakeOnLanEndPointVariable, null);
            _manager.Dispose();
            _standIn.Dispose();
        }

        private IDisplay Connect(int displayId = 1)
        {
            return _manager.ConnectToDisplay("Samsung MDC", $"Host=127.0.0.1;Port={_standIn.Port};Display Id={displayId}");
        }

        [Fact]
        public void PropertiesAreReadAndWrittenAtTheDisplayId()
        {
            using (var display = Connect(2))
            {
                Assert.Equal("Samsung", ((IDisplayHasManufacturer)display).Manufacturer);
                Assert.Equal("STANDIN-55", ((IDisplayHasModel)display).Model);
                Assert.Equal("SN0123456789", ((IDisplayHasSerialNumber)display).SerialNumber);
                Assert.Equal(DisplayType.Lcd, display.DisplayType);
                Assert.Equal("HDMI 1", ((IDisplayHasSignalSource)display).SignalSource);
                Assert.Equal(0.5f, ((IDisplayHasBrightness)display).Brightness);
                Assert.Equal(0.7f, ((IDisplayHasContrast)display).Contrast);
                Assert.Equal(0.1f, ((IDisplayHasVolume)display).Volume);

                ((IDisplayHasSignalSource)display).SignalSource = "DisplayPort 1";
                ((IDisplayHasBrightness)display).Brightness = 0.3f;
                ((IDisplayHasContrast)display).Contrast = 0.4f;
                ((IDisplayHasVolume)display).Volume = 0.25f;
                ((IDisplayHasVolumeMute)display).IsVolumeMuted = true;
                Assert.Equal("DisplayPort 1", ((IDisplayHasSignalSource)display).SignalSource);
                Assert.Equal(0.3f, ((IDisplayHasBrightness)display).Brightness);
                Assert.Equal(0.4f, ((IDisplayHasContrast)display).Contrast);
                Assert.Equal(0.25f, ((IDisplayHasVolume)display).Volume);
                Assert.True(((IDisplayHasVolumeMute)display).IsVolumeMuted);
                Assert.Equal(50, _standIn[1].Brightness);

                var power = (IDisplayHasPowerState)display;
                Assert.Equal(PowerState.On, power.PowerState);
                power.PowerState = PowerState.Off;
                Assert.Equal(PowerState.Off, power.PowerState);
                Assert.False(_standIn[2].IsPowerOn);
            }
        }

        [Fact]
        public void RefusedRequestsRaiseProtocolResponseException()
        {
            using (var display = Connect())
            {
                // The stand-in has no DTV input and answers with a NAK.
                Assert.Throws<ProtocolResponseException>(() => ((IDisplayHasSignalSource)display).SignalSource = "DTV");
                Assert.Equal("HDMI 1", ((IDisplayHasSignalSource)display).SignalSource);

                _standIn[1].IsPowerOn = false;
                Assert.Throws<ProtocolResponseException>(() => ((IDisplayHasModel)display).Model);
            }
        }

        [Fact]
        public void DisplayThatIsOffIsSavedForASnapshot()
        {
            using (var display = Connect())
            {
                _standIn[1].IsPowerOn = false;
                var saved = SavedDisplay.FromDisplay(display).ToDisplay();
                Assert.Equal(PowerState.Off, ((IDisplayHasPowerState)saved).PowerState);
            }
        }

        [Fact]
        public void TemperatureErrorOfTheStatusPollRaisesTheSensorAlarm()
        {
            using (var display = Connect())
            {
                var sensor = display.TemperatureSensors[0];
                Assert.True(SpinWait.SpinUntil(() => sensor.AlarmState == AlarmState.Safe, 5000));
                Assert.Equal(38f, sensor.CurrentTemperature);

                _standIn[1].Temperature = 75;
                _standIn[1].TemperatureError = true;
                Assert.True(SpinWait.SpinUntil(() => sensor.AlarmState == AlarmState.Danger, 5000));
                Assert.Equal(75f, sensor.CurrentTemperature);
            }
        }

        [Fact]
        public async Task DisplayThatIsOffIsWokenByWakeOnLanToTheCachedMacAddress()
        {
            // The first connect remembers the display's MAC address.
            Connect().Dispose();
            _standIn.Drop();
            _standIn[1].IsPowerOn = false;

            using (var display = await _manager.ConnectToDisplayAsync("Samsung MDC", $"Host=127.0.0.1;Port={_standIn.Port};Display Id=1"))
            {
                var power = (IDisplayHasPowerState)display;
                Assert.Equal(PowerState.Off, power.PowerState);

                power.PowerState = PowerState.On;
                Assert.True(SpinWait.SpinUntil(() => power.PowerState == PowerState.On, 10000));
                Assert.Equal("STANDIN-55", ((IDisplayHasModel)display).Model);
            }
        }

        [Fact]
        public async Task FailedLinkToADisplayThatIsOffIsReleased()
        {
            var info = $"Host=127.0.0.1;Port={_standIn.Port};Display Id=1";
            using (var connections = new ConnectionManager())
            using (var manager = new DisplayConnectionManager(new ConnectionStringFinder(), connections))
            {
                manager.ConnectToDisplay("Samsung MDC", info).Dispose();
                _standIn.Drop();

                // Both connects fail, fall back to the cached MAC address and hand their first link back.
                var link = connections.AquireTcpClient("127.0.0.1", _standIn.Port);
                manager.ConnectToDisplay("Samsung MDC", info).Dispose();
                (await manager.ConnectToDisplayAsync("Samsung MDC", info)).Dispose();
                connections.Release(link);
                Assert.Throws<ObjectDisposedException>(() => link.IsConnected);
            }
        }

        [Fact]
        public void LinkThatCannotBeReopenedRaisesConnectionLost()
        {
            var lost = new ManualResetEventSlim();
            using (var standIn = new StandInDisplay(0, new[] { 1 }))
            {
                standIn.Start();
                using (var display = _manager.ConnectToDisplay("Samsung MDC", $"Host=127.0.0.1;Port={standIn.Port};Display Id=1"))
                {
                    display.ConnectionLost += (s, e) => lost.Set();
                    standIn.Drop();

                    // The stand-in wakes only for its own MAC address, so every reconnect fails.
                    ((IDisplayHasPowerState)display).PowerState = PowerState.On;
                    Assert.True(lost.Wait(15000));
                }
            }
        }
    }
}
