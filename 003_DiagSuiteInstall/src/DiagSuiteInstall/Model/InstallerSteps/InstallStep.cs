using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using DiagSuiteInstall.Utilities;
using Microsoft.Win32;
using DiagSuiteInstall.ViewModels;
using IWshRuntimeLibrary;
using NetFwTypeLib;

namespace DiagSuiteInstall.Model.InstallerSteps
{
    public delegate void PerformActionCallback(double? progress);

    public abstract class InstallStep
    {
        public abstract string StepDescription { get; }
        public abstract void PerformAction(PerformActionCallback callback);
    }

    /// <summary>
    /// Uninstalls the specified app from the registry.
    /// </summary>
    public sealed class UninstallFromRegistryStep : InstallStep
    {
        #region Fields

        private readonly string _appName;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Creates a new UninstallFromRegistryStep which uninstalls the app with the specified name from the registry.
        /// </summary>
        /// <param name="appName">The name of the app to uninstall.</param>
        public UninstallFromRegistryStep(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentNullException("appName");
            }

            _appName = appName;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Removing '" + _appName + "'"; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            UninstallFrom(RegistryHive.LocalMachine, RegistryView.Registry32);
            UninstallFrom(RegistryHive.LocalMachine, RegistryView.Registry64);
            UninstallFrom(RegistryHive.CurrentUser, RegistryView.Registry32);
            UninstallFrom(RegistryHive.CurrentUser, RegistryView.Registry64);

            callback(1.0);
        }

        #endregion

        #region Methods

        private void UninstallFrom(RegistryHive hive, RegistryView view)
        {
            using (var key = RegistryKey.OpenBaseKey(hive, view))
            using (var baseKey = key.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                    true))
            {
                if (baseKey == null)
                {
                    return;
                }

                foreach (var subkeyName in baseKey.GetSubKeyNames())
                {
                    using (var subKey = baseKey.OpenSubKey(subkeyName))
                    {
                        if (subKey == null)
                        {
                            continue;
                        }

                        if (subKey.GetValueNames().Contains("DisplayName") &&
                            subKey.GetValueKind("DisplayName") == RegistryValueKind.String &&
                            (string)subKey.GetValue("DisplayName") == _appName)
                        {
                            baseKey.DeleteSubKey(subkeyName);
                        }
                    }
                }
            }
        }

        #endregion
    }

    public sealed class KillProcessStep : InstallStep
    {
        #region Fields

        private readonly string _name;

        #endregion

        #region Constructors and Destructors

        public KillProcessStep(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            _name = name;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Stopping process '" + _name + "'"; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            var processes = Process.GetProcessesByName(_name);
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Unable to stop process {0} with pid {1} due to exception:", process.ProcessName, process.Id));
                    Trace.WriteLine(ex.ToString());
                }
            }

            callback(1.0);
        }

        #endregion
    }

    /// <summary>
    /// Run an executable file extracted from the resources directory, and wait for it to finish.
    /// </summary>
    public sealed class RunSetupFromResources : InstallStep
    {
        #region Fields

        private readonly string _resourcePath;
        private readonly string _arguments;
        private readonly string _friendlyName;

        #endregion

        #region Constructors and Destructors

        public RunSetupFromResources(string resourcePath, string arguments, string friendlyName)
        {
            if (string.IsNullOrEmpty(resourcePath))
            {
                throw new ArgumentNullException("resourcePath");
            }
            if (string.IsNullOrEmpty(arguments))
            {
                throw new ArgumentNullException("arguments");
            }
            if (string.IsNullOrEmpty(friendlyName))
            {
                throw new ArgumentNullException("friendlyName");
            }

            _resourcePath = resourcePath;
            _arguments = arguments;
            _friendlyName = friendlyName;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Running installer for " + _friendlyName; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            var tempFile = SaveResourceToTempFile();
            ExecuteAndWait(tempFile, _arguments);

            callback(1.0);
        }

        #endregion

        #region Methods

        private string SaveResourceToTempFile()
        {
            var assembly = Assembly.GetAssembly(typeof(MainWindowViewModel));
            var resourceName = string.Format("{0}.Resources.{1}", assembly.GetName().FullName.Split(',')[0],
                                             _resourcePath);

            Trace.WriteLine("Unpacking executable from resource " + _resourcePath);
            using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (resourceStream == null)
                {
                    throw new FileNotFoundException(string.Format("Could not find resource '{0}'", _resourcePath));
                }

                var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(_resourcePath));

                using (var tempFile = File.OpenWrite(tempPath))
                {
                    resourceStream.CopyTo(tempFile);
                    tempFile.Flush();
                }

                return tempPath;
            }
        }

        private void ExecuteAndWait(string path, string arguments)
        {
            Trace.WriteLine("Starting executable " + path + " with arguments " + arguments);

            var processStartInfo = new ProcessStartInfo { FileName = path, Arguments = arguments };
            var process = new Process { StartInfo = processStartInfo };

            try
            {
                process.Start();
                process.WaitForExit(5 * 60 * 1000);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Trace.WriteLine("Failed to run executable, or wait for it to finish due to exception");
                Trace.WriteLine(ex.ToString());
            }
        }

        #endregion
    }

    public sealed class InstallToRegistryStep : InstallStep
    {
        #region Fields

        private readonly string _displayName;
        private readonly string _companyName;
        private readonly string _companyUrl;
        private readonly string _companyEmail;
        private readonly string _displayIcon;
        private readonly Guid _uninstallGuid;
        private readonly Version _currentVersion;
        private readonly string _uninstallPath;
        private readonly string _installPath;

        #endregion

        #region Constructors and Destructors

        public InstallToRegistryStep(string displayName, string companyName, string companyUrl, string companyEmail, string displayIcon, Guid uninstallGuid, Version currentVersion, string uninstallPath, string installPath)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            if (string.IsNullOrEmpty(companyName))
            {
                throw new ArgumentNullException("companyName");
            }

            if (string.IsNullOrEmpty(companyUrl))
            {
                throw new ArgumentNullException("companyUrl");
            }

            if (string.IsNullOrEmpty(companyEmail))
            {
                throw new ArgumentNullException("companyEmail");
            }

            if (string.IsNullOrEmpty(displayIcon))
            {
                throw new ArgumentNullException("displayIcon");
            }

            if (currentVersion == null)
            {
                throw new ArgumentNullException("currentVersion");
            }

            if (string.IsNullOrEmpty(uninstallPath))
            {
                throw new ArgumentNullException("uninstallPath");
            }

            if (string.IsNullOrEmpty(installPath))
            {
                throw new ArgumentNullException("installPath");
            }

            _displayName = displayName;
            _companyName = companyName;
            _companyUrl = companyUrl;
            _companyEmail = companyEmail;
            _displayIcon = displayIcon;
            _uninstallGuid = uninstallGuid;
            _currentVersion = currentVersion;
            _uninstallPath = uninstallPath;
            _installPath = installPath;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Install application " + _displayName; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            InstallInto(RegistryHive.LocalMachine, RegistryView.Default);

            callback(1.0);
        }

        #endregion

        private void InstallInto(RegistryHive hive, RegistryView view)
        {
            using (var key = RegistryKey.OpenBaseKey(hive, view))
            {
                using (var baseKey = RegistryUtilities.OpenOrCreateKey(key, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                using (var programKey = RegistryUtilities.OpenOrCreateKey(baseKey, _uninstallGuid.ToString("B")))
                {
                    // Set the display information
                    programKey.SetValue("DisplayName", _displayName, RegistryValueKind.String);
                    programKey.SetValue("ApplicationVersion", _currentVersion.ToString(), RegistryValueKind.String);
                    programKey.SetValue("Publisher", _companyName, RegistryValueKind.String);
                    programKey.SetValue("DisplayIcon", _displayIcon, RegistryValueKind.String);
                    programKey.SetValue("DisplayVersion", _currentVersion.ToString(2), RegistryValueKind.String);
                    programKey.SetValue("URLInfoAbout", _companyUrl, RegistryValueKind.String);
                    programKey.SetValue("Contact", _companyEmail, RegistryValueKind.String);
                    programKey.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"), RegistryValueKind.String);
                    programKey.SetValue("UninstallString", _uninstallPath, RegistryValueKind.String);
                    programKey.SetValue("DiagnosticSuitePath", _installPath, RegistryValueKind.String);
                }
            }
        }
    }

    public sealed class RunExecutableStep : InstallStep
    {
        private readonly string _executable;
        private readonly string _arguments;
        private readonly string _friendlyName;

        public RunExecutableStep(string executable, string arguments, string friendlyName)
        {
            if (string.IsNullOrEmpty(executable))
            {
                throw new ArgumentNullException("executable");
            }

            if (string.IsNullOrEmpty(arguments))
            {
                throw new ArgumentNullException("arguments");
            }

            if (string.IsNullOrEmpty(friendlyName))
            {
                throw new ArgumentNullException("friendlyName");
            }

            _executable = executable;
            _arguments = arguments;
            _friendlyName = friendlyName;
        }

        public override string StepDescription
        {
            get { return "Running " + _friendlyName; }
        }

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            ExecuteAndWait(_executable, _arguments);

            callback(1.0);
        }

        private void ExecuteAndWait(string path, string arguments)
        {
            Trace.WriteLine("Starting executable " + path + " with arguments " + arguments);

            var processStartInfo = new ProcessStartInfo {
                FileName = path,
                Arguments = arguments,
                WorkingDirectory = Path.GetDirectoryName(path)
            };

            var process = new Process { StartInfo = processStartInfo };

            try
            {
                process.Start();
                process.WaitForExit(5 * 60 * 1000);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Trace.WriteLine("Failed to run executable, or wait for it to finish due to exception");
                Trace.WriteLine(ex.ToString());
            }
        }
    }

    public sealed class RemoveRunOnStartupStep : InstallStep
    {
        #region Fields

        private readonly string _application;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Creates a new RemoveRunOnStartupStep which removes the specified application from run on startup.
        /// </summary>
        /// <param name="application">The application name which should not be run on startup any more.</param>
        public RemoveRunOnStartupStep(string application)
        {
            if (string.IsNullOrEmpty(application))
            {
                throw new ArgumentNullException("application");
            }

            _application = application;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Removing run on startup settings for '" + _application + "'"; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            UninstallFrom(RegistryHive.LocalMachine, RegistryView.Registry32);
            UninstallFrom(RegistryHive.LocalMachine, RegistryView.Registry64);
            UninstallFrom(RegistryHive.CurrentUser, RegistryView.Registry32);
            UninstallFrom(RegistryHive.CurrentUser, RegistryView.Registry64);

            callback(1.0);
        }

        #endregion

        #region Methods

        private void UninstallFrom(RegistryHive hive, RegistryView view)
        {
            using (var key = RegistryKey.OpenBaseKey(hive, view))
            using (var baseKey = key.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Run",
                    true))
            {
                if (baseKey == null)
                {
                    return;
                }

                baseKey.DeleteValue("Diagnostic Suite Server", throwOnMissingValue: false);
            }
        }

        #endregion
    }

    /// <summary>
    /// Opens a TCP port in the Windows Firewall with a rule of the given name.
    /// </summary>
    public sealed class AddFirewallRuleStep : InstallStep
    {
        #region Fields

        private readonly string _ruleName;
        private readonly string _port;

        #endregion

        #region Constructors and Destructors

        public AddFirewallRuleStep(string ruleName, string port)
        {
            if (string.IsNullOrEmpty(ruleName))
            {
                throw new ArgumentNullException("ruleName");
            }

            if (string.IsNullOrEmpty(port))
            {
                throw new ArgumentNullException("port");
            }

            _ruleName = ruleName;
            _port = port;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Opening TCP port " + _port + " in the firewall for '" + _ruleName + "'"; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            var rule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = _ruleName;
            rule.Protocol = 6; // NET_FW_IP_PROTOCOL_TCP
            rule.LocalPorts = _port;
            rule.Enabled = true;
            rule.Profiles = policy.CurrentProfileTypes;
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            policy.Rules.Add(rule);

            callback(1.0);
        }

        #endregion
    }

    /// <summary>
    /// Removes every Windows Firewall rule of the given name.
    /// </summary>
    public sealed class RemoveFirewallRuleStep : InstallStep
    {
        #region Fields

        private readonly string _ruleName;

        #endregion

        #region Constructors and Destructors

        public RemoveFirewallRuleStep(string ruleName)
        {
            if (string.IsNullOrEmpty(ruleName))
            {
                throw new ArgumentNullException("ruleName");
            }

            _ruleName = ruleName;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Removing firewall rules for '" + _ruleName + "'"; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            var rules = ((INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"))).Rules;
            // Remove takes out one rule of the name at a time.
            var count = rules.OfType<INetFwRule2>().Count(rule => rule.Name == _ruleName);
            for (var i = 0; i < count; i++)
            {
                rules.Remove(_ruleName);
            }

            callback(1.0);
        }

        #endregion
    }

    /// <summary>
    /// Creates a shell shortcut (.lnk) that starts an executable with arguments, minimised.
    /// </summary>
    public sealed class CreateShortcutStep : InstallStep
    {
        #region Fields

        private readonly string _shortcutPath;
        private readonly string _targetPath;
        private readonly string _arguments;
        private readonly string _description;

        #endregion

        #region Constructors and Destructors

        public CreateShortcutStep(string shortcutPath, string targetPath, string arguments, string description)
        {
            if (string.IsNullOrEmpty(shortcutPath))
            {
                throw new ArgumentNullException("shortcutPath");
            }

            if (string.IsNullOrEmpty(targetPath))
            {
                throw new ArgumentNullException("targetPath");
            }

            if (string.IsNullOrEmpty(arguments))
            {
                throw new ArgumentNullException("arguments");
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException("description");
            }

            _shortcutPath = shortcutPath;
            _targetPath = targetPath;
            _arguments = arguments;
            _description = description;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Creating shortcut '" + _description + "' to " + Path.GetFileName(_targetPath) + " " + _arguments; }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            var shell = (IWshShell)Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var shortcut = (IWshShortcut)shell.CreateShortcut(_shortcutPath);
            shortcut.TargetPath = _targetPath;
            shortcut.Arguments = _arguments;
            shortcut.Description = _description;
            shortcut.WindowStyle = 7; // minimised, without focus
            shortcut.Save();
            Trace.WriteLine("Created shortcut " + shortcut.FullName);

            callback(1.0);
        }

        #endregion
    }

    /// <summary>
    /// Deletes a shortcut made by <see cref="CreateShortcutStep"/>, if it is there.
    /// </summary>
    public sealed class RemoveShortcutStep : InstallStep
    {
        #region Fields

        private readonly string _shortcutPath;

        #endregion

        #region Constructors and Destructors

        public RemoveShortcutStep(string shortcutPath)
        {
            if (string.IsNullOrEmpty(shortcutPath))
            {
                throw new ArgumentNullException("shortcutPath");
            }

            _shortcutPath = shortcutPath;
        }

        #endregion

        #region Public Properties

        public override string StepDescription
        {
            get { return "Removing shortcut " + Path.GetFileName(_shortcutPath); }
        }

        #endregion

        #region Public Methods and Operators

        public override void PerformAction(PerformActionCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            callback(null);

            File.Delete(_shortcutPath);

            callback(1.0);
        }

        #endregion
    }
}
