using System;
using System.Diagnostics;
using Diagnostics.Inspectors.Pci;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a startup handler that will perform a setup operation, called when
    /// the application is installed.
    /// </summary>
    public sealed class SetupStartupHandler : IStartupHandler
    {
        private readonly SetupOptions _options;

        public SetupStartupHandler(SetupOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _options = options;
        }

        /// <summary>
        /// Execute our setup process. This is triggered post installation in order to intialise
        /// things required on first run.
        /// </summary>
        /// <returns>True, as the job is done and the application should exit</returns>
        public Boolean Startup()
        {
            // Setup must not fail installation, so any error from PCI inspection is only traced
            // and startup still returns true.
            try
            {
                var inspector = new PciInspector();
                // Enumerating every entry forces the inspector to do its first-run detection now
                // rather than on the first real launch.
                Trace.WriteLine($"Initialised PCI inspector service, and found {inspector.GetAllEntries().Count} total nodes");
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Failed to initialise PCI inspector service due to exception");
                Trace.WriteLine(exception);
            }

            return true;
        }
    }
}
