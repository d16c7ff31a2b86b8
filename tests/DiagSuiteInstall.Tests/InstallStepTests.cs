using System;
using System.Diagnostics;
using System.IO;
using DiagSuiteInstall.Model.InstallerSteps;
using Microsoft.Win32;
using Xunit;

namespace DiagSuiteInstall.Tests
{
	[Collection("Machine")]
	public class InstallStepTests
	{
		private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
		private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";

		[Fact]
		public void RegistryStepsWriteAndRemoveOnlyTheirOwnEntries()
		{
			var guid = new Guid("0F2A4A44-5C5B-4F0B-9B83-2A4D1E1C7A01");
			new InstallToRegistryStep("Suite", "Company", "http://company.example/", "help@company.example", @"C:\Suite\Suite.exe",
				guid, new Version(1, 8, 0, 54938), @"C:\Setup.exe", @"C:\Suite").PerformAction(_ => { });
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall + guid.ToString("B")))
			{
				Assert.Equal("Suite", key.GetValue("DisplayName"));
				Assert.Equal("1.8.0.54938", key.GetValue("ApplicationVersion"));
				Assert.Equal(@"C:\Setup.exe", key.GetValue("UninstallString"));
				Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), key.GetValue("InstallDate"));
			}
			// An entry that the registry lists but cannot open (Mono opens lower-case names only).
			string unreadable = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
				"LocalMachine", Uninstall.ToLowerInvariant().Replace('\\', '/'), "Unreadable");
			Directory.CreateDirectory(unreadable);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Uninstall + "suite-msi"))
				key.SetValue("DisplayName", "Suite");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Uninstall + "other"))
				key.SetValue("DisplayName", "Other");
			foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
				using (RegistryKey key = hive.CreateSubKey(Run))
				{
					key.SetValue("Diagnostic Suite Server", "Diagnostics.exe server");
					key.SetValue("Other", "Other.exe");
				}

			new UninstallFromRegistryStep("Suite").PerformAction(_ => { });
			new RemoveRunOnStartupStep("Diagnostic Suite Server").PerformAction(_ => { });

			Assert.Null(Registry.LocalMachine.OpenSubKey(Uninstall + guid.ToString("B")));
			Assert.Equal(new[] { "other" }, Registry.CurrentUser.OpenSubKey(Uninstall).GetSubKeyNames());
			Assert.Equal(new[] { "Other" }, Registry.LocalMachine.OpenSubKey(Run).GetValueNames());
			Assert.Equal(new[] { "Other" }, Registry.CurrentUser.OpenSubKey(Run).GetValueNames());
			Directory.Delete(unreadable);
		}

		[Fact]
		public void KillProcessStepStopsTheNamedProcess()
		{
			string name = "dsi-test-sleep";
			string path = Path.Combine(ScratchMachine.Root, name);
			File.Copy("/bin/sleep", path);
			using (Process process = Process.Start(path, "60"))
			{
				new KillProcessStep(name).PerformAction(_ => { });
				Assert.True(process.WaitForExit(5000));
			}
		}
	}
}
