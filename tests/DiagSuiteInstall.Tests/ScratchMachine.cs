using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiagSuiteInstall.Tests
{
	/// <summary>
	/// The machine the installer changes, in a scratch folder: the registry (through the runsettings),
	/// Program Files and the Diagnostics build output that the stand-in setup installs.
	/// </summary>
	public sealed class ScratchMachine : IDisposable
	{
		public static readonly string Root = Path.GetDirectoryName(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
		public static readonly string InstallFolder = Path.Combine(Root, "pf", "Northwind Devices", "Diagnostic Suite");

		private readonly DateTime _started = DateTime.Now.AddSeconds(-1);

		public ScratchMachine()
		{
			if (Directory.Exists(Root))
				Directory.Delete(Root, true);
			Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));

			// The build output: a Diagnostics.exe that notes its arguments in its working folder.
			string build = Path.Combine(Root, "build");
			Environment.SetEnvironmentVariable("DIAGNOSTICSUITE_BUILD", build);
			Directory.CreateDirectory(build);
			File.WriteAllText(Path.Combine(build, "Diagnostics.exe"), "#!/bin/sh\necho \"$@\" > arguments.txt\n");
			Process.Start("chmod", "+x \"" + Path.Combine(build, "Diagnostics.exe") + "\"").WaitForExit();
		}

		public void Dispose()
		{
			// Deleting the keys through the registry first stops Mono from saving them again later.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft", false);
			Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft", false);
			Directory.Delete(Root, true);
			// The setups that RunSetupFromResources unpacked to the temp folder.
			foreach (string file in Directory.GetFiles(Path.GetTempPath(), "*-*-*-*-*.exe"))
				if (File.GetLastWriteTime(file) >= _started)
					File.Delete(file);
		}
	}

	[CollectionDefinition("Machine")]
	public class MachineCollection : ICollectionFixture<ScratchMachine>
	{
	}
}
