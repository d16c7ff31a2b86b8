using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DisplayInfo.Utilities;

namespace Diagnostics.Providers
{
    /// <summary>
    /// Provides the program's log files (*.log in %APPDATA%\DiagnosticSuite, beside its snapshots
    /// folder) by file name.
    /// </summary>
    public sealed class LogFileProvider : BaseDisposable
    {
        public IEnumerable<KeyValuePair<string, byte[]>> ProvideDiagnostics()
        {
            ThrowIfDisposed();

            var folder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DiagnosticSuite"));
            if (!folder.Exists)
                return Enumerable.Empty<KeyValuePair<string, byte[]>>();

            return folder.GetFiles("*.log").Select(file => new KeyValuePair<string, byte[]>(file.Name, ReadShared(file.FullName))).ToList();
        }

        /// <summary>
        /// Reads a file that a running program may still be writing.
        /// </summary>
        private static byte[] ReadShared(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var content = new MemoryStream())
            {
                file.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
