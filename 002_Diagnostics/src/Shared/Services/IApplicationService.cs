using System.Windows.Threading;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// The application window as the view models see it.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>
        /// Gets the dispatcher of the user interface thread.
        /// </summary>
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// Gets whether the system blueprint is shown.
        /// </summary>
        bool IsSystemBlueprintVisible { get; }
    }
}
