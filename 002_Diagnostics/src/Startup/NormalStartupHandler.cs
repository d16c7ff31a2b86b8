using System;
using System.IO;
using System.ServiceModel;
using MahApps.Metro.Controls.Dialogs;
using Diagnostics.Shared.Alarms;
using Diagnostics.Services.Implementations;
using Diagnostics.Views;
using WcfDisplay = DisplayInfo.Wcf.RemoteDisplayConnectionManager;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will launch the main window on the live diagnostics
    /// of this machine.
    /// </summary>
    public sealed class NormalStartupHandler : IStartupHandler
    {
        private readonly StandardOptions _options;

        public NormalStartupHandler(StandardOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Execute normal startup mode, launching a main window on the live diagnostics of this machine.
        /// </summary>
        /// <returns>False, as the shown window keeps the application running</returns>
        public Boolean Startup()
        {
            var settingsService = DiskSettingsService.Create();
            var hardwareInformationService = EmbeddedXmlHardwareInformationService.Create();
            var liveDiagnosticsService = new LiveDiagnosticsService(settingsService, hardwareInformationService, () => new WcfDisplay(new EndpointAddress(@"net.pipe://localhost/DDCT/DisplayConnectionManager"), new NetNamedPipeBinding()), Version.Parse("1.8.0.54938"));
            var snapshotsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\snapshots\");
            var window = new MainWindow(null, settingsService, new LocalSnapshotsService(snapshotsDir, liveDiagnosticsService, hardwareInformationService), liveDiagnosticsService, new DialogService(DialogCoordinator.Instance), hardwareInformationService, new AlarmService());
            window.Show();

            return false;
        }
    }
}
