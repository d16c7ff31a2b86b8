using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Model;
using Diagnostics.Model.Classic.Importer;
using Diagnostics.Model.Exporter;
using Diagnostics.Model.Importer;
using Diagnostics.Model.Snapshots;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.ViewModels.Pages;
using DisplayInfo;
using DisplayInfo.Wcf;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class SnapshotTests : IDisposable
    {
        private const string ClassicFile =
            "<ClassicDiagnosticsSnapshot><CreatedWith>Diagnostic Suite v1.2</CreatedWith><CreationTime>2015-03-01T10:00:00</CreationTime>" +
            "<Culture>de-DE</Culture><ComputerName>WALL-1</ComputerName><OperatingSystem>Windows 7</OperatingSystem><Cards>" +
            "<ClassicCardSnapshot><ChassisIndex>0</ChassisIndex><SlotIndex>1</SlotIndex><DeviceIds><int>4660</int></DeviceIds></ClassicCardSnapshot>" +
            "<ClassicCardSnapshot><ChassisIndex>1</ChassisIndex><SlotIndex>2</SlotIndex><DeviceIds><int>7</int></DeviceIds><SubsystemDeviceIds><int>1281</int></SubsystemDeviceIds></ClassicCardSnapshot>" +
            "<ClassicCardSnapshot><ChassisIndex>1</ChassisIndex><SlotIndex>3</SlotIndex><DeviceIds><int>99</int></DeviceIds></ClassicCardSnapshot>" +
            "</Cards><RawFiles><ClassicRawFile><Name>log.txt</Name><Content>AQI=</Content></ClassicRawFile></RawFiles></ClassicDiagnosticsSnapshot>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DiagnosticsTests-" + Guid.NewGuid());

        public SnapshotTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SnapshotIsWrittenAndReadBackEqual()
        {
            var snapshot = CreateSnapshot();
            var path = ExportSnapshot(snapshot, "a.snpx");

            var read = new SnapshotImporter().ImportFile(path);

            Assert.Equal(ToXml(snapshot), ToXml(read));
            Assert.Equal("fr-FR", read.MetaData.SystemCulture.Name);
            var tree = read.Snapshot.DeviceTree;
            Assert.Same(tree.Chassis[0], tree.FindCard<SqxCardDiagnostics>(0, 3).Chassis);
            Assert.IsType<DisplayPortOutputPortDiagnostics>(tree.FindAllCards<GraphicsCardDiagnostics>().Single().Outputs[0].Diagnostics);
        }

        [Fact]
        public void SnapshotFileIsOpenedAsAMachineWithItsSavedDisplays()
        {
            using (var service = new SnapshotDiagnosticsService(new Version(1, 0), ExportSnapshot(CreateSnapshot(), "a.snpx")))
            {
                service.Initialise();

                Assert.Equal("fr-FR", service.GetCulture().Name);
                Assert.Equal("Graphics card", service.GetDiagnostics().DeviceTree.FindCard<GraphicsCardDiagnostics>(0, 1).CardName);
                Assert.True(service.IsScreenSupported(0));
                Assert.False(service.IsScreenConfigured(1));
                Assert.Null(service.TryGetDisplayByScreenAsync(1).Result);

                var display = service.TryGetDisplayByScreenAsync(0).Result.Display;
                Assert.Equal("Dummy Corp", ((IDisplayHasManufacturer)display).Manufacturer);
                Assert.Equal(PowerState.On, ((IDisplayHasReadOnlyPowerState)display).PowerState);
                Assert.Contains(PowerState.On, ((IDisplayHasPowerState)display).ValidPowerStates);
                Assert.Empty(display.Sensors);
                Assert.Throws<NotSupportedException>(() => ((IDisplayHasBrightness)display).Brightness = 0.5f);
            }
        }

        [Fact]
        public void ClassicFileIsConvertedWithItsCardsIdentified()
        {
            var path = Path.Combine(_folder, "old.snp");
            File.WriteAllText(path, ClassicFile);

            using (var service = new ClassicSnapshotDiagnosticsService(EmbeddedXmlHardwareInformationService.Create(), new Version(1, 0), path))
            {
                service.Initialise();

                Assert.Equal("de-DE", service.GetCulture().Name);
                var diagnostics = service.GetDiagnostics();
                Assert.Equal(new[] { 0, 1 }, diagnostics.DeviceTree.Chassis.Select(chassis => chassis.Index));
                Assert.Equal(2, diagnostics.DeviceTree.Cards.Count);
                Assert.Equal("Graphics card", diagnostics.DeviceTree.FindCard<GraphicsCardDiagnostics>(0, 1).Information.Name);
                Assert.Equal(1281, diagnostics.DeviceTree.FindCard<SqxCardDiagnostics>(1, 2).DeviceCode);
                Assert.Equal(new byte[] { 1, 2 }, diagnostics.RawFiles["log.txt"]);
                Assert.False(service.IsScreenSupported(0));
            }
        }

        [Fact]
        public void SnapshotsAreStoredListedOpenedAndDeleted()
        {
            var snapshotsFolder = Path.Combine(_folder, "snapshots");
            using (var diagnostics = new SnapshotDiagnosticsService(new Version(1, 0), ExportSnapshot(CreateSnapshot(), "a.snpx")))
            {
                diagnostics.Initialise();
                var service = new LocalSnapshotsService(snapshotsFolder, diagnostics, EmbeddedXmlHardwareInformationService.Create());

                service.StoreCurrentSnapshot();
                var stored = Assert.Single(service.GetSnapshotDescriptions());
                Assert.Equal("Snapshot_01-02-2024_03-04-05-0000000.snpx", Path.GetFileName(stored.FileName));
                Assert.Equal(ToXml(diagnostics.GetDiagnosticsSnapshot()), ToXml(service.GetSnapshot(stored)));

                File.WriteAllText(Path.Combine(snapshotsFolder, "old.snp"), ClassicFile);
                File.WriteAllText(Path.Combine(snapshotsFolder, "notes.txt"), "");
                var descriptors = service.GetSnapshotDescriptions();
                Assert.Equal(3, descriptors.Count);
                Assert.Equal("WALL-1", service.GetSnapshot(descriptors.Single(d => d.FileName.EndsWith(".snp"))).Snapshot.Hardware.Machine.ComputerName);
                Assert.Throws<InvalidOperationException>(() => service.GetSnapshot(descriptors.Single(d => d.FileName.EndsWith(".txt"))));

                service.DeleteSnapshot(stored);
                Assert.DoesNotContain(service.GetSnapshotDescriptions(), d => d.FileName == stored.FileName);
            }
        }

        [Fact]
        public void ComparerReportsAChangedCardOnly()
        {
            var comparer = new SnapshotComparer();
            var stored = CreateSnapshot().Snapshot;

            var unchanged = comparer.CompareSnapshots(CreateSnapshot().Snapshot, stored);
            Assert.False(unchanged.HasDifferences);
            Assert.Null(unchanged.Failure);

            var current = CreateSnapshot().Snapshot;
            current.DeviceTree.FindCard<CaptureCardDiagnostics>(0, 2).CardName = "Other capture card";
            var changed = comparer.CompareSnapshots(current, stored);
            Assert.True(changed.HasDifferences);
            var change = Assert.Single(changed.HardwareChanges);
            Assert.Equal("Chassis 1, slot 2", change.Location);
            Assert.Equal("Capture card", change.StoredHardware);
            Assert.Equal("Other capture card", change.CurrentHardware);
        }

        [Fact]
        public void ClassicFileComparedWithTheSameHardwareReportsNoDifference()
        {
            var current = ImportClassicFile();
            current.DeviceTree.Chassis.ForEach(chassis => chassis.Information = new BackplaneInformationModel { Name = "EX6 backplane" });

            Assert.False(new SnapshotComparer().CompareSnapshots(current, ImportClassicFile()).HasDifferences);
        }

        [Fact]
        public void ClassicFileRaisesNoDriverErrorItNeverRecorded()
        {
            var page = PagesTests.Validated(new SqxCardPageViewModel(ImportClassicFile().DeviceTree));

            Assert.DoesNotContain(ValidationRule.SqxInvalidDriverStatus, PagesTests.Alarms(page, page.AllSqxCards.Single().AlarmSource));
        }

        /// <summary>
        /// The classic file as LocalSnapshotsService opens it.
        /// </summary>
        private SystemDiagnostics ImportClassicFile()
        {
            var path = Path.Combine(_folder, "old.snp");
            File.WriteAllText(path, ClassicFile);
            return new ClassicSnapshotImporter().ImportFile(path).ToNewFormat(EmbeddedXmlHardwareInformationService.Create()).Snapshot;
        }

        private string ExportSnapshot(SystemDiagnosticsSnapshot snapshot, string name)
        {
            var path = Path.Combine(_folder, name);
            new SnapshotExporter().ExportFile(snapshot, path);
            return path;
        }

        private static string ToXml(SystemDiagnosticsSnapshot snapshot)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(SystemDiagnosticsSnapshot)).WriteObject(stream, snapshot);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// A machine with a chassis holding one card of each kind, an output, an input, raw files
        /// and the saved display of screen 0, made in the fr-FR culture.
        /// </summary>
        private static SystemDiagnosticsSnapshot CreateSnapshot()
        {
            var chassis = new ChassisDiagnostics { Index = 0, Name = "Chassis 1", Information = new BackplaneInformationModel { Name = "EX6 backplane", SlotCount = 6 }, LeftFanSpeed = 1200 };
            var diagnostics = new SystemDiagnostics
            {
                VideoWall = new SystemVideoWallDiagnostics { DesktopSnapshot = new byte[] { 9 }, VideoWallSize = new Rectangle(0, 0, 3840, 1080), GenlockEntries = new List<GenlockEntry>() },
                Software = new SystemSoftwareDiagnostics { OperatingSystem = new SystemSoftwareDiagnostics.OperatingSystemDiagnostics { Name = "Windows", Version = new Version(10, 0) } },
                Hardware = new SystemHardwareDiagnostics { Machine = new SystemHardwareDiagnostics.MachineDiagnostics { ComputerName = "WALL-1" } },
                DeviceTree = new SystemDeviceTreeDiagnostics { Chassis = { chassis } },
                EventLogs = new Dictionary<string, List<SystemDiagnostics.EventLogEntry>>()
            };
            diagnostics.DeviceTree.Cards.Add(new GraphicsCardDiagnostics
            {
                CardName = "Graphics card", Chassis = chassis, SlotIndex = 1, Temperature = 41.5f,
                Outputs = { new OutputDiagnostics { Index = 0, ScreenIndex = 0, DesktopRectangle = new Rectangle(0, 0, 1920, 1080), Diagnostics = new DisplayPortOutputPortDiagnostics { LinkCount = 4 } } }
            });
            diagnostics.DeviceTree.Cards.Add(new CaptureCardDiagnostics
            {
                CardName = "Capture card", Chassis = chassis, SlotIndex = 2,
                Inputs = { new InputDiagnostics { Index = 0, CaptureChannels = new List<CaptureChannelDiagnostics> { new CaptureChannelDiagnostics { FrameRate = 60 } } } }
            });
            diagnostics.DeviceTree.Cards.Add(new SqxCardDiagnostics
            {
                CardName = "SQX card", Chassis = chassis, SlotIndex = 3,
                PortDiagnostics = new[] { new SqxNetworkPortDiagnostics { Type = "DHCP", Address = System.Net.IPAddress.Parse("10.0.0.2") }, new SqxNetworkPortDiagnostics() }
            });
            diagnostics.RawFiles.Add("DiagToolDump.zip", new byte[] { 1, 2, 3 });

            using (var manager = new DisplayConnectionManager())
            using (var display = manager.ConnectToDisplay("Dummy", "Host=127.0.0.1;Port=1000"))
            {
                diagnostics.VideoWall.DisplayDetails[0] = SavedDisplay.FromDisplay(display);
            }

            var culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
            try
            {
                return new SystemDiagnosticsSnapshot
                {
                    MetaData = new SystemDiagnosticsSnapshot.SnapshotMetadata("Diagnostic Suite v1.8.0.54938", new DateTime(2024, 2, 1, 3, 4, 5)),
                    Snapshot = diagnostics
                };
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
