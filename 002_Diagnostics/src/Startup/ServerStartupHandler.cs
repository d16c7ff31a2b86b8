using System;
using System.IO;
using System.ServiceModel;
using MahApps.Metro.Controls.Dialogs;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Alarms.Sinks;
using Diagnostics.Services.Implementations;
using Diagnostics.Views;
using WcfDisplay = DisplayInfo.Wcf.RemoteDisplayConnectionManager;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will launch as a server, on the localhost
    /// and on the given port.
    /// </summary>
    public sealed class ServerStartupHandler : IStartupHandler
    {
        private readonly ServerOptions _options;

        public ServerStartupHandler(ServerOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Execute server startup mode, launching a remote service, which will monitor
        /// the given port for incoming diagnostic requests from clients.
        /// </summary>
        /// <returns>False, as the shown window keeps the application running</returns>
        public Boolean Startup()
        {
            var settingsService = DiskSettingsService.Create();
            var hardwareInformationService = EmbeddedXmlHardwareInformationService.Create();
            // The factory is called on demand, so a named-pipe connection to the display manager
            // is only made when the live service asks for one.
            var liveDiagnosticsService = new LiveDiagnosticsService(settingsService, hardwareInformationService, () => new WcfDisplay(new EndpointAddress(@"net.pipe://localhost/DDCT/DisplayConnectionManager"), new NetNamedPipeBinding()), Version.Parse("1.8.0.54938"));
            var snapshotsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\snapshots\");
            // The same live service backs both the local snapshot store and the served endpoint,
            // so remote clients and local snapshots see the same data.
            var window = new MainWindow(_options.Page, settingsService, new LocalSnapshotsService(snapshotsDir, liveDiagnosticsService, hardwareInformationService), new ServerDiagnosticsService(_options.Host, _options.Port, liveDiagnosticsService), new DialogService(DialogCoordinator.Instance), hardwareInformationService, new AlarmService(new WcfAlarmSink(new Uri(@"net.pipe://localhost/DiagnosticSuite"), new NetNamedPipeBinding())));

            // show window and then minimise it to setup window handle
            window.Show();
            // The window must be shown once to get a native handle before it is minimised;
            // minimising it before showing would leave it without one.
            window.WindowState = System.Windows.WindowState.Minimized;

            return false;
        }
    }
}
