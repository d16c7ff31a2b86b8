using System;
using System.Collections.Generic;
using System.IO;
using DiagSuiteInstall.Model.InstallerSteps;
using Microsoft.Win32;

namespace DiagSuiteInstall.Model
{
	/// <summary>
	/// The install plans of the Diagnostic Suite: viewer install, server install and uninstall.
	/// </summary>
	public static class DiagSuiteInstallPlans
	{
		#region Fields


		private const string ProductName = "Diagnostic Suite";
		private const string ServerName = "Diagnostic Suite Server";
		private const string ProcessName = "Diagnostics";
		private const string SetupResource = "DiagnosticSuiteSetup.exe";
		private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
		private static readonly Guid UninstallGuid = new Guid("EA47A3FD-FC9C-488D-A454-C6F2609794CD");


		#endregion


		#region Properties


		/// <summary>
		/// Gets a value indicating whether the suite is installed: its Add/Remove Programs entry exists.
		/// </summary>
		public static bool IsInstalled
		{
			get
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + UninstallGuid.ToString("B")))
					return key != null;
			}
		}

		private static string InstallFolder
		{
			get { return Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), OemStrings.ApplicationCompany, ProductName); }
		}

		private static string DiagnosticsPath
		{
			get { return Path.Combine(InstallFolder, ProcessName + ".exe"); }
		}

		private static string ServerShortcutPath
		{
			// The all-users Startup folder, so the server starts at every logon.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), ServerName + ".lnk"); }
		}


		#endregion


		#region Methods


		/// <summary>
		/// Creates the plan that installs, or repairs, the suite as a viewer.
		/// </summary>
		public static InstallPlan CreateViewerInstallPlan()
		{
			return new InstallPlan("Viewer install", CreateInstallSteps());
		}

		/// <summary>
		/// Creates the plan that installs the suite as a server that starts at logon on the given host and port.
		/// </summary>
		/// <param name="host">The host the server listens on.</param>
		/// <param name="port">The port the server listens on.</param>
		public static InstallPlan CreateServerInstallPlan(string host, string port)
		{
			List<InstallStep> steps = CreateInstallSteps();
			steps.Add(new RemoveFirewallRuleStep(ServerName));
			steps.Add(new AddFirewallRuleStep(ServerName, port));
			steps.Add(new CreateShortcutStep(ServerShortcutPath, DiagnosticsPath, "server --host " + host + " --port " + port, ServerName));
			return new InstallPlan("Server install", steps);
		}

		/// <summary>
		/// Creates the plan that removes what the installs add. It is also the rollback of a cancelled
		/// install, so each step copes with what is not there.
		/// </summary>
		public static InstallPlan CreateUninstallPlan()
		{
			return new InstallPlan("Uninstall", new InstallStep[]
				{
					new KillProcessStep(ProcessName),
					new RemoveRunOnStartupStep(ServerName),
					new RemoveShortcutStep(ServerShortcutPath),
					new RemoveFirewallRuleStep(ServerName),
					new RunSetupFromResources(SetupResource, "/uninstall \"" + InstallFolder + "\"", ProductName),
					new UninstallFromRegistryStep(ProductName)
				});
		}

		private static List<InstallStep> CreateInstallSteps()
		{
			return new List<InstallStep>
				{
					new KillProcessStep(ProcessName),
					new RunSetupFromResources(SetupResource, "/install \"" + InstallFolder + "\"", ProductName),
					new InstallToRegistryStep(ProductName, OemStrings.ApplicationCompany, OemStrings.SupportWebsite, OemStrings.SupportEmail,
						DiagnosticsPath, UninstallGuid, new Version(OemStrings.VersionString),
						typeof(DiagSuiteInstallPlans).Assembly.Location, InstallFolder),
					new RunExecutableStep(DiagnosticsPath, "setup", ProductName + " setup")
				};
		}


		#endregion
	}
}
