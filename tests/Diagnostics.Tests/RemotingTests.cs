using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Diagnostics.Model;
using Diagnostics.Model.Exporter;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Alarms.Sinks;
using Diagnostics.Shared.Services;
using Diagnostics.ViewModels;
using Diagnostics.ViewModels.Services;
using DisplayInfo;
using DisplayInfo.Utilities;
using DisplayInfo.Wcf;
using DisplayStandIn;
using Xunit;

namespace Diagnostics.Tests
{
    /// <summary>
    /// A server and a client over NetTcp on 127.0.0.1, at a port free when the test starts. Mono's
    /// client drops the operations' known types, so values that need them (enums, lists, sensors)
    /// are not read here.
    /// </summary>
    public sealed class RemotingTests : IDisposable
    {
        private readonly int _port = FreePort();
        private ServerDiagnosticsService _server;
        private ClientDiagnosticsService _client;

        public void Dispose()
        {
            _server?.Dispose();
            // Mono's duplex client waits out its close timeout (a minute) on every close, so the
            // test does not wait for it.
            var client = _client;
            Task.Run(() => client?.Dispose());
        }

        [Fact]
        public void ClientReadsTheServedDiagnosticsAndCulture()
        {
            var file = Path.GetTempFileName();
            try
            {
                new SnapshotExporter().ExportFile(new SystemDiagnosticsSnapshot
                {
                    MetaData = new SystemDiagnosticsSnapshot.SnapshotMetadata("Tests", DateTime.Now) { SystemCulture = CultureInfo.GetCultureInfo("fr-FR") },
                    Snapshot = new SystemDiagnostics
                    {
                        VideoWall = new SystemVideoWallDiagnostics(),
                        Hardware = new SystemHardwareDiagnostics { Machine = new SystemHardwareDiagnostics.MachineDiagnostics { ComputerName = "WALL-1" } }
                    }
                }, file);
                var client = Connect(new SnapshotDiagnosticsService(new Version(1, 0), file));

                Assert.Equal("fr-FR", client.GetCulture().Name);
                Assert.Equal("WALL-1", client.GetDiagnostics().Hardware.Machine.ComputerName);
                Assert.Equal("WALL-1", client.GetDiagnosticsSnapshot().Snapshot.Hardware.Machine.ComputerName);
                Assert.False(client.IsScreenSupported(0));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RemoteDisplayIsReadWrittenAndCalledThroughTheServer()
        {
            var file = Path.GetTempFileName();
            using (var manager = new DisplayConnectionManager())
            using (var display = manager.ConnectToDisplay("Dummy", "Host=127.0.0.1;Port=1000"))
            {
                var client = Connect(new ScreenBackEnd(display));
                var remote = client.TryGetDisplayByScreenAsync(0).Result.Display;
                var changed = new ManualResetEventSlim();
                remote.PropertyChanged += (s, e) => { if (e.PropertyName == "Volume") changed.Set(); };

                Assert.Equal("Dummy Corp", ((IDisplayHasManufacturer)remote).Manufacturer);

                ((IDisplayHasVolume)remote).Volume = 0.25f;
                Assert.Equal(0.25f, ((IDisplayHasVolume)display).Volume);
                Assert.True(changed.Wait(5000));

                ((IDisplayHasWriteAllInfo)remote).WriteAllInfo(file);
                Assert.Contains("Write All Info", File.ReadAllText(file));
                File.Delete(file);

                // Another holder of the same display lets it go; this one keeps it.
                client.DisposeDisplay(client.ConnectToDisplay(0));
                Assert.Equal("Dummy Display", ((IDisplayHasModel)remote).Model);
                remote.Dispose();

                // The released display is connected again, not handed back disposed.
                var again = client.GetDisplayByScreen(0);
                Assert.False(again.IsDisposed);
                Assert.Equal("Dummy Corp", ((IDisplayHasManufacturer)again).Manufacturer);
            }
        }

        [Fact]
        public void LostDisplayConnectionReachesTheClient()
        {
            var lost = new ManualResetEventSlim();
            using (var standIn = new StandInDisplay(0, new[] { 1 }))
            using (var manager = new DisplayConnectionManager())
            {
                standIn.Start();
                Environment.SetEnvironmentVariable(NetworkUtilities.WakeOnLanEndPointVariable, $"127.0.0.1:{standIn.WakeOnLanPort}");
                try
                {
                    using (var display = manager.ConnectToDisplay("Samsung MDC", $"Host=127.0.0.1;Port={standIn.Port};Display Id=1"))
                    {
                        var remote = Connect(new ScreenBackEnd(display)).TryGetDisplayByScreenAsync(0).Result.Display;
                        remote.ConnectionLost += (s, e) => lost.Set();
                        standIn.Drop();

                        // The stand-in wakes only for its own MAC address, so every reconnect fails.
                        ((IDisplayHasPowerState)display).PowerState = PowerState.On;
                        Assert.True(lost.Wait(15000));
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable(NetworkUtilities.WakeOnLanEndPointVariable, null);
                }
            }
        }

        [Fact]
        public void DisplayManagementClientConnectsToAScreenThroughTheHost()
        {
            // The diagnostics server serves the display-management contract too, so it stands as
            // the host here: the host's named pipe does not run under Mono.
            using (var manager = new DisplayConnectionManager())
            using (var display = manager.ConnectToDisplay("Dummy", "Host=127.0.0.1;Port=1000"))
            {
                _server = new ServerDiagnosticsService("127.0.0.1", _port, new ScreenBackEnd(display));
                _server.Initialise();
                var host = new RemoteDisplayConnectionManager(new EndpointAddress($"net.tcp://127.0.0.1:{_port}/Diagnostics"), new NetTcpBinding(SecurityMode.None));
                try
                {
                    Assert.True(host.IsScreenSupported(0) && host.IsScreenConfigured(0));
                    var remote = host.ConnectToDisplay(0);
                    Assert.Equal("Dummy Corp", ((IDisplayHasManufacturer)remote).Manufacturer);
                    remote.Dispose();
                }
                finally
                {
                    Task.Run(() => host.Dispose());
                }
            }
        }

        [Fact]
        public void ClientWithoutServerFailsAsTheErrorPageExpects()
        {
            _client = new ClientDiagnosticsService("127.0.0.1", _port);
            _client.Initialise();

            var ex = Record.Exception(() => _client.GetDiagnostics());

            // Mono's client throws the refused connection's SocketException itself, where WCF on
            // .NET Framework gives EndpointNotFoundException.
            if (Type.GetType("Mono.Runtime") != null)
                Assert.Equal(SocketError.ConnectionRefused, Assert.IsType<SocketException>(ex).SocketErrorCode);
            else
                Assert.Equal("Failed to Connect", new ErrorViewModel(ex).ErrorHeading);
        }

        [Fact]
        public void AlarmsReachTheListenerAndAreDroppedWhenNoOneListens()
        {
            var address = new Uri($"net.tcp://127.0.0.1:{_port}/DiagnosticSuite");
            var sink = new WcfAlarmSink(address, new NetTcpBinding(SecurityMode.None));
            var alarm = new Alarm(new AlarmSource(AlarmSourceType.GraphicsCard, 1), ValidationRule.TemperatureRule, ValidationStatus.Error, "Too hot");
            var listener = new AlarmListener();
            var host = new ServiceHost(listener);
            host.AddServiceEndpoint(typeof(IAlarmListener), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            try
            {
                sink.Publish(new[] { alarm });
                Assert.True(listener.Received.Wait(5000));
                Assert.Equal(alarm.Source, Assert.Single(listener.Alarms).Source);
            }
            finally
            {
                host.Close();
            }

            sink.Publish(new[] { alarm });
        }

        private ClientDiagnosticsService Connect(IDiagnosticsService served)
        {
            _server = new ServerDiagnosticsService("127.0.0.1", _port, served);
            _server.Initialise();
            _client = new ClientDiagnosticsService("127.0.0.1", _port);
            _client.Initialise();
            return _client;
        }

        /// <summary>
        /// A port below the ephemeral range.
        /// </summary>
        private static int FreePort()
        {
            var random = new Random();
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, random.Next(20000, 32768));
                try
                {
                    listener.Start();
                    return ((IPEndPoint)listener.LocalEndpoint).Port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listener.Stop();
                }
            }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class AlarmListener : IAlarmListener
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public Alarm[] Alarms;

            public void Publish(Alarm[] alarms)
            {
                Alarms = alarms;
                Received.Set();
            }
        }

        /// <summary>
        /// The served machine in the live service's place (which needs WPF): screen 0 shows the given display.
        /// </summary>
        private sealed class ScreenBackEnd : IDiagnosticsService
        {
            private readonly IDisplay _display;

            public ScreenBackEnd(IDisplay display)
            {
                _display = display;
            }

            public ServiceMode GetServiceMode() => ServiceMode.Live;
            public void Initialise() { }
            public CultureInfo GetCulture() => throw new NotSupportedException();
            public SystemDiagnostics GetDiagnostics() => throw new NotSupportedException();
            public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot() => throw new NotSupportedException();
            public SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps) => throw new NotSupportedException();
            public void HighlightOutput(int outputIndex, TimeSpan duration) => throw new NotSupportedException();
            public Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex) => Task.FromResult(new DisplayScreenInfo { Display = _display, IsSupported = true, IsConfigured = true });
            public bool IsScreenSupported(int screenIndex) => true;
            public bool IsScreenConfigured(int screenIndex) => true;
            public void Dispose() { }
        }
    }
}
