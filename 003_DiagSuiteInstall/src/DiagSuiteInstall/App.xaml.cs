using System.Windows;
using DiagSuiteInstall.Views;

namespace DiagSuiteInstall
{
	/// <summary>
	/// The installer application.
	/// </summary>
	public partial class App
	{
		/// <summary>
		/// Opens the main window, which runs the installer.
		/// </summary>
		/// <param name="e">The startup event data.</param>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			new MainWindow().Show();
		}
	}
}
