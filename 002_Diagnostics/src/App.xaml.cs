using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Diagnostics.Startup;

namespace Diagnostics
{
    /// <summary>
    /// The diagnostics application: runs the startup mode that the command line chooses.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// The trace log, which the error page's "See the log" points to.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DiagnosticSuite\Diagnostics.log");

        /// <summary>
        /// Gets the running application.
        /// </summary>
        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        /// <summary>
        /// Gets the main window, or null while it is another window (such as the back-panel printer).
        /// </summary>
        public new Views.MainWindow MainWindow
        {
            get { return base.MainWindow as Views.MainWindow; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            Trace.Listeners.Add(new TextWriterTraceListener(LogFile));
            Trace.AutoFlush = true;
            Trace.WriteLine($"{DateTime.Now:O} Diagnostics started with \"{String.Join(" ", e.Args)}\"");
            DispatcherUnhandledException += (sender, args) =>
            {
                Trace.WriteLine(args.Exception);
                // A mode without the main window (print, dump, a failed start) has no error page: show the failure and exit.
                if (MainWindow == null)
                {
                    args.Handled = true;
                    MessageBox.Show(args.Exception.Message, "Diagnostics", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown(1);
                }
            };

            // True means the chosen mode has done its job; otherwise its window keeps the application running.
            if (StartupCommandLine.Run(e.Args))
            {
                Shutdown();
            }
        }
    }
}
