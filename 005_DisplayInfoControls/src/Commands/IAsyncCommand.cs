using System.Threading.Tasks;
using System.Windows.Input;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Base class for non-generic async commands.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes this command asynchronously.
        /// </summary>
        Task ExecuteAsync(object parameter);
    }
}
