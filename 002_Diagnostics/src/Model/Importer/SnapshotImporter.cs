using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace Diagnostics.Model.Importer
{
    /// <summary>
    /// Reads the .snpx files <see cref="Exporter.SnapshotExporter"/> writes.
    /// </summary>
    public sealed class SnapshotImporter
    {
        public SystemDiagnosticsSnapshot ImportFile(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

            using (var file = File.OpenRead(path))
            using (var zip = new GZipStream(file, CompressionMode.Decompress))
            {
                return (SystemDiagnosticsSnapshot)new DataContractSerializer(typeof(SystemDiagnosticsSnapshot)).ReadObject(zip);
            }
        }
    }
}
