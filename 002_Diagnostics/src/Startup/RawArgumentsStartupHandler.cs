using System;
using System.IO;
using MahApps.Metro.Controls.Dialogs;
using Diagnostics.Services.Implementations;
using Diagnostics.Views;
using Diagnostics.Shared.Alarms;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that can process the raw arguments as passed in on the command line.
    /// </summary>
    public sealed class RawArgumentsStartupHandler : IStartupHandler
    {
        private readonly String[] _options;

        public RawArgumentsStartupHandler(String[] options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Launch the application, using the specified raw command line arguments, and map
        /// them to appropriate action for startup.
        /// </summary>
        /// <returns>False, as the shown window keeps the application running</returns>
        public Boolean Startup()
        {
            // The arguments are rejoined with single spaces so a file path split at its spaces by
            // the shell is rebuilt; a run of spaces in the original path would not be restored.
            var path = String.Join(" ", _options);

            // workaround for launching snp and snpx files by double clicking them
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                // The extension match ignores case, so ".SNP" or ".Snpx" opens the file too.
                if (String.Equals(Path.GetExtension(path), ".snp", StringComparison.OrdinalIgnoreCase))
                {
                    var hardwareInformationService = EmbeddedXmlHardwareInformationService.Create();
                    var snapshotsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\snapshots\");
                    // A classic snapshot gets no live service for local snapshots (null), and
                    // reads the file through the hardware information service.
                    var window = new MainWindow(null, DiskSettingsService.Create(), new LocalSnapshotsService(snapshotsDir, null, hardwareInformationService), new ClassicSnapshotDiagnosticsService(hardwareInformationService, Version.Parse("1.8.0.54938"), path), new DialogService(DialogCoordinator.Instance), hardwareInformationService, new AlarmService());
                    window.Show();
                    // Returning false here and in the other window-opening handlers marks that the
                    // window now owns the application's lifetime.
                    return false;
                }
                else if (String.Equals(Path.GetExtension(path), ".snpx", StringComparison.OrdinalIgnoreCase))
                {
                    var hardwareInformationService = EmbeddedXmlHardwareInformationService.Create();
                    var snapshotsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\snapshots\");
                    var window = new MainWindow(null, DiskSettingsService.Create(), new LocalSnapshotsService(snapshotsDir, null, hardwareInformationService), new SnapshotDiagnosticsService(Version.Parse("1.8.0.54938"), path), new DialogService(DialogCoordinator.Instance), hardwareInformationService, new AlarmService());
                    window.Show();
                    return false;
                }
            }

            // Anything that is not an existing .snp or .snpx file, including empty arguments,
            // starts normally with safe mode off.
            var normalStartupHandler = new NormalStartupHandler(new StandardOptions { SafeMode = false });
            return normalStartupHandler.Startup();
        }
    }
}
