using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Diagnostics.Inspectors.Pci;
using Diagnostics.Model;
using Diagnostics.Providers;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Model;
using Diagnostics.Startup;
using DisplayInfo;
using Xunit;

namespace Diagnostics.Tests
{
    /// <summary>
    /// The live diagnostics of this machine, over the inspector stand-ins (the service itself on
    /// Windows only). The tests share process-wide
    /// environment variables, so they stay in this one class.
    /// </summary>
    public sealed class LiveDiagnosticsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LiveDiagnosticsTests_" + Guid.NewGuid().ToString("N"));
        private readonly string _appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _logFile;

        public LiveDiagnosticsTests()
        {
            Directory.CreateDirectory(_folder);
            // Mono's application data folder; Windows keeps its own, where the log is removed again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            _logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DiagnosticSuite", Path.GetFileName(_folder) + ".log");
        }

        public void Dispose()
        {
            File.Delete(_logFile);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
            Environment.SetEnvironmentVariable(PciInspector.TreeFileVariable, null);
            Directory.Delete(_folder, true);
        }

        private static PciTreeNode Node(int bus, int deviceId, int subsystemDeviceId = 0, params PciTreeNode[] children)
        {
            return new PciTreeNode
            {
                Entry = new PciEntry { Address = new PciAddress { Bus = bus }, DeviceId = deviceId, SubsystemDeviceId = subsystemDeviceId },
                Children = children.ToList()
            };
        }

        private void WriteLog()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFile));
            File.WriteAllText(_logFile, "started");
        }

        [Fact]
        public void DeviceTreeMapsBackplanesToChassisAndIdentifiesTheCardsInTheirSlots()
        {
            // The catalogue's EX6 backplane: switch chip 34340 with 8 downstream ports.
            var ports = Enumerable.Range(0, 8).Select(port => Node(3, 0x8000 + port)).ToArray();
            ports[0].Children.Add(Node(4, 0x1111, 0, Node(5, 4660), Node(5, 4661)));  // a graphics card behind its own bridge
            ports[1].Children.Add(Node(6, 9999));                                      // unknown to the catalogue
            ports[2].Children.Add(Node(7, 1, 1281));                                   // an SQX card by its subsystem id
            var tree = new List<PciTreeNode> { Node(0, 0x2000, 0, Node(1, 0x2001), Node(2, 34340, 0, ports)) };

            SystemDeviceTreeDiagnostics deviceTree;
            using (var provider = new DeviceTreeProvider(EmbeddedXmlHardwareInformationService.Create(), tree))
                deviceTree = provider.ProvideDiagnostics();

            var chassis = Assert.Single(deviceTree.Chassis);
            Assert.Equal(0, chassis.Index);
            Assert.Equal("EX6 backplane", chassis.Information.Name);
            var gpu = deviceTree.FindCard<GraphicsCardDiagnostics>(0, 0);
            Assert.Equal("Graphics card", gpu.CardName);
            Assert.Same(chassis, gpu.Chassis);
            Assert.Equal(new[] { 4, 5, 5 }, gpu.CardDevices.Select(device => device.Entry.Address.Bus));
            Assert.Equal(1281, deviceTree.FindCard<SqxCardDiagnostics>(0, 2).DeviceCode);
            Assert.Equal(2, deviceTree.Cards.Count);
        }

        [Fact]
        public void DeviceTreeWithADgc190BackplaneGivesTheDgc190Limits()
        {
            var service = EmbeddedXmlHardwareInformationService.Create();
            // The catalogue's DGC190 backplane: switch chip 34376 with 12 downstream ports.
            var tree = new List<PciTreeNode> { Node(0, 34376, 0, Enumerable.Range(0, 12).Select(port => Node(1, 0x8000 + port)).ToArray()) };

            using (var provider = new DeviceTreeProvider(service, tree))
                Assert.Equal("DGC190", service.DetermineBackpanelName(Assert.Single(provider.ProvideDiagnostics().Chassis).Information));

            Assert.Equal("DGC190", service.DetermineMotherboardType(new MotherboardInformation()));
            Assert.Equal("DGC190", service.DeterminePsuType(null));
        }

        [Fact]
        public void OperatingSystemAndLogFilesAreReadFromThisMachine()
        {
            WriteLog();

            using (var osProvider = new OperatingSystemDiagnosticsProvider())
            using (var logFileProvider = new LogFileProvider())
            {
                Assert.Equal(Environment.OSVersion.Version, osProvider.ProvideDiagnostics().Version);
                var logs = logFileProvider.ProvideDiagnostics().ToDictionary(log => log.Key, log => log.Value);
                Assert.Equal("started", System.Text.Encoding.UTF8.GetString(logs[Path.GetFileName(_logFile)]));
            }
        }

        private LiveDiagnosticsService StartService()
        {
            var settings = new DiskSettingsService(Path.Combine(_folder, "SettingsDatabase.xml"));
            // The update loop must not wake before the service is disposed.
            settings.SetRefreshDelay(TimeSpan.FromMinutes(10));
            var service = new LiveDiagnosticsService(settings, EmbeddedXmlHardwareInformationService.Create(), () => new DisplayConnectionManager(), new Version(1, 8));
            service.Initialise();
            return service;
        }

        [WindowsFact]
        public void InitialiseGathersThisMachine()
        {
            using (var service = StartService())
            {
                var diagnostics = service.GetDiagnostics();

                Assert.Equal(Environment.OSVersion.Version, diagnostics.Software.OperatingSystem.Version);
                Assert.Equal(Environment.MachineName, diagnostics.Hardware.Machine.ComputerName);
                Assert.Empty(diagnostics.DeviceTree.Chassis);
                Assert.NotNull(diagnostics.VideoWall.DesktopSnapshot);
            }
        }

        [WindowsFact]
        public void FullSnapshotsCarryTheLogsAndLeaveTheLiveDiagnosticsAlone()
        {
            WriteLog();

            using (var service = StartService())
            {
                var first = service.GetFullDiagnosticSnapshot(false, false);
                var second = service.GetFullDiagnosticSnapshot(true, true);

                Assert.Contains("DiagToolDump.zip", first.Snapshot.RawFiles.Keys);
                Assert.Contains(Path.GetFileName(_logFile), second.Snapshot.RawFiles.Keys);
                Assert.Empty(service.GetDiagnosticsSnapshot().Snapshot.RawFiles);
            }
        }

        [Fact]
        public void SetupEndsTheProgramEvenWhenThePciInspectorFails()
        {
            Environment.SetEnvironmentVariable(PciInspector.TreeFileVariable, Path.Combine(_folder, "missing.xml"));

            Assert.Throws<FileNotFoundException>(() => new PciInspector().GetAllEntries());
            Assert.True(new SetupStartupHandler(new SetupOptions()).Startup());
        }
    }

    /// <summary>
    /// A test of the live diagnostics service, which holds WPF identification windows: Mono here
    /// cannot load it, so it runs on Windows only.
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "WPF does not load under Mono";
        }
    }
}
