using System.ComponentModel;
using System.Windows;
using DiagSuiteInstall.ViewModels;

namespace DiagSuiteInstall.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MainWindow"/> class.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			// The window's dispatcher lets the view model's background install task push progress
			// updates back onto the UI thread.
			DataContext = new MainWindowViewModel(Dispatcher);
		}

		/// <summary>
		/// Handles the window closing event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		private void OnClosing(object sender, CancelEventArgs e)
		{
			MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
			if (viewModel == null)
				return;

			// Closing is never cancelled here, even mid-install; only a finished run offers the
			// restart prompt.
			if (viewModel.IsFinished)
				viewModel.PromptToRestart();
		}
	}
}
