using System;
using System.Windows;
using System.ServiceModel;
using Diagnostics.BackpanelPrinter.Views;
using Diagnostics.Services;
using Diagnostics.Services.Implementations;
using WcfDisplay = DisplayInfo.Wcf.RemoteDisplayConnectionManager;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will print the main window layout for the
    /// given system (either live or remote).
    /// </summary>
    public sealed class PrinterStartupHandler : IStartupHandler
    {
        private readonly PrintOptions _options;

        public PrinterStartupHandler(PrintOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Launch a BackpanelPrinterWindow directly, and print the back panel from it, provided
        /// we have an active connection to a diagnostic service (either live or remote if available).
        /// After printing, exit the application.
        /// </summary>
        /// <returns>True, as the job is done and the application should exit</returns>
        public Boolean Startup()
        {
            IDiagnosticsService diagnosticsService;

            // With no host given, diagnostics are read from this machine; otherwise they come from
            // the remote host on the given port.
            if (String.IsNullOrEmpty(_options.Host))
            {
                diagnosticsService = new LiveDiagnosticsService(DiskSettingsService.Create(), EmbeddedXmlHardwareInformationService.Create(), () => new WcfDisplay(new EndpointAddress(@"net.pipe://localhost/DDCT/DisplayConnectionManager"), new NetNamedPipeBinding()), Version.Parse("1.8.0.54938"));
            }
            else
            {
                diagnosticsService = new ClientDiagnosticsService(_options.Host, _options.Port);
            }

            // initialise our service and get the diagnostic data
            diagnosticsService.Initialise();
            // The window is placed 100 units below the bottom of the work area so that it is
            // rendered for printing but off screen.
            var window = new BackpanelPrinterWindow(diagnosticsService.GetDiagnostics()) { WindowState = WindowState.Normal, Top = SystemParameters.WorkArea.Bottom + 100, ShowInTaskbar = false };
            window.Show();

            // tell the window to update layout, because we aren't doing this sync,
            // without this the window will contain no child content and as such look blank
            window.UpdateLayout();
            // Printing needs the layout pass above; printing first would give a blank page.
            window.PrintBackPanel();
            window.Close();

            // make sure to dispose of everything
            diagnosticsService.Dispose();
            // True marks that printing is finished and nothing is left open.
            return true;
        }
    }
}
