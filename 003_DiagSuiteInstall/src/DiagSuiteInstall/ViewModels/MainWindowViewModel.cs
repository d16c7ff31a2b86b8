using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using DiagSuiteInstall.Enums;
using DiagSuiteInstall.Model;
using DiagSuiteInstall.ViewModels.Commands;

// ReSharper disable ExplicitCallerInfoArgument

namespace DiagSuiteInstall.ViewModels
{
	/// <summary>
	/// View Model class for the main window.
	/// </summary>
	public class MainWindowViewModel : BaseViewModel
	{
		#region Class Fields


		private readonly Dispatcher _dispatcher;
		private InstallGuiState _guiState;
		private bool _isLicenseAgreementChecked;
		private RelayCommand _userActionButtonCommand;
		private bool _isCancelling;
		private string _userActionButtonText;
		private string _serverHost;
		private int _serverPort;
		private string _progressMessage;
		private float _overallProgress;
		private bool _overallProgressIsIndeterminate;
		private float _stepProgress;
		private bool _stepProgressIsIndeterminate;
		private bool _isRestarting;


		#endregion


		public MainWindowViewModel(Dispatcher disp)
		{
			_dispatcher = disp;
			CreateCommands();
			SetDefaultProperties();
		}


		#region Actions On Data Commands


		/// <summary>
		/// Gets the go back to the start command.
		/// </summary>
		/// <value>
		/// The go back to the start command.
		/// </value>
		public RelayCommand BackToStartCommand { get; private set; }

		/// <summary>
		/// Gets the install as viewer command.
		/// </summary>
		/// <value>
		/// The install as viewer command.
		/// </value>
		public RelayCommand InstallAsViewerCommand { get; private set; }

		/// <summary>
		/// Gets the install as server command.
		/// </summary>
		/// <value>
		/// The install as server command.
		/// </value>
		public RelayCommand InstallAsServerCommand { get; private set; }

		/// <summary>
		/// Gets the start server installation command.
		/// </summary>
		/// <value>
		/// The start server installation command.
		/// </value>
		public RelayCommand StartServerInstallCommand { get; private set; }

		/// <summary>
		/// Gets the uninstall command.
		/// </summary>
		/// <value>
		/// The uninstall command.
		/// </value>
		public RelayCommand UninstallCommand { get; private set; }

		/// <summary>
		/// Gets the repair viewer command.
		/// </summary>
		/// <value>
		/// The repair viewer command.
		/// </value>
		public RelayCommand RepairViewerCommand { get; private set; }

		/// <summary>
		/// Gets the repair server command.
		/// </summary>
		/// <value>
		/// The repair server command.
		/// </value>
		public RelayCommand RepairServerCommand { get; private set; }

		/// <summary>
		/// Gets or sets the user action button command.
		/// </summary>
		/// <value>
		/// The user action button command.
		/// </value>
		public RelayCommand UserActionButtonCommand
		{
			get { return _userActionButtonCommand; }
			set { ChangeAndNotify(ref _userActionButtonCommand, value); }
		}

		/// <summary>
		/// Gets the license agreement command.
		/// </summary>
		/// <value>
		/// The license agreement command.
		/// </value>
		public RelayCommand LicenseAgreementCommand { get; private set; }

		#endregion



		#region Bindable Properties


		/// <summary>
		/// Gets or sets the state of the UI.
		/// </summary>
		/// <value>
		/// The state of the UI.
		/// </value>
		public InstallGuiState GuiState
		{
			get { return _guiState; }
			set { ChangeAndNotify(ref _guiState, value); }
		}

		/// <summary>
		/// Gets a value indicating whether the software is installed.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is installed; otherwise, <c>false</c>.
		/// </value>
		public bool IsInstalled
		{
			// Read from the install plans on every access; it is neither cached nor
			// change-notified.
			get { return DiagSuiteInstallPlans.IsInstalled; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="MainWindowViewModel"/> is license agreement checked.
		/// </summary>
		/// <value>
		///   <c>true</c> if license agreement checked; otherwise, <c>false</c>.
		/// </value>
		public bool IsLicenseAgreementChecked
		{
			get { return _isLicenseAgreementChecked; }
			set { ChangeAndNotify(ref _isLicenseAgreementChecked, value); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is cancelling.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is cancelling; otherwise, <c>false</c>.
		/// </value>
		public bool IsCancelling
		{
			get { return _isCancelling; }
			set
			{
				ChangeAndNotify(ref _isCancelling, value);
				// Makes WPF re-query every command, so the action button disables as soon as
				// cancelling starts.
				UserActionButtonCommand.RaiseCanExecuteChangedEvent();
			}
		}

		/// <summary>
		/// Gets or sets the user action button text.
		/// </summary>
		/// <value>
		/// The user action button text.
		/// </value>
		public string UserActionButtonText
		{
			get { return _userActionButtonText; }
			set { ChangeAndNotify(ref _userActionButtonText, value); }
		}

		/// <summary>
		/// Gets or sets the server host.
		/// </summary>
		/// <value>
		/// The server host.
		/// </value>
		public string ServerHost
		{
			get { return _serverHost; }
			set { ChangeAndNotify(ref _serverHost, value); }
		}

		/// <summary>
		/// Gets or sets the server port.
		/// </summary>
		/// <value>
		/// The server port.
		/// </value>
		public int ServerPort
		{
			get { return _serverPort; }
			set { ChangeAndNotify(ref _serverPort, value); }
		}

		/// <summary>
		/// Gets or sets the progress message.
		/// </summary>
		/// <value>
		/// The progress message.
		/// </value>
		public string ProgressMessage
		{
			get { return _progressMessage; }
			set { ChangeAndNotify(ref _progressMessage, value); }
		}

		/// <summary>
		/// Gets or sets the overall progress.
		/// </summary>
		/// <value>
		/// The overall progress.
		/// </value>
		public float OverallProgress
		{
			get { return _overallProgress; }
			set { ChangeAndNotify(ref _overallProgress, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [overall progress is indeterminate].
		/// </summary>
		/// <value>
		/// <c>true</c> if [overall progress is indeterminate]; otherwise, <c>false</c>.
		/// </value>
		public bool OverallProgressIsIndeterminate
		{
			get { return _overallProgressIsIndeterminate; }
			set { ChangeAndNotify(ref _overallProgressIsIndeterminate, value); }
		}

		/// <summary>
		/// Gets or sets the step progress.
		/// </summary>
		/// <value>
		/// The step progress.
		/// </value>
		public float StepProgress
		{
			get { return _stepProgress; }
			set { ChangeAndNotify(ref _stepProgress, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [step progress is indeterminate].
		/// </summary>
		/// <value>
		/// <c>true</c> if [step progress is indeterminate]; otherwise, <c>false</c>.
		/// </value>
		public bool StepProgressIsIndeterminate
		{
			get { return _stepProgressIsIndeterminate; }
			set { ChangeAndNotify(ref _stepProgressIsIndeterminate, value); }
		}

		/// <summary>
		/// Gets a value indicating whether we are finished.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is finished; otherwise, <c>false</c>.
		/// </value>
		public bool IsFinished
		{
			// Finished is detected from the button caption alone, so the "Finish" text set after a
			// successful run must match this literal, or closing the window will not offer a
			// restart.
			get { return UserActionButtonText == "Finish"; }
		}


		#endregion


		#region Methods


		/// <summary>
		/// Prompts to restart.
		/// </summary>
		public void PromptToRestart()
		{
			// Once the user accepts, later calls (the Finish button, then the window closing)
			// return without asking. Answering No leaves the flag clear, so the next call asks
			// again.
			if (_isRestarting)
				return;

			Trace.WriteLine("Prompting user to restart");
			if (MessageBox.Show("Would you like to restart now?", "Restart Required", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				Trace.WriteLine("Restarting...");
				_isRestarting = true;
				// Restarts the machine after a one-second delay.
				Process.Start("shutdown.exe", "-r -t 1");
			}
		}


		#endregion


		#region Private Methods


		/// <summary>
		/// Sets up create and setting all the commands.
		/// </summary>
		private void CreateCommands()
		{
			// set back to start
			BackToStartCommand = new RelayCommand(_ => GuiState = InstallGuiState.SelectingInstallType);

			// set up viewer
			InstallAsViewerCommand = new RelayCommand(_ => ExecuteInstallPlan(DiagSuiteInstallPlans.CreateViewerInstallPlan()), _ => IsLicenseAgreementChecked);

			// set up server
			InstallAsServerCommand = new RelayCommand(_ => GuiState = InstallGuiState.ShowingServerInstallOptions, _ => IsLicenseAgreementChecked);

			// set up server install
			StartServerInstallCommand = new RelayCommand(_ => ExecuteInstallPlan(DiagSuiteInstallPlans.CreateServerInstallPlan(ServerHost, ServerPort.ToString())), _ => IsLicenseAgreementChecked);

			// uninstall
			UninstallCommand = new RelayCommand(_ => ExecuteInstallPlan(DiagSuiteInstallPlans.CreateUninstallPlan()));

			// repair viewer
			RepairViewerCommand = new RelayCommand(_ => ExecuteInstallPlan(DiagSuiteInstallPlans.CreateViewerInstallPlan()));

			// repair server
			RepairServerCommand = new RelayCommand(_ =>
				{
					GuiState = InstallGuiState.ShowingServerInstallOptions;
					// Server repair skips the licence page, but StartServerInstallCommand only
					// runs with the licence checked, so it is set here.
					IsLicenseAgreementChecked = true;
				});

			// cancel
			UserActionButtonCommand = new RelayCommand(CancelInstallExecute, _ => !IsCancelling);

			// license 
			LicenseAgreementCommand = new RelayCommand(OpenLicenseFileExecute);
		}

		/// <summary>
		/// Sets the default properties.
		/// </summary>
		private void SetDefaultProperties()
		{
			GuiState = InstallGuiState.SelectingInstallType;
			IsLicenseAgreementChecked = false;
			UserActionButtonText = "Cancel";
			ProgressMessage = "Preparing...";
			OverallProgress = 0;
			OverallProgressIsIndeterminate = true;
			StepProgress = 0;
			StepProgressIsIndeterminate = true;

			try
			{
				// GetHostName can throw, for example a SocketException; the host then starts empty
				// for the user to fill in.
				ServerHost = Dns.GetHostName();
			}
			catch
			{
				ServerHost = string.Empty;
			}

			// Default port for a server install; it is turned into a string when the server plan
			// is built.
			ServerPort = 8000;
		}


		/// <summary>
		/// Cancels the install execute.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void CancelInstallExecute(object parameter)
		{
			Trace.Write("Starting to cancel the install...");

			// This only sets a flag; the running plan is not interrupted. ExecuteInstallPlan
			// checks the flag after the plan ends and then rolls back.
			IsCancelling = true;
		}

		/// <summary>
		/// Opens the license file execute.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void OpenLicenseFileExecute(object parameter)
		{
			Trace.Write("Opening the licence file");

			Assembly asm = Assembly.GetAssembly(typeof (MainWindowViewModel));
			// Uses the simple assembly name before the first comma, e.g. "DiagSuiteInstall,
			// Version=..." gives "DiagSuiteInstall.Resources.License.rtf"; renaming the assembly
			// or the embedded file breaks the lookup.
			string resourceName = asm.GetName().FullName.Split(',')[0] + ".Resources.License.rtf";
			using (Stream license = asm.GetManifestResourceStream(resourceName))
			{
				if (license == null)
					throw new FileNotFoundException("Could not find resource 'License.rtf'");

				// A GUID name gives each open its own file, so a copy still held open by a reader
				// does not block writing the next one.
				string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rtf");
				Trace.Write("Writing licence file to " + tempFile);
				using (FileStream fileStream = File.OpenWrite(tempFile))
				{
					license.CopyTo(fileStream);
					fileStream.Flush();
				}

				Trace.Write("Starting reader for the licence file");
				// Opens the file with whatever program the shell associates with .rtf.
				Process.Start(tempFile);
			}
		}

		/// <summary>
		/// Executes the install plan.
		/// </summary>
		/// <param name="plan">The plan.</param>
		private void ExecuteInstallPlan(InstallPlan plan)
		{
			// update gui
			GuiState = InstallGuiState.Executing;

			// start task
			Task.Factory.StartNew(() =>
				{
					// run plan
					RunPlan(plan);

					// Checked only after the whole plan has run, so a cancel during any step still
					// lets every step finish before rollback.
					if (IsCancelling)
					{
						// uninstall what we installed
						Trace.Write("Cancelling install");
						// Rollback is the full uninstall plan, not a reversal of individual steps.
						RunPlan(DiagSuiteInstallPlans.CreateUninstallPlan());

						// quit
						MessageBox.Show("Installation was cancelled.");
						_dispatcher.InvokeShutdown();
						// The process exits with code 0 on cancel as well as on finish.
						Environment.Exit(0);
					}
					else
					{
						// finished
						Trace.WriteLine("Finished install");
						ProgressMessage = "Completed Successfully";
						UserActionButtonText = "Finish";
						// Replaces the cancel command, so the same button now prompts for restart
						// and exits; its CanExecute no longer depends on IsCancelling.
						UserActionButtonCommand = new RelayCommand(_ =>
							{
								// allow user to restart
								PromptToRestart();

								// quit
								_dispatcher.InvokeShutdown();
								Environment.Exit(0);
							});
					}
				});
		}

		/// <summary>
		/// Runs the plan.
		/// </summary>
		/// <param name="plan">The plan.</param>
		private void RunPlan(InstallPlan plan)
		{
			// execute
			plan.ExecutePlan(
				progress =>
					{
						// Invoke is synchronous, so the plan waits for each overall-progress
						// update to reach the UI.
						_dispatcher.Invoke(new Action(() =>
							{
								if (progress != null)
								{
									// The plan reports fractions from 0 to 1, and the bars use 0
									// to 100, so 0.25 becomes 25. A null value switches the bar to
									// indeterminate.
									OverallProgress = (float) progress.Value*100;
									OverallProgressIsIndeterminate = false;
								}
								else
								{
									OverallProgress = 0;
									OverallProgressIsIndeterminate = true;
								}
							}));
					},
				(message, progress) =>
					{
						// update status
						ProgressMessage = message;
						// Step progress uses the same scale and the same null rule as overall
						// progress.
						if (progress != null)
						{
							StepProgress = (float) progress.Value*100;
							StepProgressIsIndeterminate = false;
						}
						else
						{
							StepProgress = 0;
							StepProgressIsIndeterminate = true;
						}
					});

			// finished
			_dispatcher.Invoke(new Action(() =>
				{
					// The plan's last report leaves step progress null (indeterminate), so both
					// bars are forced to full here.
					StepProgress = 100f;
					StepProgressIsIndeterminate = false;
					OverallProgress = 100f;
					OverallProgressIsIndeterminate = false;
				}));
		}


		#endregion
	}
}
