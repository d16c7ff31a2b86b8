using System;
using System.IO;
using System.Xml.Serialization;

namespace Diagnostics.Model.Classic.Importer
{
    /// <summary>
    /// Reads classic .snp files.
    /// </summary>
    public sealed class ClassicSnapshotImporter
    {
        public ClassicDiagnosticsSnapshot ImportFile(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

            using (var file = File.OpenRead(path))
            {
                return (ClassicDiagnosticsSnapshot)new XmlSerializer(typeof(ClassicDiagnosticsSnapshot)).Deserialize(file);
            }
        }
    }
}
