using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Diagnostics.Model.Exporter
{
    /// <summary>
    /// Builds the diagnostic-tool zip of a full diagnostic snapshot: the DirectX diagnostic report
    /// and, on request, the machine's memory dump and its recent minidumps.
    /// </summary>
    public sealed class DiagToolExporter
    {
        /// <summary>
        /// How old a minidump may be to count as recent.
        /// </summary>
        private static readonly TimeSpan RecentMiniDumpAge = TimeSpan.FromDays(30);

        /// <summary>
        /// How long the diagnostic tool may take to write its report.
        /// </summary>
        private static readonly TimeSpan DiagToolTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Gets the zip; it holds whatever of its contents this machine has.
        /// </summary>
        public byte[] GetDiagToolZip(bool includeMemoryDump, bool includeRecentMiniDumps)
        {
            var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            using (var zipContent = new MemoryStream())
            {
                using (var zip = new ZipArchive(zipContent, ZipArchiveMode.Create, true))
                {
                    // Without a Windows folder (not Windows) there is nothing to gather.
                    if (windowsFolder.Length > 0)
                    {
                        AddDiagToolReport(zip, windowsFolder);

                        if (includeMemoryDump)
                            AddFile(zip, Path.Combine(windowsFolder, "MEMORY.DMP"), "MEMORY.DMP");

                        var miniDumps = new DirectoryInfo(Path.Combine(windowsFolder, "Minidump"));
                        if (includeRecentMiniDumps && miniDumps.Exists)
                        {
                            try
                            {
                                foreach (var miniDump in miniDumps.GetFiles("*.dmp").Where(file => DateTime.Now - file.LastWriteTime <= RecentMiniDumpAge))
                                    AddFile(zip, miniDump.FullName, "Minidump/" + miniDump.Name);
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                Trace.WriteLine($"The minidumps could not be listed: {ex.Message}");
                            }
                        }
                    }
                }

                return zipContent.ToArray();
            }
        }

        /// <summary>
        /// Runs the DirectX diagnostic tool for its text report; a machine without it gives none.
        /// </summary>
        private static void AddDiagToolReport(ZipArchive zip, string windowsFolder)
        {
            var reportFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                using (var diagTool = Process.Start(new ProcessStartInfo(Path.Combine(windowsFolder, "System32", "dxdiag.exe"), $"/whql:off /t \"{reportFile}\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    if (!diagTool.WaitForExit((int)DiagToolTimeout.TotalMilliseconds))
                        diagTool.Kill();
                }

                AddFile(zip, reportFile, "DxDiag.txt");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"The diagnostic tool could not be run: {ex.Message}");
            }
            finally
            {
                File.Delete(reportFile);
            }
        }

        /// <summary>
        /// Adds a file; one that is absent, or that this user may not read (the dumps are kept for
        /// administrators), is left out.
        /// </summary>
        private static void AddFile(ZipArchive zip, string path, string entryName)
        {
            if (!File.Exists(path))
                return;

            try
            {
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var entry = zip.CreateEntry(entryName).Open())
                {
                    file.CopyTo(entry);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine($"{path} could not be read: {ex.Message}");
            }
        }
    }
}
