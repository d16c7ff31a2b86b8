using System.Threading.Tasks;
using System.Windows.Input;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc cref="BaseCommand"/>
    /// <summary>
    /// Base class for async commands. Can be inherited if it's desirable to separate the asynchronous behavior from the synchronous behavior of the command.
    /// </summary>
    public abstract class AsyncCommandBase : BaseCommand, IAsyncCommand, ICommand
    {
        /// <inheritdoc />
        public abstract Task ExecuteAsync(object parameter);

        /// <inheritdoc cref="BaseCommand.Execute(object)"/>
        /// <summary>
        /// Executes an async operation is a "fire-and-forget" manner.
        /// </summary>
        public override async void Execute(object parameter)
        {
            // Being async void, an exception from the awaited task is rethrown on the captured
            // context, normally the UI dispatcher, and the caller cannot observe it.
            await ExecuteAsync(parameter);
        }
    }
}
