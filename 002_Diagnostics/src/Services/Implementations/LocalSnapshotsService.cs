/*
 * Keeps diagnostics snapshots as files in one directory. A new snapshot is exported as ".snpx" and
 * named from its creation time. Listing returns a descriptor for every file in the directory.
 * Loading picks an importer by file extension and converts classic files with the hardware
 * information service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Diagnostics.Model;
using Diagnostics.Model.Classic.Importer;
using Diagnostics.Model.Exporter;
using Diagnostics.Model.Importer;
using Diagnostics.Model.Snapshots;
using Diagnostics.Shared.Services;

namespace Diagnostics.Services.Implementations
{
    public sealed class LocalSnapshotsService : ISnapshotsService
    {
        /// <summary>
        /// The constructor creates this directory if it does not exist.
        /// </summary>
        private readonly string _snapshotsDir;

        /// <summary>
        /// May be null; only StoreCurrentSnapshot needs it and checks for it.
        /// </summary>
        private readonly IDiagnosticsService _diagnosticsService;

        private readonly IHardwareInformationService _hardwareInformationService;

        /// <summary>
        /// Day, month, year, then the time down to seven fractional second digits, with hyphens and
        /// an underscore as separators so the result can be used in a file name.
        /// </summary>
        private static readonly string SnapshotFileDateFormat = "dd-MM-yyyy_HH-mm-ss-fffffff";

        public LocalSnapshotsService(string snapshotsDir, IDiagnosticsService diagnosticsService, IHardwareInformationService hardwareInformationService)
        {
            if (string.IsNullOrEmpty(snapshotsDir)) throw new ArgumentNullException("snapshotsDir");
            if (hardwareInformationService == null) throw new ArgumentNullException("hardwareInformationService");

            if (!Directory.Exists(snapshotsDir))
            {
                Directory.CreateDirectory(snapshotsDir);
            }

            _snapshotsDir = snapshotsDir;
            _diagnosticsService = diagnosticsService;
            _hardwareInformationService = hardwareInformationService;
        }

        public void StoreCurrentSnapshot()
        {
            if (_diagnosticsService == null)
            {
                throw new InvalidOperationException("Cannot store the current snapshot because the diagnostics service is not available");
            }

            var snapshot = _diagnosticsService.GetDiagnosticsSnapshot();
            var filename = Path.Combine(_snapshotsDir, "Snapshot_" + snapshot.MetaData.CreationTime.ToString(SnapshotFileDateFormat) + ".snpx");

            var exporter = new SnapshotExporter();
            exporter.ExportFile(snapshot, filename);
        }

        public List<SnapshotDescriptor> GetSnapshotDescriptions()
        {
            List<SnapshotDescriptor> descriptions = new List<SnapshotDescriptor>();

            var dirInfo = new DirectoryInfo(_snapshotsDir);
            // Every file in the directory is listed, including ones GetSnapshot cannot read. The
            // order is whatever GetFiles returns, and the time shown is the file-system creation
            // time, not the snapshot metadata.
            foreach (var file in dirInfo.GetFiles())
            {
                descriptions.Add(new SnapshotDescriptor(file.FullName, file.CreationTime));
            }

            return descriptions;
        }

        public Diagnostics.Model.SystemDiagnosticsSnapshot GetSnapshot(SnapshotDescriptor descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException("descriptor");

            // The extension check ignores case, so ".SNPX" is opened too.
            if (descriptor.FileName.EndsWith(".snp", StringComparison.OrdinalIgnoreCase))
            {
                // ".snpx" names do not end with ".snp", so the two branches never overlap. Classic
                // files are converted to the new model using the hardware information service.
                var importer = new ClassicSnapshotImporter();
                return importer.ImportFile(descriptor.FileName).ToNewFormat(_hardwareInformationService);
            }
            else if (descriptor.FileName.EndsWith(".snpx", StringComparison.OrdinalIgnoreCase))
            {
                var importer = new SnapshotImporter();
                return importer.ImportFile(descriptor.FileName);
            }

            // Any other extension is rejected here instead of being guessed.
            throw new InvalidOperationException("Unknown snapshot file type");
        }

        public void DeleteSnapshot(SnapshotDescriptor descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException("descriptor");

            // A file that is already gone is ignored, so deleting it twice does not throw.
            if (File.Exists(descriptor.FileName))
            {
                File.Delete(descriptor.FileName);
            }
        }
    }
}
