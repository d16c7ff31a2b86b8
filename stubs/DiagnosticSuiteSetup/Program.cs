// Stand-in for the packaged Diagnostic Suite setup that DiagSuiteInstall embeds and runs
// (RunSetupFromResources), which this source does not build.
//   DiagnosticSuiteSetup.exe /install <folder>    copies the Diagnostics build output into the folder
//   DiagnosticSuiteSetup.exe /uninstall <folder>  deletes the folder
// The build output is the folder named by DIAGNOSTICSUITE_BUILD, else the one recorded at build time.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DiagnosticSuiteSetup
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: DiagnosticSuiteSetup /install|/uninstall <folder>");
				return 2;
			}

			string folder = Path.GetFullPath(args[1]);
			if (args[0] == "/uninstall")
			{
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
				return 0;
			}

			string source = Environment.GetEnvironmentVariable("DIAGNOSTICSUITE_BUILD")
				?? typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DiagnosticsBuildOutput").Value;
			if (!Directory.Exists(source))
			{
				Console.Error.WriteLine("No Diagnostics build output at " + source);
				return 1;
			}

			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(folder, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			return 0;
		}
	}
}
