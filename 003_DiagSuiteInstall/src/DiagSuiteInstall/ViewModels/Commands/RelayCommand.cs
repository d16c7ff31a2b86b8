using System;
using System.Windows.Input;

namespace DiagSuiteInstall.ViewModels.Commands
{
	/// <summary>
	/// Command used to bind a UI action to a VM execute method.
	/// </summary>
	public class RelayCommand : ICommand
	{
		#region Fields

		// executable method.
		private readonly Action<object> _methodToExecute;

		// delegate to check if method can be executed.
		private readonly Func<object, bool> _canExecuteEvaluator;

		#endregion

		#region Events

		/// <summary>
		/// Occurs when changes occur that affect whether or not the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// Handlers attach to WPF's global RequerySuggested, so CanExecute is re-queried on
			// input events and on InvalidateRequerySuggested rather than per command.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayCommand"/> class.
		/// </summary>
		/// <param name="methodToExecute">The method to execute.</param>
		/// <param name="canExecuteEvaluator">The can execute evaluator.</param>
		public RelayCommand(Action<object> methodToExecute, Func<object, bool> canExecuteEvaluator = null)
		{
			_methodToExecute = methodToExecute;
			_canExecuteEvaluator = canExecuteEvaluator;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Determines whether [can execute] [the specified parameter].
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.
		/// </returns>
		public bool CanExecute(object parameter)
		{
			// Without an evaluator the command is always enabled; the parameter is passed through
			// unchanged.
			return _canExecuteEvaluator == null || _canExecuteEvaluator.Invoke(parameter);
		}

		/// <summary>
		/// Executes the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public void Execute(object parameter)
		{
			_methodToExecute.Invoke(parameter);
		}

		/// <summary>
		/// Raises the can execute changed event.
		/// </summary>
		public void RaiseCanExecuteChangedEvent()
		{
			// This re-queries every command in the application, not just this one.
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion
	}
}
