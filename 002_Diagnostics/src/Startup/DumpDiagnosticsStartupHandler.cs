using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Diagnostics.Services.Implementations;
using Diagnostics.Model;
using Diagnostics.Model.Classic.Importer;
using Diagnostics.Model.Classic.Snapshots;
using Diagnostics.Model.Importer;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will dump the contents of a snapshot file
    /// to a folder next to it, and then open that folder.
    /// </summary>
    public sealed class DumpDiagnosticsStartupHandler : IStartupHandler
    {
        private readonly DumpOptions _options;

        public DumpDiagnosticsStartupHandler(DumpOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Dump the contents of a snapshot file and automatically browse.
        /// </summary>
        /// <returns>True, as the job is done and the application should exit</returns>
        public Boolean Startup()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select a snapshot to dump contents",
                Filter = "Snapshot Files (*.snp, *.snpx)|*.snp;*.snpx|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = dialog.FileName;

                // load the file as per its extension
                SystemDiagnostics systemDiagnostics;
                // Classic snapshots are converted to the new format first so that both kinds
                // expose the same raw files.
                if (String.Equals(Path.GetExtension(filePath), ".snp", StringComparison.OrdinalIgnoreCase))
                {
                    systemDiagnostics = new ClassicSnapshotImporter().ImportFile(filePath).ToNewFormat(EmbeddedXmlHardwareInformationService.Create()).Snapshot;
                }
                else if (String.Equals(Path.GetExtension(filePath), ".snpx", StringComparison.OrdinalIgnoreCase))
                {
                    systemDiagnostics = new SnapshotImporter().ImportFile(filePath).Snapshot;
                }
                else
                {
                    // The "All Files" filter lets any extension through, and this rejects it
                    // before anything is written.
                    throw new InvalidOperationException("Unable to determine type of snapshot file");
                }

                // create the directory and dump all our internal files to the disk
                var parentDirectoryPath = Path.GetDirectoryName(filePath);
                var childDirectoryName = Path.GetFileNameWithoutExtension(filePath);
                // The output folder is "<name>_contents" next to the snapshot; e.g. C:\a\b.snpx
                // dumps into C:\a\b_contents\. Existing files there are overwritten.
                var targetDirectory = Directory.CreateDirectory(Path.Combine(parentDirectoryPath, childDirectoryName + @"_contents\"));
                var targetRoot = targetDirectory.FullName;
                // The trailing separator keeps the prefix check below from accepting a sibling
                // such as "b_contents2".
                if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    targetRoot += Path.DirectorySeparatorChar;

                foreach (var file in systemDiagnostics.RawFiles)
                {
                    // only write entries whose resolved path stays within the target directory
                    var outputPath = Path.GetFullPath(Path.Combine(targetRoot, file.Key));
                    // Entries whose names resolve outside the folder, for example via "..", are
                    // skipped without any error.
                    if (!outputPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                        continue;

                    File.WriteAllBytes(outputPath, file.Value);
                }

                // The folder opens even when every entry was skipped.
                Process.Start(targetDirectory.FullName);
            }

            return true;
        }
    }
}
