using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace Diagnostics.Model.Exporter
{
    /// <summary>
    /// Writes .snpx files: a GZip-compressed DataContractSerializer document of the snapshot.
    /// </summary>
    public sealed class SnapshotExporter
    {
        public void ExportFile(SystemDiagnosticsSnapshot snapshot, string path)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

            using (var file = File.Create(path))
            using (var zip = new GZipStream(file, CompressionMode.Compress))
            {
                new DataContractSerializer(typeof(SystemDiagnosticsSnapshot)).WriteObject(zip, snapshot);
            }
        }
    }
}
