using System.Threading;
using System.Threading.Tasks;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Base class for <see cref="BaseCommand"/> implementations that support async operations and return strongly-typed results.
    /// </summary>
    /// <typeparam name="TParameter">The type of the command's execution parameter.</typeparam>
    /// <typeparam name="TResult">The type of command result.</typeparam>
    public abstract class AsyncCommand<TParameter, TResult> : AsyncCommand<TResult>
    {
        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="param">The associated parameter, if any.</param>
        /// <returns>A <see cref="Task{TResult}" /> representing the outcome of the operation.</returns>
        public abstract Task<TResult> ExecuteAsync(CancellationToken cancellationToken, TParameter param);

        #region Private / protected
        /// <inheritdoc />
        public sealed override Task<TResult> ExecuteAsync(CancellationToken cancellationToken, object param)
        {
            // A parameter that is not a TParameter, including null, is silently replaced by
            // default(TParameter) rather than rejected. For example, a string passed to an int
            // command runs with 0.
            return param is TParameter ? ExecuteAsync(cancellationToken, (TParameter)param) : ExecuteAsync(cancellationToken, default(TParameter));
        }
        #endregion
    }
}
