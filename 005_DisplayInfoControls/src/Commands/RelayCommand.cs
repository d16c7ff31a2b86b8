using System;

namespace DisplayInfo.Controls.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Generic command implementation with object as command parameter.
    /// </summary>
    public sealed class RelayCommand : BaseCommand
    {
        #region Private fields
        /// <summary>
        /// The action (function) to execute when this <see cref="RelayCommand"/> is called.
        /// </summary>
        private readonly Action<object> _methodToExecute;

        /// <summary>
        /// The evaluator to determine if this <see cref="RelayCommand"/> may be executed.
        /// </summary>
        private readonly Func<object, bool> _canExecuteEvaluator;
        #endregion

        #region Constructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="methodToExecute">The function to execute when this <see cref="RelayCommand"/> is called.</param>
        /// <param name="canExecuteEvaluator">The evaluator to determine if this <see cref="RelayCommand"/> may be executed.
        /// An AlwaysTrue evaluator will be used if none is provided.</param>
        public RelayCommand(Action<object> methodToExecute, Func<object, bool> canExecuteEvaluator = null)
        {
            // Unlike AsyncRelayCommand, a null action is not checked here and only fails when
            // Execute is invoked.
            _methodToExecute = methodToExecute;
            _canExecuteEvaluator = canExecuteEvaluator;
        }
        #endregion

        #region Public methods
        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            // A null evaluator means the command can always execute.
            return _canExecuteEvaluator == null || _canExecuteEvaluator.Invoke(parameter);
        }

        /// <inheritdoc />
        public override void Execute(object parameter)
        {
            _methodToExecute.Invoke(parameter);
        }
        #endregion
    }

    /// <inheritdoc />
    /// <summary>
    /// Generic command implementation with generic strongly typed function input for the executing
    /// logic and the validation if the command can be executed.
    /// </summary>
    /// <typeparam name="T">The type of the command's execution parameter.</typeparam>
    public sealed class RelayCommand<T> : BaseCommand<T>
    {
        #region Private fields
        /// <summary>
        /// The action (function) to execute when this <see cref="RelayCommand"/> is called.
        /// </summary>
        private readonly Action<T> _methodToExecute;

        /// <summary>
        /// The evaluator to determine if this <see cref="RelayCommand"/> may be executed.
        /// </summary>
        private readonly Func<T, bool> _canExecuteEvaluator;
        #endregion

        #region Constructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="methodToExecute">The function to execute when this <see cref="RelayCommand"/> is called.</param>
        /// <param name="canExecuteEvaluator">The evaluator to determine if this <see cref="RelayCommand"/> may be executed.
        /// An <c>AlwaysTrue</c> evaluator will be used if none is provided.</param>
        /// <param name="acceptsNull">If this is <c>true</c>, <see cref="BaseCommand.CanExecute"/> and <see cref="BaseCommand.Execute"/>
        /// will not fail when the command parameter is <c>null</c>.</param>
        public RelayCommand(Action<T> methodToExecute, Func<T, bool> canExecuteEvaluator = null, bool acceptsNull = false)
            : base(acceptsNull)
        {
            // A null methodToExecute is accepted here and only throws when a valid parameter
            // reaches Execute.
            _methodToExecute = methodToExecute;
            _canExecuteEvaluator = canExecuteEvaluator;
        }
        #endregion

        #region Public methods
        /// <inheritdoc />
        public override bool CanExecute(T parameter)
        {
            return _canExecuteEvaluator == null || _canExecuteEvaluator.Invoke(parameter);
        }

        /// <inheritdoc />
        public override void Execute(T parameter)
        {
            _methodToExecute.Invoke(parameter);
        }
        #endregion
    }
}
