using System.IO;
using System.Net;
using System.Windows.Threading;
using DiagSuiteInstall.Enums;
using DiagSuiteInstall.ViewModels;
using Xunit;

namespace DiagSuiteInstall.Tests
{
	public class MainWindowViewModelTests
	{
		[Fact]
		public void InstallCommandsWaitForTheLicenceAgreement()
		{
			var viewModel = new MainWindowViewModel(Dispatcher.CurrentDispatcher);
			Assert.Equal(Dns.GetHostName(), viewModel.ServerHost);
			Assert.Equal(8000, viewModel.ServerPort);
			Assert.False(viewModel.InstallAsViewerCommand.CanExecute(null));
			Assert.False(viewModel.InstallAsServerCommand.CanExecute(null));
			Assert.False(viewModel.StartServerInstallCommand.CanExecute(null));
			Assert.True(viewModel.UninstallCommand.CanExecute(null));
			Assert.True(viewModel.RepairViewerCommand.CanExecute(null));

			viewModel.IsLicenseAgreementChecked = true;
			Assert.True(viewModel.InstallAsViewerCommand.CanExecute(null));
			viewModel.InstallAsServerCommand.Execute(null);
			Assert.Equal(InstallGuiState.ShowingServerInstallOptions, viewModel.GuiState);
			Assert.True(viewModel.StartServerInstallCommand.CanExecute(null));

			// Repairing a server skips the licence page, so it accepts the licence itself.
			viewModel = new MainWindowViewModel(Dispatcher.CurrentDispatcher);
			viewModel.RepairServerCommand.Execute(null);
			Assert.Equal(InstallGuiState.ShowingServerInstallOptions, viewModel.GuiState);
			Assert.True(viewModel.StartServerInstallCommand.CanExecute(null));

			// The licence that the link opens.
			using (Stream licence = typeof(MainWindowViewModel).Assembly.GetManifestResourceStream("DiagSuiteInstall.Resources.License.rtf"))
				Assert.Contains(OemStrings.ApplicationCompanyLegal, new StreamReader(licence).ReadToEnd());
		}
	}
}
