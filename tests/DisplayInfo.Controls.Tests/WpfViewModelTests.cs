using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DisplayInfo.Controls.ViewModels;
using DisplayInfo.Controls.ViewModels.Properties;
using DisplayInfo.Protocols;
using Xunit;

namespace DisplayInfo.Controls.Tests
{
    public class WpfViewModelTests
    {
        [WindowsFact]
        public void TheOverviewEnablesExactlyTheViewModelsTheDisplaysInterfacesAllow()
        {
            using (var dummy = new DummyDisplay())
            {
                var errors = new List<Exception>();
                var overview = new DisplayPropertiesOverviewViewModel(dummy.Display, Dispatcher.CurrentDispatcher, errors.Add, updating => { }, false);
                try
                {
                    overview.EnableProperties(new[]
                    {
                        new EnablePropertyInterface(typeof(IDisplayHasManufacturer)),
                        new EnablePropertyInterface(typeof(IDisplayHasBrightness), typeof(IDisplayHasReadOnlyBrightness)),
                        new EnablePropertyInterface(typeof(IDisplayHasLanguage), typeof(IDisplayHasReadOnlyLanguage)),
                        new EnablePropertyInterface(typeof(IDisplayHasPowerState)),
                        new EnablePropertyInterface(typeof(ITemperatureSensor)),
                    });

                    Assert.Empty(errors);
                    Assert.Equal(
                        new[] { typeof(DisplayManufacturerViewModel), typeof(DisplayBrightnessViewModel), typeof(DisplayPowerStateViewModel) }
                            .Concat(Enumerable.Repeat(typeof(DisplayTemperatureSensorViewModel), dummy.Display.TemperatureSensors.Count)),
                        overview.DisplayProperties.Select(property => property.GetType()));
                    Assert.False(overview.DisplayProperties[1].IsReadOnly);
                }
                finally
                {
                    overview.Dispose();
                }
            }
        }

        [WindowsFact]
        public void TheGeneratorProducesTcpAndSerialConnectionInfoWithTheProtocolsArgument()
        {
            // The generator's argument editors are TextBoxes, which need an STA thread.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    GenerateConnectionInfo();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            Assert.Null(failure);
        }

        private static void GenerateConnectionInfo()
        {
            using (var manager = new DisplayConnectionManager())
            {
                DisplayConnectionInfo info = null;
                var generator = new ConnectionInfoGeneratorViewModel((protocol, connectionInfo) => info = connectionInfo, manager);
                generator.SelectedProtocol = generator.Protocols.Single(protocol => protocol.Name == "Samsung MDC");

                generator.TcpHost = "127.0.0.1";
                generator.TcpPort = 1516;
                generator.ProtocolSpecificProperties.Single(argument => argument.Name == "Display Id").StringValue = "5";
                var tcp = Assert.IsType<TcpDisplayConnectionInfo>(info);
                Assert.Equal(new { Host = "127.0.0.1", Port = 1516, DisplayId = "5" }, new { tcp.Host, tcp.Port, DisplayId = tcp.AdditionalParameters["Display Id"] });

                // A serial link is only offered while the machine has a serial port.
                if (generator.SerialPortNames.Count == 0)
                    return;
                generator.ConnectionInfoType = ConnectionInfoType.Serial;
                generator.SerialBaudRate = 19200;
                generator.ProtocolSpecificProperties.Single(argument => argument.Name == "Display Id").StringValue = "7";
                var serial = Assert.IsType<SerialDisplayConnectionInfo>(info);
                Assert.Equal(new { Baud = 19200, DisplayId = "7" }, new { serial.Baud, DisplayId = serial.AdditionalParameters["Display Id"] });
            }
        }
    }
}
