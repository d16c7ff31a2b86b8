using System;
using System.Windows.Input;

namespace DisplayInfo.Controls.Commands
{
    /// <summary>
    /// Serves as the base class for all command implementations used throughout an MVVM application.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        #region ICommand members
        /// <inheritdoc />
        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // The handlers go to the static CommandManager.RequerySuggested, which holds them
            // weakly. A subscriber must keep its own delegate alive, or it may be collected and
            // stop being notified.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc />
        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public abstract void Execute(object parameter);
        #endregion

        #region Public methods
        /// <summary>
        /// Raises <see cref="ICommand.CanExecuteChanged"/> so every command invoker
        /// can requery to check if the command can execute.
        /// </summary>
        /// <remarks>
        /// Note that this will trigger the execution of <see cref="ICommand.CanExecute(object)"/> once for each invoker.
        /// </remarks>
        public void RaiseCanExecuteChangedEvent()
        {
            // This invalidates every command through CommandManager, not just this one, and the
            // requery happens later on the dispatcher rather than synchronously.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }

    /// <summary>
    /// A <see cref="BaseCommand"/> implementation with a strongly-typed <see cref="ICommand"/> interface.
    /// </summary>
    /// <typeparam name="T">The parameter's type.</typeparam>
    public abstract class BaseCommand<T> : BaseCommand
    {
        #region Private fields
        private readonly bool _acceptsNull;
        #endregion

        #region Constructor
        /// <summary>
        /// The default constructor for <see cref="BaseCommand{T}"/>.
        /// </summary>
        /// <param name="acceptsNull">If this is <c>true</c>, <see cref="BaseCommand.CanExecute"/> and <see cref="BaseCommand.Execute"/>
        /// will not fail when the command parameter is <c>null</c>.</param>
        protected BaseCommand(bool acceptsNull = false)
        {
            _acceptsNull = acceptsNull;
        }
        #endregion

        #region Public methods
        /// <inheritdoc />
        public sealed override bool CanExecute(object parameter)
        {
            // A null parameter is passed on as default(T) when accepted.
            if (parameter == null)
                return _acceptsNull && CanExecute(default(T));
            // A non-null value of the wrong type always gives false. The typed overload only sees
            // a successfully cast T.
            return parameter is T && CanExecute((T)parameter);
        }

        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        public virtual bool CanExecute(T parameter)
        {
            return true;
        }

        /// <inheritdoc />
        public sealed override void Execute(object parameter)
        {
            // This mirrors CanExecute. Wrongly typed (or unaccepted null) parameters are ignored
            // without running anything and without raising an error.
            if (parameter == null)
            {
                if (_acceptsNull)
                    Execute(default(T));
                return;
            }
            if (parameter is T)
                Execute((T)parameter);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public abstract void Execute(T parameter);
        #endregion
    }
}
