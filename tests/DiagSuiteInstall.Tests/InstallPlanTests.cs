using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DiagSuiteInstall.Model;
using DiagSuiteInstall.Model.InstallerSteps;
using Microsoft.Win32;
using Xunit;

namespace DiagSuiteInstall.Tests
{
	[Collection("Machine")]
	public class InstallPlanTests
	{
		private sealed class TestStep : InstallStep
		{
			private readonly string _name;
			private readonly bool _fails;

			public TestStep(string name, bool fails)
			{
				_name = name;
				_fails = fails;
			}

			public override string StepDescription
			{
				get { return _name; }
			}

			public override void PerformAction(PerformActionCallback callback)
			{
				callback(null);
				if (_fails)
					throw new InvalidOperationException();
				callback(1.0);
			}
		}

		private static List<string> Run(InstallPlan plan)
		{
			var log = new List<string>();
			Func<double?, string> text = p => p == null ? "-" : p.Value.ToString(CultureInfo.InvariantCulture);
			plan.ExecutePlan(p => log.Add("O:" + text(p)), (name, p) => log.Add(name + ":" + text(p)));
			return log;
		}

		[Fact]
		public void PlanReportsEachStepAndGoesOnPastAFailure()
		{
			var log = Run(new InstallPlan("test", new InstallStep[] { new TestStep("a", true), new TestStep("b", false) }));

			Assert.Equal(new[] { "O:0", "a:0", "a:-", "a:1", "O:0.5", "b:0", "b:-", "b:1", "b:1", "O:1", "O:1", "Finishing setup:-" }, log);
		}

		[Fact]
		public void PlansInstallAndUninstallTheSuite()
		{
			string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EA47A3FD-FC9C-488D-A454-C6F2609794CD}";
			Assert.False(DiagSuiteInstallPlans.IsInstalled);

			Assert.Equal(new[]
				{
					"Stopping process 'Diagnostics'", "Running installer for Diagnostic Suite",
					"Install application Diagnostic Suite", "Running Diagnostic Suite setup"
				}, Descriptions(Run(DiagSuiteInstallPlans.CreateViewerInstallPlan())));
			Assert.True(DiagSuiteInstallPlans.IsInstalled);
			Assert.Equal("setup", File.ReadAllText(Path.Combine(ScratchMachine.InstallFolder, "arguments.txt")).Trim());
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
			{
				Assert.Equal(ScratchMachine.InstallFolder, key.GetValue("DiagnosticSuitePath"));
				Assert.Equal("1.8", key.GetValue("DisplayVersion"));
			}

			var server = Descriptions(Run(DiagSuiteInstallPlans.CreateServerInstallPlan("diag-host", "8123")));
			Assert.Equal(new[]
				{
					"Removing firewall rules for 'Diagnostic Suite Server'",
					"Opening TCP port 8123 in the firewall for 'Diagnostic Suite Server'",
					"Creating shortcut 'Diagnostic Suite Server' to Diagnostics.exe server --host diag-host --port 8123"
				}, server.GetRange(4, server.Count - 4));

			Assert.Equal(new[]
				{
					"Stopping process 'Diagnostics'", "Removing run on startup settings for 'Diagnostic Suite Server'",
					"Removing shortcut Diagnostic Suite Server.lnk", "Removing firewall rules for 'Diagnostic Suite Server'",
					"Running installer for Diagnostic Suite", "Removing 'Diagnostic Suite'"
				}, Descriptions(Run(DiagSuiteInstallPlans.CreateUninstallPlan())));
			Assert.False(DiagSuiteInstallPlans.IsInstalled);
			Assert.False(Directory.Exists(ScratchMachine.InstallFolder));
		}

		private static List<string> Descriptions(List<string> log)
		{
			var steps = new List<string>();
			foreach (string entry in log)
			{
				string name = entry.Substring(0, entry.LastIndexOf(':'));
				if (!entry.StartsWith("O:") && name != "Finishing setup" && !steps.Contains(name))
					steps.Add(name);
			}
			return steps;
		}
	}
}
