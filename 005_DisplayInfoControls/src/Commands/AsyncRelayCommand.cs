using System;
using System.Threading;
using System.Threading.Tasks;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Generic async command implementation with generic strongly typed function input for the executing logic and validation.
    /// </summary>
    /// <typeparam name="TParameter">The type of the command's execution parameter.</typeparam>
    /// <typeparam name="TResult">The type of command result.</typeparam>
    public sealed class AsyncRelayCommand<TParameter, TResult> : AsyncCommand<TParameter, TResult>
    {
        #region Private fields
        /// <summary>
        /// The action (function) to execute when this AsyncRelayCommand is called.
        /// </summary>
        private readonly Func<CancellationToken, TParameter, Task<TResult>> _executeAsyncFunc;

        /// <summary>
        /// The evaluator to determine if this AsyncRelayCommand may execute.
        /// </summary>
        private readonly Func<TParameter, bool> _canExecuteFunc;
        #endregion

        #region Constructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="executeAsyncFunc">The function to execute when this AsyncRelayCommand is called.</param>
        /// <param name="canExecuteFunc">The evaluator to determine if this AsyncRelayCommand may be executed. An AlwaysTrue evaluator will be used if none is provided.</param>
        /// <exception cref="System.ArgumentNullException">executeAsyncFunc</exception>
        public AsyncRelayCommand(Func<CancellationToken, TParameter, Task<TResult>> executeAsyncFunc, Func<TParameter, bool> canExecuteFunc = null)
        {
            // Only the execute function is required. A null canExecuteFunc means that
            // base.CanExecute alone decides.
            if (executeAsyncFunc == null)
                throw new ArgumentNullException("executeAsyncFunc");

            _executeAsyncFunc = executeAsyncFunc;
            _canExecuteFunc = canExecuteFunc;
        }
        #endregion

        #region Public methods
        /// <inheritdoc />
        public override Task<TResult> ExecuteAsync(CancellationToken cancellationToken, TParameter param)
        {
            return _executeAsyncFunc(cancellationToken, param);
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            // The is-test and default(TParameter) fallback mirror the ones in ExecuteAsync, so
            // CanExecute judges the same argument that execution would receive.
            if (_canExecuteFunc == null)
                return base.CanExecute(parameter);

            if (parameter is TParameter)
                return base.CanExecute(parameter) && _canExecuteFunc((TParameter)parameter);

            return base.CanExecute(parameter) && _canExecuteFunc(default(TParameter));
        }
        #endregion
    }
}
