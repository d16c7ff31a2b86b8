using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DisplayInfo;
using Xunit;

namespace DisplayInfo.Tests
{
    public class DisplayConnectionManagerTests
    {
        [Fact]
        public void DummyDisplayOffersItsPropertiesAndSensors()
        {
            using (var manager = new DisplayConnectionManager())
            using (var display = manager.ConnectToDisplay("Dummy", "Host=127.0.0.1;Port=1000"))
            {
                Assert.Contains(manager.KnownProtocols, p => p.Name == "Dummy");
                Assert.Equal("Dummy Corp", ((IDisplayHasManufacturer)display).Manufacturer);
                Assert.Equal("Dummy Display", ((IDisplayHasModel)display).Model);
                Assert.Equal("1234567890", ((IDisplayHasSerialNumber)display).SerialNumber);
                Assert.Equal(PowerState.On, ((IDisplayHasPowerState)display).PowerState);
                Assert.Equal(DisplayPowerLevel.Normal, ((IDisplayHasPowerLevel)display).PowerLevel);
                Assert.Equal(ProjectionType.Led, ((IDisplayHasProjectionType)display).ProjectionType);
                Assert.Equal(6, display.Fans.Count);
                Assert.Equal(4, display.TemperatureSensors.Count);
                Assert.Equal(10, display.Sensors.Count);
                Assert.All(display.Sensors, s => Assert.NotEqual(AlarmState.None, s.AlarmState));

                var changed = new List<string>();
                display.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                var volume = (IDisplayHasVolume)display;
                volume.Volume = 0.25f;
                Assert.Equal(0.25f, volume.Volume);
                Assert.Equal(new[] { "Volume" }, changed);

                var file = Path.GetTempFileName();
                try
                {
                    ((IDisplayHasWriteAllInfo)display).WriteAllInfo(file);
                    Assert.Contains("Write All Info", File.ReadAllText(file));
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public async Task ScreenIndexIsLookedUpInTheScreenInformationLibrary()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "false false",
                "true false Protocol=Dummy;Host=127.0.0.1;Port=1000",
                "true true Protocol=Dummy;SerialPort=COM7;Baud=19200;Display Id=3",
            });
            Environment.SetEnvironmentVariable("DISPLAYINFO_SCREEN_FILE", file);
            try
            {
                using (var manager = new DisplayConnectionManager())
                {
                    Assert.False(manager.IsScreenSupported(0));
                    Assert.True(manager.IsScreenSupported(1));
                    Assert.False(manager.IsScreenConfigured(1));
                    Assert.True(manager.IsScreenConfigured(2));
                    Assert.False(manager.IsScreenSupported(3));
                    Assert.Throws<InvalidOperationException>(() => manager.ConnectToDisplay(1));

                    using (var display = await manager.ConnectToDisplayAsync(2))
                        Assert.IsAssignableFrom<IDisplayHasModel>(display);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DISPLAYINFO_SCREEN_FILE", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void BadConnectionStringsAndUnknownProtocolsAreRejected()
        {
            using (var manager = new DisplayConnectionManager())
            {
                Assert.Throws<FormatException>(() => manager.ConnectToDisplay("Dummy", "Host=127.0.0.1;Port=ten"));
                Assert.Throws<FormatException>(() => manager.ConnectToDisplay("Protocol=Dummy;Host127.0.0.1"));
                Assert.Throws<FormatException>(() => manager.ConnectToDisplay("Protocol=Dummy;Host=a;Port=1;SerialPort=COM1"));
                Assert.Throws<FormatException>(() => manager.ConnectToDisplay("Protocol=Dummy;SerialPort=COM1;Parity=Sometimes"));
                Assert.Throws<ArgumentException>(() => manager.ConnectToDisplay("Host=127.0.0.1;Port=1000"));
                Assert.Throws<ArgumentException>(() => manager.ConnectToDisplay("Protocol=Nokia;Host=127.0.0.1;Port=1000"));
            }
        }

        [Fact]
        public void ConnectionStringRoundTrips()
        {
            var text = "Protocol=Samsung MDC;SerialPort=COM2;Baud=19200;Parity=Even;DataBits=7;StopBits=Two;Handshake=None;Display Id=4";
            var parsed = DisplayConnectionString.Parse(text);
            var serial = Assert.IsType<SerialDisplayConnectionInfo>(parsed.ConnectionInfo);
            Assert.Equal(System.IO.Ports.Parity.Even, serial.Parity);
            Assert.Equal(4, serial.GetParameterOrDefault("Display Id", 0));
            Assert.Equal(text, parsed.ToString());
        }

        [Fact]
        public void AutoGeneratedConnectionInfoCountsUpTheAddress()
        {
            using (var manager = new DisplayConnectionManager())
            {
                var baseInfo = new TcpDisplayConnectionInfo("10.0.0.254", 1000, new Dictionary<string, string> { { "Name", "wall" } });
                var generated = manager.AutoGenerateConnectionInfo("Dummy", baseInfo, 3).Cast<TcpDisplayConnectionInfo>().ToList();

                Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0" }, generated.Select(i => i.Host));
                Assert.All(generated, i => Assert.Equal(1000, i.Port));
                Assert.All(generated, i => Assert.Equal("wall", i.AdditionalParameters["Name"]));

                var serial = manager.AutoGenerateConnectionInfo("Dummy", new SerialDisplayConnectionInfo("COM3"), 2);
                Assert.All(serial, i => Assert.Equal("COM3", ((SerialDisplayConnectionInfo)i).PortName));
            }
        }
    }
}
