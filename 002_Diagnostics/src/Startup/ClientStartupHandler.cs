using System;
using System.IO;
using System.ServiceModel;
using MahApps.Metro.Controls.Dialogs;
using DisplayInfo;
using Diagnostics.Views;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Alarms;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will launch as a client, to a remote host
    /// on the given port.
    /// </summary>
    public sealed class ClientStartupHandler : IStartupHandler
    {
        private readonly ClientOptions _options;

        public ClientStartupHandler(ClientOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Execute client startup mode, launching a main window, which will be connected
        /// to the specified remote host.
        /// </summary>
        /// <returns>False, as the shown window keeps the application running</returns>
        public Boolean Startup()
        {
            var hardwareInformationService = EmbeddedXmlHardwareInformationService.Create();
            var snapshotsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\snapshots\");
            // The snapshot store has no live service, so snapshots taken in this mode can only
            // come from the remote host.
            var window  = new MainWindow(_options.Page ,DiskSettingsService.Create(), new LocalSnapshotsService(snapshotsDir, null, hardwareInformationService), new ClientDiagnosticsService(_options.Host, _options.Port), new DialogService(DialogCoordinator.Instance), hardwareInformationService, new AlarmService());
            window.Show();

            // The shown window keeps the application running; false tells the caller not to stay
            // for any other reason.
            return false;
        }
    }
}
