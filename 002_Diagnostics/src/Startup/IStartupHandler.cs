using System;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Defines a way of starting the application, chosen from the command line.
    /// </summary>
    public interface IStartupHandler
    {
        /// <summary>
        /// Runs this startup mode.
        /// </summary>
        /// <returns>True if the job is done and the application should exit, false if a window now keeps it running</returns>
        Boolean Startup();
    }
}
