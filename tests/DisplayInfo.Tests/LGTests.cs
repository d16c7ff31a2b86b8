using System;
using System.Threading;
using DisplayInfo.Protocols;
using DisplayInfo.Protocols.Implementations.LG;
using DisplayStandIn;
using Xunit;

namespace DisplayInfo.Tests
{
    /// <summary>
    /// LG through the connection manager against the stand-in display.
    /// </summary>
    public sealed class LGTests : IDisposable
    {
        private readonly StandInDisplay _standIn = new StandInDisplay(0, new[] { 1 });
        private readonly DisplayConnectionManager _manager = new DisplayConnectionManager();

        public LGTests()
        {
            _standIn.Start();
        }

        public void Dispose()
        {
            _manager.Dispose();
            _standIn.Dispose();
        }

        private LGDisplay Connect()
        {
            return Assert.IsType<LGDisplay>(_manager.ConnectToDisplay("LG", $"Host=127.0.0.1;Port={_standIn.Port}"));
        }

        [Fact]
        public void CommandsAreReadAndWritten()
        {
            using (var display = Connect())
            {
                Assert.Equal("LG", display.Manufacturer);
                Assert.Equal("STANDIN-55", display.Model);
                Assert.Equal("SN0123456789", display.SerialNumber);
                Assert.Equal(PowerState.On, display.PowerState);
                Assert.Equal("03.10.25", display.SoftwareVersion);
                Assert.Equal(38f, display.TemperatureSensors[0].CurrentTemperature);
                Assert.Equal(Language.English, display.Language);
                Assert.False(display.IsOffTimeScheduleEnabled);
                Assert.True(display.IsWakeOnLanEnabled);

                display.Language = Language.French;
                display.IsOffTimeScheduleEnabled = true;
                display.IsWakeOnLanEnabled = false;
                Assert.Equal(Language.French, display.Language);
                Assert.True(display.IsOffTimeScheduleEnabled);
                Assert.False(display.IsWakeOnLanEnabled);
                Assert.Equal(6, _standIn[1].Language);
            }
        }

        [Fact]
        public void RefusedCommandRaisesProtocolResponseException()
        {
            using (var display = Connect())
            {
                // A display that is off answers NG to all but the power command.
                _standIn[1].IsPowerOn = false;
                Assert.Equal(PowerState.Off, display.PowerState);
                Assert.True(Assert.Throws<ProtocolResponseException>(() => display.Model).IncorrectACK);
            }
        }

        [Fact]
        public void LostLinkRaisesConnectionLost()
        {
            var lost = new ManualResetEventSlim();
            using (var display = Connect())
            {
                display.ConnectionLost += (s, e) => lost.Set();
                _standIn.Drop();

                Assert.ThrowsAny<Exception>(() => display.Model);
                Assert.True(lost.Wait(5000));
            }
        }
    }
}
