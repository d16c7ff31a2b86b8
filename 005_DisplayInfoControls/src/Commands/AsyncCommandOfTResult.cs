using System.Threading;
using System.Threading.Tasks;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Base class for async commands that return strongly-typed results and can be cancelled.
    /// </summary>
    /// <typeparam name="TResult">The type of command result.</typeparam>
    public abstract class AsyncCommand<TResult> : AsyncCommandBase
    {
        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="param">The associated parameter, if any.</param>
        /// <returns>A <see cref="Task{TResult}" /> representing the outcome of the operation.</returns>
        public abstract Task<TResult> ExecuteAsync(CancellationToken cancellationToken, object param);

        /// <inheritdoc />
        public override Task ExecuteAsync(object parameter)
        {
            return ExecuteAsync(CancellationToken.None, parameter);
        }
    }
}
