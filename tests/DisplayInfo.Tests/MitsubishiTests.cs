using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DisplayInfo.Protocols;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2;
using DisplayInfo.Protocols.Implementations.NEC;
using DisplayStandIn;
using Xunit;

namespace DisplayInfo.Tests
{
    public class MitsubishiTests
    {
        private const string P2 = "Mitsubishi LM55P2 Series", P3 = "Mitsubishi LM55P3 Series";

        [Fact]
        public void Lm55P2DisplayIsReadAndSetAndPolled()
        {
            using (var standIn = new StandInDisplay(0, new[] { 3 }))
            using (var manager = new DisplayConnectionManager())
            {
                standIn.Start();
                var state = standIn[3];
                using (var display = manager.ConnectToDisplay(P2, $"Host=127.0.0.1;Port={standIn.Port};Monitor Id=3"))
                {
                    Assert.Equal(state.Model, ((IDisplayHasModel)display).Model);
                    // The reply of sensor 1 (38) to monitor 3 has CR as its block check.
                    Assert.Equal(new float?[] { state.Temperature, state.SecondTemperature }, display.TemperatureSensors.Select(s => s.CurrentTemperature));

                    var contrast = (IDisplayHasContrast)display;
                    contrast.Contrast = 0.3f;
                    Assert.Equal(30, state.Contrast);
                    Assert.Equal(0.3f, contrast.Contrast);
                    ((IDisplayHasSafeDefaults)display).SetDisplayDefaults();
                    Assert.Equal(0, state.PowerSave);

                    // A fan fault and stand-by both reach the display at its next poll.
                    state.SelfCheckFaults = "80";
                    var power = (IDisplayHasPowerState)display;
                    power.PowerState = PowerState.Standby;
                    Assert.False(state.IsPowerOn);
                    Assert.True(Poll(() => display.Fans[0].AlarmState == AlarmState.Warning));
                    Assert.Equal(new[] { false, true }, display.Fans.Select(f => f.IsSpinning));
                    Assert.Equal(PowerState.Standby, power.PowerState);
                    Assert.Throws<ProtocolResponseException>(() => contrast.Contrast);
                    Assert.Null(display.TemperatureSensors[0].CurrentTemperature);
                }
            }
        }

        [Fact]
        public async Task Lm55P3DisplayIsReadAndSetAndPolled()
        {
            using (var standIn = new StandInDisplay(0, new[] { 2 }))
            using (var manager = new DisplayConnectionManager())
            {
                standIn.Start();
                var state = standIn[2];
                state.PackedTemperatures = true;
                state.IsPowerOn = false;
                using (var display = await manager.ConnectToDisplayAsync(P3, $"Host=127.0.0.1;Port={standIn.Port};Monitor Id=2"))
                {
                    Assert.Equal(state.Model, ((IDisplayHasModel)display).Model);
                    var power = (IDisplayHasPowerState)display;
                    Assert.Equal(PowerState.Standby, power.PowerState);

                    power.PowerState = PowerState.On;
                    Assert.Equal(PowerState.StartingUp, power.PowerState);
                    state.SelfCheckFaults = "90";
                    var backlight = display.Sensors.OfType<IBacklightSensor>().Single();
                    Assert.True(Poll(() => backlight.AlarmState == AlarmState.Danger));
                    Assert.False(backlight.IsIlluminated);
                    Assert.Equal(PowerState.On, power.PowerState);
                    Assert.Equal(new float?[] { state.Temperature, state.SecondTemperature }, display.TemperatureSensors.Select(s => s.CurrentTemperature));

                    var level = (IDisplayHasBacklightBrightness)display;
                    level.BacklightBrightness = 0.75f;
                    Assert.Equal(75, state.Backlight);
                    Assert.Equal(0.75f, level.BacklightBrightness);

                    var scan = (IDisplayHasReverseScan)display;
                    scan.ReverseScan = ReverseScan.On;
                    Assert.Equal(2, state.ScanInversion);
                    Assert.Equal(ReverseScan.On, scan.ReverseScan);
                    ((IDisplayHasSafeDefaults)display).SetDisplayDefaults();
                    Assert.Equal(2, state.StandbyMode);
                }
            }
        }

        [Theory]
        [InlineData(P2, 0)]
        [InlineData(P3, 999)]
        public void MonitorIdOutOfRangeIsRefused(string protocol, int monitorId)
        {
            using (var standIn = new StandInDisplay(0, new[] { 1 }))
            using (var manager = new DisplayConnectionManager())
            {
                standIn.Start();
                var error = Assert.Throws<ProtocolException>(() => manager.ConnectToDisplay(protocol, $"Host=127.0.0.1;Port={standIn.Port};Monitor Id={monitorId}"));
                Assert.Equal("Monitor index is out of range", error.Message);
            }
        }

        [Fact]
        public void NecReplyOfAnotherKindIsAskedForAgainAndAReplyWithoutPayloadIsRead()
        {
            using (var standIn = new StandInDisplay(0, new[] { 1 }))
            using (var manager = new ConnectionManager())
            {
                standIn.Start();
                var connection = manager.AquireTcpClient("127.0.0.1", standIn.Port);
                connection.Connect();
                using (var display = new NecDisplay(connection, manager))
                {
                    // The power reply never begins as the model reply: each of the three tries
                    // asks again, then the result is empty and the link is clean.
                    Assert.Equal("", display.Send("01D6", "C317"));
                    Assert.StartsWith("C317", display.Send("C217", "C317"));
                }
            }

            // A command reply may carry no payload: its length is 00 and ETX follows at once.
            const string reply = "00AB00\x03";
            var frame = "\x01" + reply + reply.Aggregate('\0', (bcc, c) => (char) (bcc ^ c)) + "\r";
            Assert.Empty(((LM55P2CommandReplyMessage) LM55P2Message.Decode(Encoding.ASCII.GetBytes(frame))).MessageBody);
        }

        /// <summary>
        /// The NEC base has no display of its own here: this one sends the commands it is given.
        /// </summary>
        private sealed class NecDisplay : BaseNecDisplay
        {
            public NecDisplay(IConnection connection, IConnectionManager manager) : base(connection, manager, 1)
            {
            }

            public override DisplayType DisplayType => DisplayType.Lcd;

            public override void UpdateSensors()
            {
            }

            public string Send(string payload, string prefix) => SendMessageAndGetResponse(MakeCommandMessage(payload), prefix);
        }

        /// <summary>
        /// Waits for the displays' five-second poll to make the condition true.
        /// </summary>
        private static bool Poll(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(12))
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
